/*
 * Three groups of tests. The first turns JSON answers from OpenSky, RealTraffic and FlightAware
 * into OnlineAircraft through each client's static parser. The second feeds position reports to
 * AiAircraft.AddWaypoint and checks the traffic state it picks. The third checks the model a
 * flight gets without a model database, and the plan UpdateFlightPlan builds. The last two groups
 * switch settings on the shared profile and restore them after each test.
 */
using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// Each service's answer, in the shape its API (and the stand-in server) gives, into flights.
    /// </summary>
    public class OnlineParserTests
    {
        [Fact]
        public void OpenSkyStatesBecomeFlights()
        {
            // OpenSky state vectors are positional arrays: longitude and latitude at indexes 5 and
            // 6, barometric altitude in metres, velocity in m/s and vertical rate in m/s. The
            // third entry has no position and is dropped.
            string json = "{\"time\":1700000000,\"states\":[" +
                "[\"3c6444\",\"DLH123  \",\"Germany\",1700000000,1700000000,8.57,50.03,3048.0,false,128.611,270.5,5.08,null,3100.0,null,false,0]," +
                "[\"3c6445\",\"        \",\"Germany\",1700000000,1700000000,8.55,50.04,null,true,2.0,90,0,null,null,null,false,0]," +
                "[\"3c6446\",\"DLH9\",\"Germany\",null,1700000000,null,null,1000,false,100,0,0,null,1000,null,false,0]]}";
            OnlineAircraft[] flights = OpenSkyClient.ParseStates(json).ToArray();
            Assert.Equal(2, flights.Length);
            Assert.Equal("3c6444", flights[0].icao24);
            Assert.Equal("DLH123", flights[0].callsign);
            Assert.Equal(50.03, flights[0].position.Latitude);
            Assert.Equal(8.57, flights[0].position.Longitude);
            // The barometric 3048 m (10000 ft) is used, not the geometric 3100 m, which would be
            // about 10171 ft.
            Assert.Equal(10000, flights[0].position.Altitude, 0);
            // 128.611 m/s × 1.94384 is about 250 kt, and 5.08 m/s is 1000 ft/min.
            Assert.Equal(250, flights[0].position.GroundSpeed, 0);
            Assert.Equal(1000, flights[0].position.VerticalSpeed, 0);
            Assert.Equal(270.5, flights[0].position.Heading);
            Assert.Equal(0u, flights[0].position.OnGround);
            // A blank callsign is replaced by the icao24 in upper case, and the null altitude of
            // an aircraft on the ground becomes 0.
            Assert.Equal("3C6445", flights[1].callsign);
            Assert.Equal(0, flights[1].position.Altitude);
            Assert.Equal(1u, flights[1].position.OnGround);
            // A null states array yields an empty sequence rather than an error.
            Assert.Empty(OpenSkyClient.ParseStates("{\"time\":1700000000,\"states\":null}"));
        }

        [Fact]
        public void RealTrafficEntriesBecomeFlights()
        {
            // Entries are arrays keyed by id inside data. The non-array full_count member is
            // skipped, leaving two flights, and empty strings come out as null.
            string json = "{\"status\":200,\"dataepoch\":1700000000,\"data\":{" +
                "\"3957828\":[\"3957828\",50.03,8.57,270,10000,250,\"1000\",\"ADSB\",\"A320\",\"D-AIZA\",1700000000,\"EDDF\",\"KJFK\",\"DLH400\",0,-800,\"LH400\"]," +
                "\"3957829\":[\"3957829\",50.04,8.55,90,0,3,\"\",\"ADSB\",\"\",\"D-EFGH\",1700000000,\"\",\"\",\"\",1,0,\"\"]," +
                "\"full_count\":2}}";
            // Sorted by icao24 so the assertions do not depend on the parser's output order.
            OnlineAircraft[] flights = RealTrafficClient.ParseTraffic(json).OrderBy(f => f.icao24).ToArray();
            Assert.Equal(2, flights.Length);
            OnlineAircraft a = flights[0];
            Assert.Equal("DLH400", a.callsign);
            Assert.Equal("A320", a.type);
            Assert.Equal("D-AIZA", a.tailnumber);
            Assert.Equal("EDDF", a.from);
            Assert.Equal("KJFK", a.to);
            Assert.Equal("LH400", a.flightnumber);
            Assert.Equal(10000, a.position.Altitude);
            Assert.Equal(250, a.position.GroundSpeed);
            // The vertical speed, -800, comes from the numeric field near the end, not from the
            // quoted "1000".
            Assert.Equal(-800, a.position.VerticalSpeed);
            OnlineAircraft g = flights[1];
            // With no callsign in the entry, the registration is used as the callsign.
            Assert.Equal("D-EFGH", g.callsign);
            Assert.Null(g.type);
            Assert.Null(g.from);
            Assert.Equal(1u, g.position.OnGround);
        }

        [Fact]
        public void FlightAwareFlightsBecomeFlights()
        {
            // FlightAware gives altitude in hundreds of feet, so 350 becomes 35000. Its
            // fa_flight_id, or the ident when that is null, fills icao24, and ident_icao fills the
            // callsign.
            string json = "{\"flights\":[" +
                "{\"ident\":\"LH400\",\"ident_icao\":\"DLH400\",\"fa_flight_id\":\"DLH400-1700000000-schedule-0001\",\"aircraft_type\":\"B748\",\"registration\":\"D-ABYA\",\"flight_number\":\"400\"," +
                "\"origin\":{\"code_icao\":\"EDDF\"},\"destination\":{\"code_icao\":\"KJFK\"}," +
                "\"last_position\":{\"latitude\":50.1,\"longitude\":8.2,\"altitude\":350,\"altitude_change\":\"-\",\"groundspeed\":480,\"heading\":290}}," +
                "{\"ident\":\"N123AB\",\"fa_flight_id\":null,\"origin\":null,\"destination\":null,\"last_position\":null}]," +
                "\"links\":null,\"num_pages\":1}";
            OnlineAircraft[] flights = FlightAwareClient.ParseSearch(json).ToArray();
            Assert.Equal(2, flights.Length);
            OnlineAircraft a = flights[0];
            Assert.Equal("DLH400-1700000000-schedule-0001", a.icao24);
            Assert.Equal("DLH400", a.callsign);
            Assert.Equal("B748", a.type);
            Assert.Equal("EDDF", a.from);
            Assert.Equal("KJFK", a.to);
            Assert.Equal(35000, a.position.Altitude);
            Assert.Equal(480, a.position.GroundSpeed);
            Assert.Equal(0u, a.position.OnGround);
            Assert.Equal("N123AB", flights[1].icao24);
            // A null last_position gives a flight with a null position, which is still returned.
            Assert.Null(flights[1].position);
            Assert.Null(flights[1].from);
        }
    }

    /// <summary>
    /// AddWaypoint's state decisions for live traffic.
    /// </summary>
    [Collection("Profile")]
    public class AddWaypointTests : IDisposable
    {
        /// <summary>
        /// Settings saved here and put back in Dispose. xUnit builds a new instance for each test
        /// and disposes it afterwards, so each test starts in LIVE mode with taxi-out and take-off
        /// on.
        /// </summary>
        private readonly Definitions profile;
        private readonly OPERATION_MODE mode;
        private readonly bool taxiOut, takeOff;

        public AddWaypointTests(ProfileFixture fx)
        {
            profile = fx.Profile;
            mode = profile.mode;
            taxiOut = profile.LiveTaxiOut;
            takeOff = profile.LiveTakeOff;
            profile.mode = OPERATION_MODE.LIVE;
            profile.LiveTaxiOut = true;
            profile.LiveTakeOff = true;
        }

        public void Dispose()
        {
            profile.mode = mode;
            profile.LiveTaxiOut = taxiOut;
            profile.LiveTakeOff = takeOff;
        }

        private static OnlineAircraft Report(double lat, double lon, double alt, double speed, double vs)
        {
            // An altitude of exactly 0 marks the report as on the ground, and any other altitude
            // as airborne.
            GeoLocation pos = new GeoLocation(lat, lon, alt) { Heading = 90, GroundSpeed = speed, AirSpeed = speed, VerticalSpeed = vs, OnGround = alt == 0 ? 1u : 0u };
            return new OnlineAircraft { icao24 = "3c6444", callsign = "DLH123", position = pos };
        }

        [Fact]
        public void AircraftStandingOnTheGroundIsParked()
        {
            // Zero speed at zero altitude. The first AddWaypoint result is ignored, and the second
            // identical report must return true and park the aircraft.
            OnlineAircraft standing = Report(50.003, 8.015, 0, 0, 0);
            AiAircraft ac = new AiAircraft("DLH123", "3c6444", 0, "Boeing 737-800 Paint1", standing.position);
            ac.InitFlightData(standing);
            ac.AddWaypoint(standing, null);
            Assert.True(ac.AddWaypoint(Report(50.003, 8.015, 0, 0, 0), null));
            Assert.Equal(TRAFFICSTATE.PARKED, ac.trafficState);
        }

        [Fact]
        public void TaxiingAircraftTakesOffWhenItClimbsAwayFast()
        {
            // 15 kt on the ground: the first report returns false and puts the aircraft in
            // TAXI_LIVE.
            OnlineAircraft taxi = Report(10.0, 10.0, 0, 15, 0);
            AiAircraft ac = new AiAircraft("DLH123", "3c6444", 0, "Boeing 737-800 Paint1", taxi.position);
            ac.InitFlightData(taxi);
            Assert.False(ac.AddWaypoint(taxi, null));
            Assert.Equal(TRAFFICSTATE.TAXI_LIVE, ac.trafficState);

            // The climb reports below are applied to an aircraft that has an object id.
            ac.objectId = 7;
            // 300 ft at 140 kt keeps TAXI_LIVE; only the next report, at 900 ft and 160 kt,
            // switches it to TAKEOFF.
            ac.AddWaypoint(Report(10.0, 10.02, 300, 140, 1500), null);
            Assert.Equal(TRAFFICSTATE.TAXI_LIVE, ac.trafficState);
            ac.AddWaypoint(Report(10.0, 10.05, 900, 160, 1500), null);
            Assert.Equal(TRAFFICSTATE.TAKEOFF, ac.trafficState);
            // no runway here: it starts where it climbs, heading from where it stood (east)
            Assert.Equal(90, ac.startLoc.Heading, 0);
        }

        [Fact]
        public void CruisingAircraftFarFromTheUserIsEnroute()
        {
            // 35000 ft at 450 kt: both reports return true and leave the aircraft ENROUTE.
            AiAircraft ac = new AiAircraft("DLH123", "3c6444", 0, "Boeing 737-800 Paint1", Report(45, 10, 35000, 450, 0).position);
            ac.InitFlightData(Report(45, 10, 35000, 450, 0));
            Assert.True(ac.AddWaypoint(Report(45, 10, 35000, 450, 0), null));
            Assert.True(ac.AddWaypoint(Report(45, 10.1, 35000, 450, 100), null));
            Assert.Equal(TRAFFICSTATE.ENROUTE, ac.trafficState);
            // 2 ft lower half a second later is 240 fpm down, no landing (the feed says 0)
            Thread.Sleep(500);
            ac.AddWaypoint(Report(45, 10.2, 34998, 450, 0), null);
            Assert.Equal(TRAFFICSTATE.ENROUTE, ac.trafficState);
        }
    }

    /// <summary>
    /// The model and the flight plan a live flight gets from the profile and the AI handler.
    /// </summary>
    [Collection("Profile")]
    public class FlightDataTests
    {
        private readonly ProfileFixture fx;

        public FlightDataTests(ProfileFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void WithoutAModelDatabaseAFlightGetsADefaultModel()
        {
            Definitions profile = fx.Profile;
            // The model database and the artificial-AI flag are saved here and restored in
            // finally, because the shared profile is changed.
            AiModelDatabase models = profile.aiDB;
            bool artificial = profile.AllowArtificialAi;
            try
            {
                // With no model database and artificial AI allowed, the lookup falls back to a
                // default model and still sets a title.
                profile.aiDB = null;
                profile.AllowArtificialAi = true;
                AiAircraft ac = new AiAircraft("DLH123", "3c6444", 0, null, new GeoLocation(50.05, 8.6, 6000));
                ac.displayedType = "B738";
                ac.airline = profile.GetAirlineForFlight(ac.callsign);
                profile.GetModelFromDatabase(ac);
                Assert.True(ac.isDefaultModel);
                Assert.NotNull(ac.title);
                // its create reply resets the model's broken count
                profile.ResetModel(ac.title);
            }
            finally
            {
                profile.aiDB = models;
                profile.AllowArtificialAi = artificial;
            }
        }

        [Fact]
        public void UpdatedPlanStartsWhereTheAircraftIsNow()
        {
            Definitions profile = fx.Profile;
            OPERATION_MODE mode = profile.mode;
            ROUTING_TYPE route = profile.RouteType;
            // Setting _StopMe before anything else, and without a SimConnect object, is how this
            // handler is used here to build a plan directly.
            AiHandler handler = new AiHandler(null);
            handler._StopMe = true;
            try
            {
                profile.mode = OPERATION_MODE.SIMAI;
                // A DIRECT route leads to a two-waypoint plan whose first point is currentLoc
                // (51.5, 8.0), not the spawn position (50.5, 9.0).
                profile.RouteType = ROUTING_TYPE.DIRECT;
                // spawned south-east of where it flies now, 108 nm short of TGAF
                AiAircraft ac = new AiAircraft("DLH456", "3c6445", 0, "Stand-in Enroute", new GeoLocation(50.5, 9.0, 24000));
                ac.currentLoc = new GeoLocation(51.5, 8.0, 24000);
                ac.fromICAO = ProfileFixture.Icao;
                ac.toICAO = "TGAF";
                handler.UpdateFlightPlan(ac, false);

                Assert.Equal(2, ac.aifp.waypoints.Count);
                Assert.Equal(51.5, ac.aifp.waypoints[0].Latitude, 6);
                Assert.Equal(8.0, ac.aifp.waypoints[0].Longitude, 6);
                // the fix 60 nm before TGAF lies on the way from here
                Assert.Equal(8.0, ac.aifp.waypoints[1].Longitude, 3);
            }
            finally
            {
                // Restores the mode and route type for other tests on the shared profile.
                profile.mode = mode;
                profile.RouteType = route;
            }
        }
    }
}
