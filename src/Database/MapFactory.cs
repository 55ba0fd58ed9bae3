/*
 * Builds one airport's taxi map by reading the airport, runway ends, taxi points, stands, helipads
 * and taxi links from the shared database (Definitions.Instance.rwDB) into a single Map. Node
 * types are set in stages, and later stages override earlier ones: the hold-short flag gives 0 or
 * 1, a parking link raises a point to 3, and a runway link sets both ends to 2. AddEdge stores
 * each edge on its source node's Connections, so the count of a node's connections shows whether
 * anything links to it. Runway labels are assigned only after all links are in, because they
 * depend on the final type 2 marks.
 */
using System;
using System.Collections.Generic;

namespace BellaRia.Database
{
    /// <summary>
    /// Builds the taxi map (Map) of one airport from the airport database.
    /// </summary>
    public class MapFactory
    {
        /// <summary>
        /// The map of the airport icao: taxi points as Nodes (Type 2 runway, 3 ramp, 1 hold short,
        /// else 0), taxi paths as Edges both ways (closed and vehicle paths left out), parkings
        /// as Gates, helipads, runways and runway ends. An icao missing from the database gives an
        /// empty map located at where. With connectStands every stand that no parking path reaches
        /// is linked both ways to its nearest taxi point off the runways.
        /// </summary>
        public Map GenerateMapForIcao(string icao, GeoLocation where, bool connectStands)
        {
            RunwayInformationDbHandler db = Definitions.Instance.rwDB;
            Map map = new Map();
            map.icao = icao;
            map.Location = where;

            // When the database has no row for icao, the map keeps the caller's location and gets
            // no runways, nodes or gates.
            AirportInformation apinfo = db.GetAirport(icao);
            if (apinfo == null)
            {
                return map;
            }
            map.Location = apinfo.MyLocation;
            map.isCivillian = apinfo.civillian;
            map.isMilitary = apinfo.military;
            map.hasSlopedRunway = apinfo.slopedRunway;
            map.RunwayLength = apinfo.rwlength;

            // runways from the two ends sharing rwid
            Dictionary<string, List<RunwayInformation>> ends = new Dictionary<string, List<RunwayInformation>>();
            foreach (RunwayInformation ri in db.GetRunwayPoints(icao))
            {
                map.RunwayPoints.Add(ri.MyLocation);
                if (!ends.ContainsKey(ri.rwid))
                {
                    ends.Add(ri.rwid, new List<RunwayInformation>());
                }
                ends[ri.rwid].Add(ri);
            }
            foreach (KeyValuePair<string, List<RunwayInformation>> rw in ends)
            {
                // A rwid with only one end row gives a Runway whose second end is null; if there
                // are more than two rows, only the first two are used.
                map.Runways.Add(rw.Key, new Runway(rw.Value[0], rw.Value.Count > 1 ? rw.Value[1] : null));
            }

            Dictionary<int, Node> points = new Dictionary<int, Node>();
            foreach (TaxiPointInformation tp in db.GetTaxiwayPointsForAirport(icao))
            {
                // If a taxi point index appears more than once, the first row is kept and later
                // rows are skipped; stands are handled the same way below.
                if (points.ContainsKey(tp.index))
                {
                    continue;
                }
                Node node = new Node(map);
                node.Index = tp.index;
                node.Point = new GeoLocation(tp.latitude, tp.longitude, apinfo.altitude);
                // Any point type of 2 or higher counts as hold short: type 1 gives Type 0, and
                // type 3 gives Type 1.
                node.isHoldShort = tp.type >= 2;
                node.Type = node.isHoldShort ? 1 : 0;
                points.Add(tp.index, node);
                map.Nodes.Add(node);
            }

            Dictionary<int, Node> stands = new Dictionary<int, Node>();
            foreach (GateInformation gi in db.GetGatesForAirport(icao))
            {
                if (stands.ContainsKey(gi.index))
                {
                    continue;
                }
                Node gate = new Node(map);
                gate.Index = gi.index;
                gate.StrId = gi.description;
                gate.Point = new GeoLocation(gi.latitude, gi.longitude, apinfo.altitude);
                gate.Point.Heading = gi.heading;
                gate.Radius = gi.radius;
                gate.Tee1 = gi.teeOffset_1;
                gate.Tee2 = gi.teeOffset_2;
                gate.Tee3 = gi.teeOffset_3;
                gate.Tee4 = gi.teeOffset_4;
                gate.IcaoCodes = gi.airlineCodes;
                gate.ParkingType = gi.parkingType;
                // These are case-sensitive substring tests, so a description holding "Cargo"
                // rather than "CARGO" is not marked as cargo.
                gate.CargoParking = gi.description.Contains("CARGO");
                gate.isMilitary = gi.description.Contains("MIL");
                gate.Type = 3;
                stands.Add(gi.index, gate);
                map.Gates.Add(gate);
            }

            foreach (GateInformation hp in db.GetHelipadsForAirport(icao))
            {
                // Helipads take their altitude from their own row rather than the airport
                // elevation, get no Index, and carry the airport icao as StrId.
                Node pad = new Node(map);
                pad.StrId = icao;
                pad.Point = new GeoLocation(hp.latitude, hp.longitude, hp.altitude);
                pad.Point.Heading = hp.heading;
                pad.isMilitary = apinfo.military;
                map.Helipads.Add(pad);
            }

            foreach (TaxiLinkInformation link in db.GetTaxiwayLinksForAirport(icao))
            {
                if (link.type == (int)EdgeTypeEnum.CLOSED || link.type == (int)EdgeTypeEnum.VEHICLE)
                {
                    continue;
                }
                Node source;
                Node target;
                // A link's source must be a taxi point; links whose source index is not among the
                // points are dropped.
                if (!points.TryGetValue(link.sourceindex, out source))
                {
                    continue;
                }
                if (link.type == (int)EdgeTypeEnum.PARKING)
                {
                    // Parking links look up their target among the stands, because stand indexes
                    // are kept in a separate dictionary from taxi point indexes.
                    if (!stands.TryGetValue(link.targetindex, out target))
                    {
                        continue;
                    }
                    // A point already marked as runway keeps Type 2, but a runway link read later
                    // still overrides a 3 set here.
                    if (source.Type != 2)
                    {
                        source.Type = 3;
                    }
                }
                else if (!points.TryGetValue(link.targetindex, out target))
                {
                    continue;
                }
                if (link.type == (int)EdgeTypeEnum.RUNWAY)
                {
                    source.Type = 2;
                    target.Type = 2;
                }
                // Length and heading are computed for each direction separately, so the back edge
                // has the reverse bearing.
                Edge there = AddEdge(source, target, link.type, link.taxiWayName);
                Edge back = AddEdge(target, source, link.type, link.taxiWayName);
                if (link.type == (int)EdgeTypeEnum.RUNWAY)
                {
                    // Only the forward edge is passed to SetRunwayIdForEdge; the name it leaves
                    // there is then copied onto the back edge, so this order matters.
                    map.SetRunwayIdForEdge(there);
                    back.TaxiWayName = there.TaxiWayName;
                }
            }

            // runway nodes carry the label of the runway they lie on (as rwid)
            foreach (Node node in map.Nodes)
            {
                if (node.Type == 2)
                {
                    foreach (Runway rw in map.Runways.Values)
                    {
                        // The first runway in the dictionary that contains the point supplies the
                        // label; a type 2 node on no runway keeps its StrId unchanged.
                        if (rw.IsLocationOnRunway(node.Point))
                        {
                            node.StrId = rw.Label;
                            node.OnRunway = rw.Label;
                            break;
                        }
                    }
                }
            }

            // Requiring at least one node means the search below always finds a nearest node.
            if (connectStands && map.Nodes.Count > 0)
            {
                foreach (Node gate in map.Gates)
                {
                    // A stand reached by a parking link already has the back edge in its own
                    // Connections, so only unlinked stands are counted here as empty.
                    if (gate.Connections.Count == 0)
                    {
                        Node nearest = null;
                        double nearestDist = 0;
                        foreach (Node node in map.Nodes)
                        {
                            // a runway point only when the airport has no other taxi point
                            double dist = GeoCalc.distanceFeet(gate.Point, node.Point) + (node.Type == 2 ? 1e9 : 0);
                            if (nearest == null || dist < nearestDist)
                            {
                                nearest = node;
                                nearestDist = dist;
                            }
                        }
                        // The new stand links get both directions and an empty taxiway name.
                        AddEdge(nearest, gate, (int)EdgeTypeEnum.PARKING, "");
                        AddEdge(gate, nearest, (int)EdgeTypeEnum.PARKING, "");
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// Adds the edge from source to target (length in feet, bearing) to source's connections.
        /// </summary>
        private Edge AddEdge(Node source, Node target, int type, string name)
        {
            Edge edge = new Edge();
            edge.SourceNode = source;
            edge.ConnectedNode = target;
            edge.Type = type;
            edge.TaxiWayName = name;
            // Length is in feet, and heading is the bearing from source to target.
            edge.Length = GeoCalc.distanceFeet(source.Point, target.Point);
            edge.Heading = GeoCalc.degreeBearing(source.Point, target.Point);
            source.Connections.Add(edge);
            return edge;
        }
    }
}
