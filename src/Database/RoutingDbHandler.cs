using System;
using System.Collections.Generic;
using System.Data.SQLite;
using BellaRia.Database;

namespace BellaRia
{
    /// <summary>
    /// The airway tables of the airport database: waypoints and airway segments written by the
    /// scenery scan, and routes along the airways for SimAI flight plans.
    /// </summary>
    public class RoutingDbHandler : SQLiteDbHandler
    {
        /// <summary>
        /// Segments longer than this (nm) are taken as a wrong pairing of equal idents.
        /// </summary>
        private const double maxSegmentMiles = 600.0;

        /// <summary>
        /// Creates the waypoint and airway tables when missing.
        /// </summary>
        public RoutingDbHandler(SQLiteConnection dbConnection) : base(dbConnection)
        {
            ExecuteNonQuery("create table if not exists waypoint (ident varchar(8), region varchar(4), type INT, latitude real, longitude real)");
            ExecuteNonQuery("create index if not exists wpidx on waypoint(ident)");
            ExecuteNonQuery("create index if not exists wplatidx on waypoint(latitude)");
            ExecuteNonQuery("create table if not exists airway (name varchar(8), type INT, fromident varchar(8), toident varchar(8))");
            ExecuteNonQuery("create index if not exists awidx on airway(fromident)");
        }

        /// <summary>
        /// Deletes all waypoints and airway segments (before a new scan).
        /// </summary>
        public void ClearRoutes()
        {
            ExecuteNonQuery("delete from waypoint");
            ExecuteNonQuery("delete from airway");
        }

        /// <summary>
        /// Stores a waypoint (ident and region upper-cased; type as the scenery gives it).
        /// </summary>
        public void AddWaypoint(string ident, string region, int type, double latitude, double longitude)
        {
            using (SQLiteCommand cmd = new SQLiteCommand("insert into waypoint (ident, region, type, latitude, longitude) values (@ident, @region, @type, @lat, @lon)", m_dbConnection))
            {
                cmd.Parameters.AddWithValue("@ident", Clean(ident));
                cmd.Parameters.AddWithValue("@region", Clean(region));
                cmd.Parameters.AddWithValue("@type", type);
                cmd.Parameters.AddWithValue("@lat", latitude);
                cmd.Parameters.AddWithValue("@lon", longitude);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores one airway segment between two waypoint idents. routeType as the scenery gives
        /// it (1 victor, 2 jet, 3 both, the values of ROUTING_TYPE). Segments are used both ways.
        /// </summary>
        public void AddRouteSegment(string routeName, int routeType, string fromIdent, string toIdent)
        {
            using (SQLiteCommand cmd = new SQLiteCommand("insert into airway (name, type, fromident, toident) values (@name, @type, @from, @to)", m_dbConnection))
            {
                cmd.Parameters.AddWithValue("@name", Clean(routeName));
                cmd.Parameters.AddWithValue("@type", routeType);
                cmd.Parameters.AddWithValue("@from", Clean(fromIdent));
                cmd.Parameters.AddWithValue("@to", Clean(toIdent));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The shortest route along the airways of routeType (VICTOR also takes segments of both
        /// kinds, likewise JET; ALL takes every segment) from the airway fix nearest to from to the
        /// one nearest to to, as locations named by their idents, in flying order. Only airways
        /// inside the box around both positions (widened by a quarter of their distance, at least
        /// 100 nm) are used. Empty when no airway fix is near either end, both are the same fix,
        /// or no route connects them.
        /// The route finder asks from its own thread, so a database file is read through a
        /// connection of its own while the UI thread keeps the shared one; an in-memory database
        /// can only be read through the shared connection.
        /// </summary>
        public List<GeoLocation> GetAirwayRoute(GeoLocation from, GeoLocation to, ROUTING_TYPE routeType)
        {
            if (string.IsNullOrEmpty(m_dbConnection.FileName))
            {
                return GetAirwayRoute(m_dbConnection, from, to, routeType);
            }
            using (SQLiteConnection connection = new SQLiteConnection(m_dbConnection.ConnectionString))
            {
                connection.Open();
                return GetAirwayRoute(connection, from, to, routeType);
            }
        }

        private List<GeoLocation> GetAirwayRoute(SQLiteConnection connection, GeoLocation from, GeoLocation to, ROUTING_TYPE routeType)
        {
            List<GeoLocation> route = new List<GeoLocation>();
            double margin = Math.Max(100.0, GeoCalc.distanceFeet(from, to) / Definitions.NmInFeet / 4);

            // waypoints in the box by ident
            Dictionary<string, List<int>> byIdent = new Dictionary<string, List<int>>();
            List<GeoLocation> wps = GetWaypointsInBox(connection, from, to, margin);
            for (int i = 0; i < wps.Count; i++)
            {
                if (!byIdent.ContainsKey(wps[i].Description))
                {
                    byIdent.Add(wps[i].Description, new List<int>());
                }
                byIdent[wps[i].Description].Add(i);
            }

            // airway graph: each segment joins the closest pair of waypoints with its idents
            List<List<int>> next = new List<List<int>>();
            foreach (GeoLocation wp in wps)
            {
                next.Add(new List<int>());
            }
            string sql = "SELECT fromident, toident FROM airway WHERE (type = @type or type = 3 or @type = 3) and fromident in (SELECT ident FROM waypoint WHERE " + boxCondition + ")";
            using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
            {
                cmd.Parameters.AddWithValue("@type", (int)routeType);
                AddBoxParameters(cmd, from, to, margin);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        List<int> fromList;
                        List<int> toList;
                        if (!byIdent.TryGetValue(getStringField(reader, "fromident"), out fromList) ||
                            !byIdent.TryGetValue(getStringField(reader, "toident"), out toList))
                        {
                            continue;
                        }
                        int a = -1;
                        int b = -1;
                        double best = maxSegmentMiles * Definitions.NmInFeet;
                        foreach (int f in fromList)
                        {
                            foreach (int t in toList)
                            {
                                double dist = GeoCalc.distanceFeet(wps[f], wps[t]);
                                if (f != t && dist <= best)
                                {
                                    best = dist;
                                    a = f;
                                    b = t;
                                }
                            }
                        }
                        if (a >= 0 && !next[a].Contains(b))
                        {
                            next[a].Add(b);
                            next[b].Add(a);
                        }
                    }
                }
            }

            int start = ClosestOnAirway(from, wps, next);
            int end = ClosestOnAirway(to, wps, next);
            if (start < 0 || end < 0 || start == end)
            {
                return route;
            }

            // Dijkstra by distance
            double[] cost = new double[wps.Count];
            int[] prev = new int[wps.Count];
            bool[] done = new bool[wps.Count];
            for (int i = 0; i < wps.Count; i++)
            {
                cost[i] = double.MaxValue;
                prev[i] = -1;
            }
            cost[start] = 0;
            List<int> open = new List<int>() { start };
            while (open.Count > 0)
            {
                int current = open[0];
                foreach (int i in open)
                {
                    if (cost[i] < cost[current])
                    {
                        current = i;
                    }
                }
                open.Remove(current);
                done[current] = true;
                if (current == end)
                {
                    break;
                }
                foreach (int n in next[current])
                {
                    double c = cost[current] + GeoCalc.distanceFeet(wps[current], wps[n]);
                    if (!done[n] && c < cost[n])
                    {
                        if (cost[n] == double.MaxValue)
                        {
                            open.Add(n);
                        }
                        cost[n] = c;
                        prev[n] = current;
                    }
                }
            }
            if (!done[end])
            {
                return route;
            }
            for (int i = end; i >= 0; i = prev[i])
            {
                route.Insert(0, wps[i]);
            }
            return route;
        }

        /// <summary>
        /// The waypoints in the box that reaches distanceMiles (nm) beyond both positions, named
        /// by their idents.
        /// </summary>
        private List<GeoLocation> GetWaypointsInBox(SQLiteConnection connection, GeoLocation a, GeoLocation b, double distanceMiles)
        {
            List<GeoLocation> wps = new List<GeoLocation>();
            string sql = "SELECT ident, latitude, longitude FROM waypoint WHERE " + boxCondition;
            using (SQLiteCommand cmd = new SQLiteCommand(sql, connection))
            {
                AddBoxParameters(cmd, a, b, distanceMiles);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        GeoLocation wp = new GeoLocation(getDoubleField(reader, "latitude"), getDoubleField(reader, "longitude"));
                        wp.Description = getStringField(reader, "ident");
                        wps.Add(wp);
                    }
                }
            }
            return wps;
        }

        /// <summary>
        /// Waypoint rows inside the box of AddBoxParameters.
        /// </summary>
        private const string boxCondition = "latitude >= @south and latitude <= @north and longitude >= @west and longitude <= @east";

        /// <summary>
        /// Binds the box that reaches distanceMiles (nm) beyond both positions.
        /// </summary>
        private void AddBoxParameters(SQLiteCommand cmd, GeoLocation a, GeoLocation b, double distanceMiles)
        {
            cmd.Parameters.AddWithValue("@south", Math.Min(GeoCalc.FindPointAtDistanceFrom(a, 180.0, distanceMiles).Latitude, GeoCalc.FindPointAtDistanceFrom(b, 180.0, distanceMiles).Latitude));
            cmd.Parameters.AddWithValue("@north", Math.Max(GeoCalc.FindPointAtDistanceFrom(a, 0.0, distanceMiles).Latitude, GeoCalc.FindPointAtDistanceFrom(b, 0.0, distanceMiles).Latitude));
            cmd.Parameters.AddWithValue("@west", Math.Min(GeoCalc.FindPointAtDistanceFrom(a, 270.0, distanceMiles).Longitude, GeoCalc.FindPointAtDistanceFrom(b, 270.0, distanceMiles).Longitude));
            cmd.Parameters.AddWithValue("@east", Math.Max(GeoCalc.FindPointAtDistanceFrom(a, 90.0, distanceMiles).Longitude, GeoCalc.FindPointAtDistanceFrom(b, 90.0, distanceMiles).Longitude));
        }

        /// <summary>
        /// Index of the waypoint nearest to pos that lies on an airway, -1 if none.
        /// </summary>
        private int ClosestOnAirway(GeoLocation pos, List<GeoLocation> wps, List<List<int>> next)
        {
            int closest = -1;
            double closestDist = 0;
            for (int i = 0; i < wps.Count; i++)
            {
                if (next[i].Count > 0)
                {
                    double dist = GeoCalc.distanceFeet(pos, wps[i]);
                    if (closest < 0 || dist < closestDist)
                    {
                        closest = i;
                        closestDist = dist;
                    }
                }
            }
            return closest;
        }

        /// <summary>
        /// Trimmed and upper-cased, cut at a NUL; "" for null.
        /// </summary>
        private string Clean(string s)
        {
            if (s == null)
            {
                return "";
            }
            int nullPos = s.IndexOf('\0');
            if (nullPos >= 0)
            {
                s = s.Substring(0, nullPos);
            }
            return s.Trim().ToUpperInvariant();
        }
    }
}
