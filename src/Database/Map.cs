/*
 * Holds an airport's ground layout as a graph of Node objects joined by directed Edge objects, and
 * answers spatial questions about it: the nearest node, gate, helipad or runway point, which
 * taxiways lie near a position, and which free stand suits an arriving aircraft. Distances come
 * from GeoCalc.distanceFeet and bearings from GeoCalc.degreeBearing. The recursive taxiway
 * searches share the private visited list, and each public search clears it before walking edges.
 * Node keeps per-search state and Edge keeps a LengthAdjust penalty, both of which Map.Reset
 * clears or sets. Stand selection filters Gates in three widening tiers and then picks at random
 * among the nearest candidates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace BellaRia.Database
{
    public class Map
    {
        /// <summary>
        /// One Random instance is shared by tugmodel and the stand picker, so repeated calls draw
        /// from one sequence instead of reseeding each time.
        /// </summary>
        private Random rnd = new Random();

        /// <summary>
        /// Shared mark list for the recursive taxiway walks. Each public entry point clears it
        /// (GetEdgesOnTaxiway also seeds it with the start node) so that marks left by the previous
        /// search do not block the next one. Membership uses Node.Equals, which compares
        /// coordinates and Index.
        /// </summary>
        private List<Node> visited = new List<Node>();
        public string icao;
        public List<Node> Nodes { get; set; } = new List<Node>();

        public List<Node> Gates { get; set; } = new List<Node>();

        public List<Node> Helipads { get; set; } = new List<Node>();

        public List<GeoLocation> RunwayPoints { get; set; } = new List<GeoLocation>();

        public Dictionary<string, Runway> Runways { get; set; } = new Dictionary<string, Runway>();

        public List<Node> ShortestPath { get; set; } = new List<Node>();

        public Node StartNode { get; set; }
        public Node EndNode { get; set; }

        public int UpdateCount { get; set; }
        public GeoLocation Location { get; set; }
        public bool isCivillian { get; set; } = false;
        public bool isMilitary { get; set; } = false;
        public bool hasSlopedRunway { get; set; } = false;
        public double RunwayLength { get; set; }
        /// <summary>
        /// Each read draws a new number from 0 to 99: 0–33 keeps the first model, 34–66 gives _2
        /// and 67–99 gives _3, so the odds are 34, 33 and 33 in 100. Two reads on the same map can
        /// give different models.
        /// </summary>
        public string tugmodel { get
            {
                string model = "LLTX_Pushback_Tug";
                int mnr = rnd.Next(100);
                if (mnr > 33) 
                    model = "LLTX_Pushback_Tug_2";
                if (mnr > 66)
                    model = "LLTX_Pushback_Tug_3";

                return model;
            }
        // The setter discards any assigned value, so the getter always picks a random model.
        set {} }

    /// <summary>
    /// Clears the route endpoints, the per-node search state and the shortest path. Each node's
    /// Reset also reapplies the runway penalty to its edges, so ignoreRunways takes effect only
    /// through this call.
    /// </summary>
    public void Reset(bool ignoreRunways)
    {
        StartNode = null;
        EndNode = null;

        foreach (var node in Nodes)
            node.Reset(ignoreRunways);

        // Gate connections are always reset without the runway penalty, even when ignoreRunways is
        // true.
        foreach (var node in Gates)
            node.Reset(false);

        ShortestPath.Clear();
    }

    /// <summary>
    /// The radius test is inclusive, so a node exactly radiusFeet away qualifies. When two nodes
    /// are equally close, the strict comparison keeps whichever comes first in Nodes.
    /// </summary>
    public Node GetClosestNode(GeoLocation loc, double radiusFeet)
    {
        // closestNode stays null until the first in-range node is found, so a node at distance 0
        // is kept. Returns null if nothing is within radiusFeet.
        double closest = 0;
        Node closestNode = null;
        foreach (Node n in Nodes)
        {
            double dist = GeoCalc.distanceFeet(loc, n.Point);
            if (dist <= radiusFeet)
            {
                if (closestNode == null || dist < closest)
                {
                    closest = dist;
                    closestNode = n;
                }
            }
        }

        return closestNode;
    }
    public Node GetClosestNodeDirectional(GeoLocation loc, double radiusFeet, double heading)
    {
        double closest = 0;
        Node closestNode = null;
        foreach (Node n in Nodes)
        {
            // Both the bearing and the heading are rounded to whole degrees and must be equal. For
            // example, bearings 89.6 and 90.4 both round to 90 and match heading 90, but 90.6 does
            // not. Math.Round uses banker's rounding here, so 90.5 becomes 90 while 91.5 becomes
            // 92.
            if (Math.Round(GeoCalc.degreeBearing(loc, n.Point)) == Math.Round(heading))
            {
                double dist = GeoCalc.distanceFeet(loc, n.Point);
                if (dist <= radiusFeet)
                {
                    if (closestNode == null || dist < closest)
                    {
                        closest = dist;
                        closestNode = n;
                    }
                }
            }
        }

        return closestNode;
    }
    /// <summary>
    /// Works in three stages, and each later stage runs only if the earlier ones found nothing.
    /// First, a position on a runway yields that runway's exits. Next, a stand within 200 ft yields
    /// its taxiways, with its first connection added to gateEdges. Last, every named edge of the
    /// nodes within 1000 ft is used. Results are keyed by taxiway name, so at most one edge per
    /// name is returned. The string returned is a runway position label or a stand id, or null if
    /// neither applies.
    /// </summary>
    public string GetClosestEdges(GeoLocation loc, List<Edge> retList, List<Edge> gateEdges)
    {
        Dictionary<string, Edge> retDict = new Dictionary<string, Edge>();
        bool OnRw = false;
        string RwName = null;
        string locationId = null;

        foreach (var rw in Runways.Values)
        {
            // Only runways whose Label starts with a digit are considered, for example "09L" gives
            // "09". A label that starts with a letter gives an empty prefix and is skipped, as is
            // any runway 1000 ft long or shorter.
            var rwname = new string(rw.Label.TakeWhile(c => Char.IsDigit(c)).ToArray());
            if (rwname.Length > 0)
            {
                double dist = GeoCalc.distanceFeet(rw.start, rw.end);
                if ((dist > 1000.0) && rw.IsLocationOnRunway(loc))
                {
                    OnRw = true;
                    RwName = rw.Label;
                    locationId = rw.GetLabel(loc);
                    break;
                }
            }
        }

        if (OnRw && RwName != null)
        {
            // Runway nodes are matched by exact StrId equal to the full runway label, so labelling
            // nodes differently from Runway.Label yields null here and leaves this stage empty.
            var rwNode = GetClosestRunwayPointOnRunway(loc, RwName);
            if (rwNode != null)
            {
                List<Edge> taxiways = new List<Edge>();
                visited.Clear();
                // Walks along edges named after this runway and collects the first named edge, or
                // stand, reached on every other branch. Entries can be null when an unnamed branch
                // leads nowhere, which the null check below filters out.
                FindTaxiConnectionsForRunway(rwNode, RwName, taxiways);
                foreach (Edge e in taxiways)
                {
                    if (e != null && !retDict.ContainsKey(e.TaxiWayName))
                    {
                        retDict.Add(e.TaxiWayName, e);
                    }
                }
            }
        }

        if (retDict.Count == 0) // Check for Gate and any near connecting taxiways
        {
                var gate = GetClosestGate(loc);
                if (gate != null)
                {
                    // locationId is set even when the gate is beyond 200 ft, so the caller still
                    // gets a nearest-gate id.
                    locationId = gate.StrId;
                    if (GeoCalc.distanceFeet(loc, gate.Point) <= 200.0)
                    {
                        List<Edge> taxiways = new List<Edge>();
                        visited.Clear();
                        // A stand without connections gives no gate edge.
                        if (gate.Connections.Count > 0)
                            gateEdges.Add(gate.Connections[0]);
                        FindTaxiConnectionsForGate(gate, taxiways);
                        foreach (Edge e in taxiways)
                        {
                            if (e != null && !retDict.ContainsKey(e.TaxiWayName))
                            {
                                retDict.Add(e.TaxiWayName, e);
                            }
                        }
                    }
                }
            
        }

        if (retDict.Count == 0) // this should fix users at runway with no taxi to report
        {
            // Example: taxiway "A" reached from two nearby nodes, once by an edge ending 300 ft
            // from loc and once by an edge ending 120 ft away. The second edge replaces the first
            // because its ConnectedNode is closer.
            foreach (Node node in Nodes)
            {
                if (GeoCalc.distanceFeet(loc, node.Point) <= 1000.0)
                {
                    foreach (Edge taxi in node.Connections)
                    {
                        if ((taxi != null) && (taxi.TaxiWayName != null) && (taxi.TaxiWayName.Length > 0))
                        {
                            if (retDict.TryGetValue(taxi.TaxiWayName, out Edge result))
                            {
                                double existingdist = GeoCalc.distanceFeet(loc, result.ConnectedNode.Point);
                                double dist = GeoCalc.distanceFeet(loc, taxi.ConnectedNode.Point);
                                if (dist < existingdist)
                                {
                                    retDict[taxi.TaxiWayName] = taxi;
                                }
                            }
                            else
                            {
                                retDict.Add(taxi.TaxiWayName, taxi);
                            }
                        }
                    }
                }
            }
        }


        // Results are appended and retList is not cleared first, so the caller controls whether
        // earlier contents remain.
        retList.AddRange(retDict.Values.ToList());
        return locationId;
    }
        /// <summary>
        /// Names the edge with the runway's position-specific label from GetLabel, testing
        /// ConnectedNode before SourceNode and stopping at the first runway that holds either end.
        /// If no runway longer than 1000 ft contains either end, TaxiWayName is left unchanged.
        /// </summary>
        public void SetRunwayNameForEdge(Edge edg)
        {
            foreach (var rw in Runways.Values)
            {
                var rwname = new string(rw.Label.TakeWhile(c => Char.IsDigit(c)).ToArray());
                if (rwname.Length > 0)
                {
                    double rwDist = GeoCalc.distanceFeet(rw.start, rw.end);
                    if ((rwDist > 1000.0) && rw.IsLocationOnRunway(edg.ConnectedNode.Point))
                    {
                        edg.TaxiWayName = rw.GetLabel(edg.ConnectedNode.Point);
                        break;
                    }
                    else if ((rwDist > 1000.0) && rw.IsLocationOnRunway(edg.SourceNode.Point))
                    {
                        edg.TaxiWayName = rw.GetLabel(edg.SourceNode.Point);
                        break;
                    }

                }
            }
        }
        /// <summary>
        /// Uses the same runway test as SetRunwayNameForEdge but writes the whole runway Label, not
        /// the label for the point on it.
        /// </summary>
        public void SetRunwayIdForEdge(Edge edg)
        {
            foreach (var rw in Runways.Values)
            {
                var rwname = new string(rw.Label.TakeWhile(c => Char.IsDigit(c)).ToArray());
                if (rwname.Length > 0)
                {
                    double rwDist = GeoCalc.distanceFeet(rw.start, rw.end);
                    if ((rwDist > 1000.0) && rw.IsLocationOnRunway(edg.ConnectedNode.Point))
                    {
                        edg.TaxiWayName = rw.Label;
                        break;
                    }
                    else if ((rwDist > 1000.0) && rw.IsLocationOnRunway(edg.SourceNode.Point))
                    {
                        edg.TaxiWayName = rw.Label;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Follows every edge of the start taxiway outward from start.SourceNode in both directions
        /// and gathers edges that leave it. The result is one edge per other taxiway name, which
        /// lists the taxiways that cross or branch from it.
        /// </summary>
        public List<Edge> GetEdgesOnTaxiway(Edge start)
        {
            Dictionary<string, Edge> retDict = new Dictionary<string, Edge>();
            List<Edge> retList = new List<Edge>();           
            List<Edge> taxiways = new List<Edge>();

            visited.Clear();
            // Marking the start node first keeps the walks from coming back through it.
            visited.Add(start.SourceNode);
            
            // Find Edges On Same TaxiWay
            foreach (Edge e in start.SourceNode.Connections)
            {
                if (e.TaxiWayName.Equals(start.TaxiWayName))
                {
                    taxiways.Add(e);
                }              
            }
            
            foreach (Edge e in taxiways)
            {
                FindTaxiConnectionsOnTaxiway(e.ConnectedNode, start.TaxiWayName, retList);
            }

            // When several edges share a name, the first one collected is kept. The named edges
            // that FindAllTaxiwaysOnEmptyPath gathers can also carry the start taxiway's own name.
            foreach (Edge e in retList)
            {
                if (e != null && !retDict.ContainsKey(e.TaxiWayName))
                {
                    retDict.Add(e.TaxiWayName, e);
                }
            }


            return retDict.Values.ToList();
        }


        /// <summary>
        /// Adds the named edges leaving this node. Only if the shared list is still empty does it
        /// step across its unnamed edges to their far nodes. Because taxiways is shared, once any
        /// branch has found a name, later calls add their own named edges but descend no further.
        /// </summary>
        private void FindTaxiConnectionsForGate(Node gate, List<Edge> taxiways)
        {
            if (visited.Contains(gate))
                return;
            visited.Add(gate);

            List<Edge> tmptaxiways = new List<Edge>();
            foreach (Edge e in gate.Connections)
            {
                if (e.TaxiWayName != null && e.TaxiWayName.Length > 0)
                    taxiways.Add(e);
                else
                    tmptaxiways.Add(e);
            }

            if (taxiways.Count == 0)
            {
                foreach (Edge t in tmptaxiways)
                {
                    FindTaxiConnectionsForGate(t.ConnectedNode, taxiways);
                }
            }


        }

        /// <summary>
        /// Moves along edges that carry rwId, collecting one result per other edge leaving the
        /// runway nodes. For those edges, FindTaxiwayOnPath returns the edge itself if it is named,
        /// or follows the unnamed branch to its first named edge or stand.
        /// </summary>
        private void FindTaxiConnectionsForRunway(Node rwNode, string rwId, List<Edge> taxiways)
        {

            if (visited.Contains(rwNode))
                return;
            visited.Add(rwNode);


            foreach (Edge e in rwNode.Connections)
            {
                if (e.TaxiWayName != null && e.TaxiWayName.Length > 0 )
                {
                    if(e.TaxiWayName.Equals(rwId))
                    {
                        FindTaxiConnectionsForRunway(e.ConnectedNode, rwId, taxiways);
                    }
                    else
                    {
                        taxiways.Add(FindTaxiwayOnPath(e));
                    }
                }
                else
                {
                    taxiways.Add(FindTaxiwayOnPath(e)); // new edge going out
                }
            }
        }
        /// <summary>
        /// The node is marked here without first checking it. Callers check visited before
        /// recursing so each node is expanded once, but GetEdgesOnTaxiway's first calls do no such
        /// check.
        /// </summary>
        private void FindTaxiConnectionsOnTaxiway(Node taxiNode, string wayId, List<Edge> taxiways)
        {
            visited.Add(taxiNode);

            foreach (Edge e in taxiNode.Connections)
            {
                if (e.TaxiWayName != null && e.TaxiWayName.Length > 0)
                {
                    if (e.TaxiWayName.Equals(wayId))
                    {

                        if (!visited.Contains(e.ConnectedNode))
                        {
                            FindTaxiConnectionsOnTaxiway(e.ConnectedNode, wayId, taxiways);
                        }

                        // Edges are directed, so both ends are tested. This lets the walk continue
                        // whichever end of the edge is the one not yet seen.
                        if (!visited.Contains(e.SourceNode))
                        {
                            FindTaxiConnectionsOnTaxiway(e.SourceNode, wayId, taxiways);
                        }
                    }
                    else
                    {
                        taxiways.Add(e);
                    }
                }
                else // intersection between 2 empty edges
                {
                    // An unnamed edge is followed through its whole unnamed chain, and every named
                    // edge found there is collected.
                    FindAllTaxiwaysOnEmptyPath(e, taxiways);
                }
            }
        }

        /// <summary>
        /// Unlike FindTaxiwayOnPath, this does not stop at the first hit. It gathers every named
        /// edge reachable through unnamed edges, and it ends a branch at a stand.
        /// </summary>
        private void FindAllTaxiwaysOnEmptyPath(Edge edg, List<Edge> results)
        {
            if (!visited.Contains(edg.ConnectedNode))
            {
                visited.Add(edg.ConnectedNode);
                if (Gates.Contains(edg.ConnectedNode))
                {
                    // This writes the stand's StrId into the edge's TaxiWayName on the shared
                    // graph. Later searches then treat the edge as a named taxiway.
                    edg.TaxiWayName = edg.ConnectedNode.StrId;
                    results.Add(edg);
                    return;
                }

                foreach (Edge e in edg.ConnectedNode.Connections)
                {
                    if (e.TaxiWayName == null || e.TaxiWayName.Length == 0)
                    {
                        // Skipping the edge that leads straight back to the node just left stops
                        // the walk from bouncing between two nodes. Longer loops are stopped by
                        // visited.
                        if (e.ConnectedNode != edg.SourceNode)
                        {
                            FindAllTaxiwaysOnEmptyPath(e, results);
                        }
                    }
                    else
                    {
                        results.Add(e);
                    }
                }
            }
        }

        /// <summary>
        /// A depth-first search along unnamed edges that returns the first named edge it reaches.
        /// Reaching a stand also ends the search: the edge into it is named after the stand and
        /// returned. It returns null when every branch ends without either.
        /// </summary>
        private Edge FindTaxiwayOnPath(Edge edg)
        {
            if (edg.TaxiWayName != null && edg.TaxiWayName.Length > 0)
            {
                return edg;
            }
            else if (!visited.Contains(edg.ConnectedNode))
            {
                visited.Add(edg.ConnectedNode);
                if (Gates.Contains(edg.ConnectedNode))
                {
                    edg.TaxiWayName = edg.ConnectedNode.StrId;
                    return edg;
                }

                foreach (Edge e in edg.ConnectedNode.Connections)
                {
                    if (e.ConnectedNode != edg.SourceNode)
                    {
                        var x = FindTaxiwayOnPath(e);
                        if (x != null)
                            return x;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Tries three candidate sets in turn: stands listing the airline, then stands whose StrId
        /// contains "CARGO" or "GATE", then any stand. Each set uses the same filters for user
        /// position, occupancy and size. The set found is sorted by distance from loc, then
        /// narrowed and sorted by Radius before a random pick. Returns null only when all three
        /// sets are empty.
        /// </summary>
        public Node GetClosestGate(GeoLocation loc, GeoLocation userPos, double wingSpanMeters, string airlineIcao, bool replaceStatic, bool forceGate, bool isCargo)
        {
            //Try Gates with airline and gate size first
            List<SortedNode> gatesInRange = GetGatesByAirline(airlineIcao, loc, userPos, replaceStatic, wingSpanMeters);

            if (gatesInRange.Count == 0)
                gatesInRange = GetGatesByType(isCargo ? "CARGO" : "GATE", loc, userPos, replaceStatic, wingSpanMeters); //just get a gate near aircraft


            if (gatesInRange.Count == 0)
                gatesInRange = GetGatesByType(null, loc, userPos, replaceStatic, wingSpanMeters); //try any gate

            if (gatesInRange.Count == 0)
                return null; // no free gates left

            //WE HAVE GATES - find the closest half then randomise those by returning half of the closest
            gatesInRange.Sort(delegate (SortedNode x, SortedNode y) { return x.distance.CompareTo(y.distance); });//sort by distance

            // Example with 9 candidates: half is 4, RemoveRange(4, 5) keeps the 4 nearest, and one
            // of them is chosen uniformly at random.
            if (gatesInRange.Count > 4)
            {
                int half = gatesInRange.Count / 2;
                gatesInRange.RemoveRange(half, gatesInRange.Count - (half));
                gatesInRange.Sort(delegate (SortedNode x, SortedNode y) { return x.sNode.Radius.CompareTo(y.sNode.Radius); }); // sort by smaller radius now
                int rndm = rnd.Next(gatesInRange.Count);
                return gatesInRange[rndm].sNode;
            }
            else
            {
                gatesInRange.Sort(delegate (SortedNode x, SortedNode y) { return x.sNode.Radius.CompareTo(y.sNode.Radius); }); // sort by smaller radius now
                // With 1 to 3 candidates, Count / 2 is 0 or 1, so rnd.Next returns 0 and the stand
                // with the smallest Radius is always chosen. With 4 candidates, one of the two
                // smallest is chosen.
                int rndm = rnd.Next(gatesInRange.Count / 2);
                return gatesInRange[rndm].sNode;

            }
        }

        private List<SortedNode> GetGatesByType(string gateType, GeoLocation loc, GeoLocation userPos, bool replaceStatic, double wingSpanMeters)
        {
            List<SortedNode> gatesInRange = new List<SortedNode>();
            foreach (Node node in Gates)
            {
                // Stands within 50 ft of userPos are skipped, so the stand the user already
                // occupies is never offered.
                if (GeoCalc.distanceFeet(node.Point, userPos) < 50)
                    continue;

                // An occupied stand is offered only when replaceStatic is true and the stand is
                // static.
                if (node.Occupied && (!(replaceStatic && node.Static)))
                    continue;

                // A stand passes when the wingspan is at most twice its Radius. For example,
                // Radius 20 accepts a wingspan up to 40.
                if (wingSpanMeters > node.Radius * 2)
                    continue;

                // Substring match on StrId; a null gateType accepts every stand, a stand without
                // StrId matches no type.
                if (gateType == null || (node.StrId != null && node.StrId.Contains(gateType)))
                {

                    gatesInRange.Add(new SortedNode(node, GeoCalc.distanceFeet(loc, node.Point)));
                }
            }

            return gatesInRange;
        }
        private List<SortedNode> GetGatesByAirline(string airlineIcao, GeoLocation loc, GeoLocation userPos, bool replaceStatic, double wingSpanMeters)
        {
            List<SortedNode> gatesInRange = new List<SortedNode>();
            foreach (Node node in Gates)
            {
                if (GeoCalc.distanceFeet(node.Point, userPos) < 50)
                    continue;

                if (node.Occupied && (!(replaceStatic && node.Static)))
                    continue;

                if (wingSpanMeters > node.Radius * 2)
                    continue;

                // IcaoCodes is uppercased and split on '|', but airlineIcao is compared as given.
                // So "dlh|clh" matches "DLH" but never "dlh".
                if (node.IcaoCodes == null || !node.IcaoCodes.ToUpper().Split('|').Contains(airlineIcao))
                    continue;

                gatesInRange.Add(new SortedNode(node, GeoCalc.distanceFeet(loc, node.Point)));

            }

            return gatesInRange;
        }

        /// <summary>
        /// No radius limit applies, so this returns null only when Helipads is empty. The same
        /// holds for GetClosestGate(loc) below.
        /// </summary>
        public Node GetClosestHelipad(GeoLocation loc)
        {
            double closest = 0;
            Node closestNode = null;
            foreach (Node n in Helipads)
            {

                double dist = GeoCalc.distanceFeet(loc, n.Point);
                if (closestNode == null || dist < closest)
                {
                    closest = dist;
                    closestNode = n;
                }
            }

            return closestNode;
        }

        public Node GetClosestGate(GeoLocation loc)
        {
            double closest = 0;
            Node closestNode = null;
            foreach (Node n in Gates)
            {

                double dist = GeoCalc.distanceFeet(loc, n.Point);
                if (closestNode == null || dist < closest)
                {
                    closest = dist;
                    closestNode = n;
                }
            }

            return closestNode;
        }

        /// <summary>
        /// Only nodes of Type 2 (runway) are considered, with no distance limit.
        /// </summary>
        public Node GetClosestRunwayPoint(GeoLocation loc)
        {
            double closest = 0;
            Node closestNode = null;
            foreach (Node n in Nodes)
            {
                if (n.Type == 2)
                {
                    double dist = GeoCalc.distanceFeet(loc, n.Point);
                    if (closestNode == null || dist < closest)
                    {
                        closest = dist;
                        closestNode = n;
                    }
                }
            }

            return closestNode;
        }

        public Node GetClosestRunwayPointOnRunway(GeoLocation loc, string rwid)
        {
            double closest = 0;
            Node closestNode = null;
            foreach (Node n in Nodes)
            {
                // Requires an exact, case-sensitive StrId match with rwid; a null StrId never matches.
                if (n.Type == 2 && rwid != null && rwid.Equals(n.StrId))
                {
                    double dist = GeoCalc.distanceFeet(loc, n.Point);
                    if (closestNode == null || dist < closest)
                    {
                        closest = dist;
                        closestNode = n;
                    }
                }
            }

            return closestNode;
        }

        public Node GetClosestNode(GeoLocation loc)
        {
            double closest = 0;
            Node closestNode = null;
            foreach (Node n in Nodes)
            {
                // Ramp nodes (Type 3) are left out, so every other node type can be returned.
                if (n.Type != 3) // Ramp
                {
                    double dist = GeoCalc.distanceFeet(loc, n.Point);
                    if (closestNode == null || dist < closest)
                    {
                        closest = dist;
                        closestNode = n;
                    }
                }
            }

            return closestNode;
        }

        /// <summary>
        /// Every stand is counted once: it is a gate if its StrId contains "GATE" and a parking
        /// otherwise, and it counts as either free or occupied.
        /// </summary>
        public GateState GateState(bool ignoreStatic)
        {
            GateState st = new GateState();
            foreach (Node n in Gates)
            {
                if (n.StrId != null && n.StrId.Contains("GATE"))
                {
                    if (n.Occupied)
                    {
                        // When ignoreStatic is true, an occupied static stand counts as free. This
                        // matches how GetGatesByType treats static stands when replaceStatic is
                        // true.
                        if (n.Static && ignoreStatic)
                            st.numberOfFreeGates++;
                        else
                            st.numberOfOccupiedGates++;
                    }
                    else
                        st.numberOfFreeGates++;
                }
                else
                {
                    if (n.Occupied)
                    {
                        if (n.Static && ignoreStatic)
                            st.numberOfFreeParkings++;
                        else
                            st.numberOfOccupiedParkings++;
                    }
                    else
                        st.numberOfFreeParkings ++;
                }
            }

            return st;
        }

    }

    /// <summary>
    /// Four counters filled by Map.GateState. They start at zero and are only incremented.
    /// </summary>
    public class GateState
    {
        public int numberOfOccupiedGates = 0;
        public int numberOfFreeGates = 0;
        public int numberOfOccupiedParkings = 0;
        public int numberOfFreeParkings = 0;

    }

    /// <summary>
    /// Pairs a stand with its distance from the requested location so that GetClosestGate can sort
    /// candidates without recomputing distances.
    /// </summary>
    public class SortedNode
    {
        public SortedNode(Node sNode, double dist)
        {
            this.sNode = sNode;
            this.distance = dist;
        }

        public Node sNode;

        public double distance;
    }


    /// <summary>
    /// Two Node objects are equal when latitude, longitude and Index all match. List.Contains on
    /// visited and Gates relies on this, so a different Node object with the same values counts as
    /// already seen or as a stand.
    /// </summary>
    public class Node : IEquatable<Node>
    {
        public Node(Map map)
        {
            this.map = map;
        }
        public List<Edge> Connections { get; set; } = new List<Edge>();

        public Map map { get; set; }
        public int Index { get; set; }
        public string StrId { get; set; }       
        public GeoLocation Point { get; set; }

        // Dijkstra Specific
        public double? MinCostToStart { get; set; }
        public Node NearestToStart { get; set; }
        public bool Visited { get; set; }

        // AStar Specific 
        public double StraightLineDistanceToEnd { get; set; }
        public double StraightLineBearingToEnd { get; set; }

        public bool Occupied { get; set; } = false;
        public uint OccupiedById { get; set; } = 0;
        public bool Static { get; set; } = false;
        public double Radius { get; set; } = 0;  
        public double Tee1 { get; set; }
        public double Tee2 { get; set; }
        public double Tee3 { get; set; }
        public double Tee4 { get; set; }
        public string IcaoCodes { get; set; } // for gates
        public string ParkingType { get; set; }
        public bool isMilitary { get; set; } =false;
        public bool isHoldShort { get; set; } = false;
        public bool CargoParking { get; set; } = false;
        public bool isVirtualHelipad { get; set; } = false;
        public bool showsPadObject { get; set; } = false;

        // flags if 0=node, 1=ATC, 2=Runway, 3=Ramp
        public int Type { get; set; }
        public string OnRunway { get; set; }
   
        public double StraightLineDistanceTo(Node end)
        {
            return GeoCalc.distanceFeet(this.Point, end.Point);
        }

        public double StraightLineBearingTo(Node end)
        {
            return GeoCalc.degreeBearing(this.Point, end.Point);
        }

        /// <summary>
        /// Set as a side effect of LowestDeviation to the edge behind its result. If no edge
        /// qualifies, it keeps whatever value it had before.
        /// </summary>
        public Edge lowestEdg { get; set; }
        /// <summary>
        /// Returns the outgoing direction closest to heading by absolute angle. Example: heading 90
        /// with neighbours at bearings 91 and 120. If straightAllowed is true, 91 wins with a
        /// difference of 1. If it is false, edges within 2 degrees are excluded and 120 wins with a
        /// difference of 30. Returns null when no edge qualifies.
        /// </summary>
        public EdgeDeviation LowestDeviation(double heading, bool straightAllowed)
        {
            EdgeDeviation minEd = null;
            foreach (Edge e in Connections)
            {
                double dir = GeoCalc.degreeBearing(this.Point, e.ConnectedNode.Point);
                double difference = Math.Abs(GeoCalc.GetAngleBetween(heading, dir));
                if(straightAllowed || difference > 2 ) // if set straight is allowed, else we want to alway un slightly
                {
                    if (minEd == null || difference < minEd.difference)
                    {
                        minEd = new EdgeDeviation(dir, difference);
                        lowestEdg = e;
                    }
                }
            }

            return minEd;
        }

        /// <summary>
        /// Returns true as soon as any node is under 10 ft away. An empty list gives false.
        /// </summary>
        internal bool TooCloseToAny(List<Node> nodes)
        {
            foreach(var n in nodes)
            {
                if(GeoCalc.distanceFeet(this.Point, n.Point) < 10.0 ) // less that 10ft - its too close
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the path-search state. StraightLineBearingToEnd is not cleared.
        /// </summary>
        public void Reset(bool ignoreRunways)
        {
            MinCostToStart = null;
            NearestToStart = null;
            Visited = false;
            StraightLineDistanceToEnd = 0;

            foreach (Edge child in Connections)
            {
                // The penalty is added on top of the stored length, so a 500 ft runway edge then
                // reports Length 10500. This makes any search that costs edges by Length avoid
                // runways. Passing false restores the plain length.
                if (ignoreRunways && child.Type == (int)EdgeTypeEnum.RUNWAY)
                    child.LengthAdjust = (10000);
                else
                    child.LengthAdjust = 0;
            }
        }

        public bool Equals(Node n)
        {
            if (n.Point.Latitude == Point.Latitude && n.Point.Longitude == Point.Longitude && this.Index == n.Index)
                return true;

            return false;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Node);
        }

        /// <summary>
        /// XORs the same three values that Equals compares, so equal nodes always get equal hash
        /// codes.
        /// </summary>
        public override int GetHashCode()
        {
            return Point.Latitude.GetHashCode() ^ Point.Longitude.GetHashCode() ^ Index.GetHashCode();
        }
    }

    public class Edge
    {
        /// <summary>
        /// The getter returns the stored length plus LengthAdjust. The setter stores only the base
        /// length, so an existing penalty survives a new assignment.
        /// </summary>
        public double Length {
            get
            {
                return _length + LengthAdjust;
            }
            set
            {
                _length = value;
            }
        }
        private double _length;
        public double LengthAdjust { get; set; }
        public Node SourceNode { get; set; } 
        public Node ConnectedNode { get; set; }
        public int Type { get; set; }
        public double Heading { get; set; }
        public string TaxiWayName { get; set; }

        

        /// <summary>
        /// Treats latitude as x and longitude as y on a flat plane and solves both line equations
        /// by Cramer's rule. For example, (0,0)-(2,2) and (0,2)-(2,0) give a1=2, b1=-2, c1=0,
        /// a2=-2, b2=-2, c2=-4 and det=-8, which yields (1,1). Parallel or collinear edges (det 0)
        /// have no single crossing and give null.
        /// </summary>
        public GeoLocation IntersectWith(Edge other)
        {
            GeoLocation A = new GeoLocation(0, 0);
            GeoLocation B = new GeoLocation(0, 0);
            GeoLocation C = new GeoLocation(0, 0);
            GeoLocation D = new GeoLocation(0, 0);

            A.Latitude =  this.SourceNode.Point.Latitude;
            B.Latitude =  this.ConnectedNode.Point.Latitude;
            C.Latitude =  other.SourceNode.Point.Latitude;
            D.Latitude =  other.ConnectedNode.Point.Latitude;

            A.Longitude = this.SourceNode.Point.Longitude;
            B.Longitude = this.ConnectedNode.Point.Longitude;
            C.Longitude = other.SourceNode.Point.Longitude;
            D.Longitude = other.ConnectedNode.Point.Longitude;

            //Line AB represented as a1x + b1y = c1
            double a1 = B.Longitude - A.Longitude;
            double b1 = A.Latitude - B.Latitude;
            double c1 = a1 * A.Latitude + b1 * A.Longitude;
            
            // Line CD represented as a2x + b2y = c2
            double a2 = D.Longitude - C.Longitude;
            double b2 = C.Latitude - D.Latitude;
            double c2 = a2 * C.Latitude + b2 * C.Longitude;

            GeoLocation intersection = new GeoLocation(0, 0);
            intersection.Latitude =  (c1 * b2 - c2 * b1) / (a1 * b2 - a2 * b1);
            intersection.Longitude =  (a1 * c2 - a2 * c1) / (a1 * b2 - a2 * b1);


            // Double division by zero does not throw, so the NaN or infinite coordinates above do
            // no harm. This flag rejects parallel and collinear edges.
            bool valid = (a1 * b2 - a2 * b1) != 0;

            // check within bounds
            if (intersection.Longitude > A.Longitude && intersection.Longitude > B.Longitude)
                valid = false;
            if (intersection.Longitude > C.Longitude && intersection.Longitude > D.Longitude)
                valid = false;

            if (intersection.Longitude < A.Longitude && intersection.Longitude < B.Longitude)
                valid = false;
            if (intersection.Longitude < C.Longitude && intersection.Longitude < D.Longitude)
                valid = false;

            if (intersection.Latitude > A.Latitude && intersection.Latitude > B.Latitude)
                valid = false;
            if (intersection.Latitude > C.Latitude && intersection.Latitude > D.Latitude)
                valid = false;

            if (intersection.Latitude < A.Latitude && intersection.Latitude < B.Latitude)
                valid = false;
            if (intersection.Latitude < C.Latitude && intersection.Latitude < D.Latitude)
                valid = false;
            
            if (valid)
            {
                return intersection;
            }            

            return null;
        }

        public override string ToString()
        {
            // Returns the taxiway name, which may be null, so lists and debug views show edges by
            // name.
            return TaxiWayName;
        }
    }

    /// <summary>
    /// Holds the bearing from LowestDeviation and its absolute angle from the requested heading, in
    /// degrees.
    /// </summary>
    public class EdgeDeviation
    {
        public EdgeDeviation(double dir, double diff)
        {
            direction = dir;
            difference = diff;
        }

        public double direction;
        public double difference;


    }


}
