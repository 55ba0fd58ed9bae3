/*
 * Tests of the SQLite airport, runway, gate, taxiway and airway handlers and of the taxi map built
 * from them. Each database test opens its own new file in the shared fixture folder, writes rows
 * through a handler and asserts what reading them back gives, including ICAO upper-casing and NULL
 * columns. The map tests load the fixture's airport into a Map with MapFactory, set its StartNode
 * and EndNode, and check the points TaxiRouteSearcher returns.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using BellaRia.Database;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// Sharing the "Profile" collection gives every test the one ProfileFixture and keeps it from
    /// running alongside the other classes that change it.
    /// </summary>
    [Collection("Profile")]
    public class AirportDatabaseTests
    {
        private readonly ProfileFixture fx;

        public AirportDatabaseTests(ProfileFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>
        /// An open connection to a new, empty database file in the fixture's folder.
        /// </summary>
        private SQLiteConnection NewDatabase(string prefix)
        {
            // A fresh GUID in each name keeps tests from meeting rows left by earlier runs; the
            // prefix only tells the files apart in the folder.
            string file = Path.Combine(fx.Dir, prefix + "-" + Guid.NewGuid().ToString("N") + ".sqlite");
            SQLiteConnection.CreateFile(file);
            SQLiteConnection con = new SQLiteConnection("Data Source=" + file + ";Version=3;");
            con.Open();
            return con;
        }

        [Fact]
        public void RunwayDatabaseWritesAndReadsBackAnAirport()
        {
            using (SQLiteConnection con = NewDatabase("rw"))
            {
                RunwayInformationDbHandler db = new RunwayInformationDbHandler(con);
                // The ICAO is written in lower case here and read back below as "EDDF", so the
                // handler must upper-case it on write or match it without regard to case.
                db.AddAirport(new AirportInformation { icao = "eddf", latitude = 50.0333, longitude = 8.5706, altitude = 364, rwlength = 13123, civillian = true, military = false });
                db.AddRunway(new RunwayInformation { icao = "EDDF", latitude = 50.0327, longitude = 8.5347, heading = 69.9, length = 13123, width = 148, rwnum = 7, rwid = "07C" });
                // Both runway ends are written with rwid "07C", yet the assertion expects "07C"
                // and "25C"; the id read back therefore follows each end's rwnum (7, then 25) with
                // the letter kept.
                db.AddRunway(new RunwayInformation { icao = "EDDF", latitude = 50.0451, longitude = 8.5869, heading = 249.9, length = 13123, width = 148, rwnum = 25, rwid = "07C" });
                // a quote is escaped, everything from a NUL on is dropped, accents stay
                db.AddGateinformation(new GateInformation { icao = "EDDF", index = 3, description = "Gate O'Hare\0junk", airlineCodes = "DLH,CLH", latitude = 50.05, longitude = 8.57, heading = 120 });
                db.AddTaxiLink(new TaxiLinkInformation { icao = "EDDF", sourceindex = 1, targetindex = 2, type = 1, taxiWayName = "Überrollbahn" });

                AirportInformation ap = db.GetAirport("EDDF");
                Assert.NotNull(ap);
                Assert.Equal(50.0333, ap.latitude, 6);
                Assert.Equal(13123, ap.rwlength);
                Assert.True(ap.civillian);
                Assert.False(ap.military);

                List<RunwayInformation> ends = db.GetRunwayPoints("eddf");
                Assert.Equal(new[] { "07C", "25C" }, ends.Select(e => e.RwId).OrderBy(s => s).ToArray());
                Assert.All(ends, e => Assert.Equal("EDDF", e.icao));

                GateInformation gate = db.GetGatesForAirport("EDDF").Single();
                Assert.Equal("GATE O'HARE", gate.description);
                Assert.Equal("DLH,CLH", gate.airlineCodes);
                Assert.Equal("ÜBERROLLBAHN", db.GetTaxiwayLinksForAirport("EDDF").Single().taxiWayName);
                // The runways, gate and taxi link written above must not count as airports: only
                // the one airport row is expected.
                Assert.Equal(1, db.GetNumberOfAirports());
            }
        }

        [Fact]
        public void SqlNullFieldsReadAsZeroAndMinValue()
        {
            using (SQLiteConnection con = NewDatabase("null"))
            {
                RunwayInformationDbHandler db = new RunwayInformationDbHandler(con);
                // an airport row with its position only: altitude, runway length and flags are NULL
                new SQLiteCommand("insert into airport (icao, latitude, longitude) values ('XNUL', 50.5, 8.5)", con).ExecuteNonQuery();
                AirportInformation ap = db.GetAirport("XNUL");
                Assert.NotNull(ap);
                Assert.Equal(50.5, ap.latitude, 6);
                Assert.Equal(0, ap.altitude);
                Assert.Equal(0, ap.rwlength);
                Assert.False(ap.civillian);

                using (SQLiteDataReader reader = new SQLiteCommand("SELECT NULL AS stamp", con).ExecuteReader())
                {
                    Assert.True(reader.Read());
                    // getDateTimeField is non-public on SQLiteDbHandler, so it is reached by
                    // reflection; invoking it on db only works because the runway handler is an
                    // SQLiteDbHandler.
                    MethodInfo getDate = typeof(SQLiteDbHandler).GetMethod("getDateTimeField", BindingFlags.Instance | BindingFlags.NonPublic);
                    Assert.Equal(DateTime.MinValue, getDate.Invoke(db, new object[] { reader, "stamp" }));
                }
            }
        }

        [Fact]
        public void MapOfTheAirportGivesTheShortestOpenRouteFromStartToEnd()
        {
            Map map = new MapFactory().GenerateMapForIcao(ProfileFixture.Icao, new GeoLocation(0, 0), true);
            Assert.Equal(8, map.Nodes.Count);
            Assert.Equal(2, map.Gates.Count);
            Assert.Equal(50.001, map.Location.Latitude, 6);
            Assert.True(map.Runways.ContainsKey("09"));
            Node runwayEnd = map.Nodes.Single(n => n.Index == 0);
            Assert.Equal(2, runwayEnd.Type);
            Assert.Equal("09", runwayEnd.StrId);
            Assert.Equal("09", runwayEnd.Connections.Single(e => e.Type == (int)EdgeTypeEnum.RUNWAY).TaxiWayName);

            // Reset clears what an earlier search left on the shared map before new start and end
            // nodes are set.
            map.Reset(true);
            map.StartNode = map.Gates.Single(g => g.StrId == "GATE_A");
            map.EndNode = runwayEnd;
            // The searcher reads StartNode and EndNode from the map itself and returns the route's
            // points in order from start to end.
            List<GeoLocation> route = new TaxiRouteSearcher().GetShortestPath(map);

            // gate, 5, 4, 3, 2 (hold short), runway end: not the closed 2-5 nor the longer B
            Assert.Equal(new[] { 50.003, 50.002, 50.002, 50.002, 50.001, 50.0 }, route.Select(p => Math.Round(p.Latitude, 6)).ToArray());
            Assert.Equal(new[] { 8.015, 8.015, 8.01, 8.005, 8.0, 8.0 }, route.Select(p => Math.Round(p.Longitude, 6)).ToArray());
            Assert.Equal(new[] { false, false, false, false, true, false }, route.Select(p => p.HoldShort).ToArray());
            // The route holds copies of the node points, so the route's HoldShort flags can be
            // changed without touching the map.
            Assert.NotSame(map.StartNode.Point, route[0]);
        }

        [Fact]
        public void RouteIsEmptyWhenNothingConnectsTheNodes()
        {
            Map map = new MapFactory().GenerateMapForIcao(ProfileFixture.Icao, new GeoLocation(0, 0), true);
            map.StartNode = map.Gates.Single(g => g.StrId == "GATE_A");
            map.EndNode = map.Nodes.Single(n => n.Index == 6);
            Assert.Empty(new TaxiRouteSearcher().GetShortestPath(map));
            // A failed search also leaves an empty ShortestPath on the map instead of an earlier
            // result.
            Assert.Empty(map.ShortestPath);

            GeoLocation where = new GeoLocation(1, 2);
            Map none = new MapFactory().GenerateMapForIcao("XXXX", where, true);
            Assert.Empty(none.Nodes);
            // For an ICAO with no data the map has no nodes and keeps the very location object it
            // was given.
            Assert.Same(where, none.Location);
        }

        [Fact]
        public void StandsWithoutParkingPathAreJoinedOnlyWhenAsked()
        {
            // With false as the last argument a stand that has no parking path stays unconnected,
            // so no route can start from it.
            Map loose = new MapFactory().GenerateMapForIcao(ProfileFixture.Icao, new GeoLocation(0, 0), false);
            Node cargo = loose.Gates.Single(g => g.StrId == "RAMP_CARGO");
            Assert.Empty(cargo.Connections);
            Assert.True(cargo.CargoParking);

            Map map = new MapFactory().GenerateMapForIcao(ProfileFixture.Icao, new GeoLocation(0, 0), true);
            map.StartNode = map.Gates.Single(g => g.StrId == "RAMP_CARGO");
            map.EndNode = map.Nodes.Single(n => n.Index == 0);
            List<GeoLocation> route = new TaxiRouteSearcher().GetShortestPath(map);
            // With true the cargo stand is joined to the taxiway network, giving a five-point
            // route whose second point lies at longitude 8.01.
            Assert.Equal(5, route.Count);
            Assert.Equal(8.01, route[1].Longitude, 6);
        }

        [Fact]
        public void AirwayRouteFollowsTheAirwaysOfTheAskedKind()
        {
            using (SQLiteConnection con = NewDatabase("aw"))
            {
                RoutingDbHandler db = new RoutingDbHandler(con);
                // The ident and region are given in lower case and looked up below in upper case,
                // so the handler normalises them.
                db.AddWaypoint("aaa", "ed", 1, 50.0, 8.0);
                db.AddWaypoint("BBB", "ED", 1, 50.5, 8.5);
                db.AddWaypoint("CCC", "ED", 1, 51.0, 9.0);
                db.AddWaypoint("DDD", "ED", 1, 50.2, 9.5);
                db.AddWaypoint("EEE", "ED", 1, 50.4, 8.1);
                db.AddRouteSegment("J1", (int)ROUTING_TYPE.JET, "AAA", "BBB");
                // This segment is stored as CCC to BBB but is travelled BBB to CCC, so segments
                // count in both directions.
                db.AddRouteSegment("J1", (int)ROUTING_TYPE.JET, "CCC", "BBB");
                db.AddRouteSegment("V2", (int)ROUTING_TYPE.VICTOR, "AAA", "DDD");
                db.AddRouteSegment("V2", (int)ROUTING_TYPE.VICTOR, "DDD", "CCC");

                GeoLocation from = new GeoLocation(49.95, 7.95);
                GeoLocation to = new GeoLocation(51.05, 9.05);
                // Start and end snap to the nearest waypoints: (49.95, 7.95) is closest to AAA and
                // (51.05, 9.05) to CCC, so each route runs AAA to CCC along the airways of that
                // type only; EEE has no segment and is never used.
                Assert.Equal(new[] { "AAA", "BBB", "CCC" }, db.GetAirwayRoute(from, to, ROUTING_TYPE.JET).Select(w => w.Description).ToArray());
                Assert.Equal(new[] { "AAA", "DDD", "CCC" }, db.GetAirwayRoute(from, to, ROUTING_TYPE.VICTOR).Select(w => w.Description).ToArray());
                // With ALL both airways can be used, and the jet route through BBB is shorter than
                // the detour east through DDD, so it is chosen, here in the reverse direction.
                Assert.Equal(new[] { "CCC", "BBB", "AAA" }, db.GetAirwayRoute(to, from, ROUTING_TYPE.ALL).Select(w => w.Description).ToArray());
                Assert.Equal(50.5, db.GetAirwayRoute(from, to, ROUTING_TYPE.JET)[1].Latitude, 6);
            }
        }
    }
}
