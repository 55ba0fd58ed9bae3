using System.Collections.Generic;

namespace BellaRia.Database
{
    /// <summary>
    /// Shortest taxi route on an airport map (Dijkstra over the edge lengths).
    /// </summary>
    public class TaxiRouteSearcher
    {
        /// <summary>
        /// The shortest route from map.StartNode to map.EndNode by Edge.Length (runway penalty
        /// of Map.Reset(true) included), in that order, as new locations with HoldShort set from
        /// the nodes. Empty when either node is missing or no route connects them. The route is
        /// also left in map.ShortestPath.
        /// </summary>
        public List<GeoLocation> GetShortestPath(Map map)
        {
            List<GeoLocation> route = new List<GeoLocation>();
            map.ShortestPath.Clear();
            if (map.StartNode == null || map.EndNode == null)
            {
                return route;
            }

            // clear the scratch fields only; Map.Reset would also drop Start/End and the penalty
            foreach (Node n in map.Nodes)
            {
                ClearScratch(n);
            }
            foreach (Node n in map.Gates)
            {
                ClearScratch(n);
            }
            foreach (Node n in map.Helipads)
            {
                ClearScratch(n);
            }
            ClearScratch(map.StartNode);
            ClearScratch(map.EndNode);

            List<Node> open = new List<Node>();
            map.StartNode.MinCostToStart = 0;
            open.Add(map.StartNode);
            while (open.Count > 0)
            {
                Node current = open[0];
                foreach (Node n in open)
                {
                    if (n.MinCostToStart < current.MinCostToStart)
                    {
                        current = n;
                    }
                }
                open.Remove(current);
                if (current.Visited)
                {
                    continue;
                }
                current.Visited = true;
                if (current == map.EndNode)
                {
                    break;
                }
                foreach (Edge e in current.Connections)
                {
                    Node next = e.ConnectedNode;
                    if (next == null || next.Visited)
                    {
                        continue;
                    }
                    double cost = current.MinCostToStart.Value + e.Length;
                    if (next.MinCostToStart == null || cost < next.MinCostToStart)
                    {
                        next.MinCostToStart = cost;
                        next.NearestToStart = current;
                        if (!open.Contains(next))
                        {
                            open.Add(next);
                        }
                    }
                }
            }

            if (!map.EndNode.Visited)
            {
                return route;
            }
            for (Node n = map.EndNode; n != null; n = n.NearestToStart)
            {
                map.ShortestPath.Insert(0, n);
                if (n == map.StartNode)
                {
                    break;
                }
            }
            foreach (Node n in map.ShortestPath)
            {
                GeoLocation loc = n.Point.clone();
                loc.HoldShort = n.isHoldShort;
                route.Add(loc);
            }
            return route;
        }

        private void ClearScratch(Node n)
        {
            n.MinCostToStart = null;
            n.NearestToStart = null;
            n.Visited = false;
        }
    }
}
