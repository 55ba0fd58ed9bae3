/*
 * Tests placement of static airliners and the dispatch of offline traffic at the TEST airport,
 * sharing one profile fixture with the other tests in the "Profile" collection. The dialog tests
 * swap private state of the MainDialog singleton through reflection: a SimConnect object, the
 * random source and the AI handler. They then call non-public dispatch or placement methods and
 * check which stands end up occupied and what was queued. Finally blocks put back the changed
 * profile settings, reset the swapped fields and drain createSimObjectFIFO so queued aircraft do
 * not leak into later tests. The last test drives an AiHandler directly and inspects the waypoint
 * list it builds for a GA departure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BellaRia.Database;
using Microsoft.FlightSimulator.SimConnect;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// Offline and static traffic at the airport TEST: where a static airliner parks, and the
    /// plan of an offline GA departure.
    /// </summary>
    [Collection("Profile")]
    public class OfflineTrafficTests
    {
        /// <summary>
        /// Shared fixture whose Profile settings these tests change and must restore before
        /// returning.
        /// </summary>
        private readonly ProfileFixture fx;

        public OfflineTrafficTests(ProfileFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>
        /// Builds a stub model whose airlineMapping equals the airline code and whose only type
        /// mapping is B738; the span is given in feet.
        /// </summary>
        private static AiModel Model(string title, string airline, double wingSpanFeet)
        {
            return new AiModel("Stub", title, airline, "", "", wingSpanFeet) { airlineMapping = airline, typeMappings = new List<string> { "B738" } };
        }

        /// <summary>
        /// Invokes the non-public PlaceStaticAirliner with the models as a list and returns the
        /// stand it chose, or null when none fits.
        /// </summary>
        private static Node Place(MainDialog dialog, Map map, params AiModel[] models)
        {
            return (Node)typeof(MainDialog).GetMethod("PlaceStaticAirliner", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(dialog, new object[] { map, models.ToList() });
        }

        [Fact]
        public void StaticAirlinerParksAtAGateListingItsAirlineThatFitsItsSpan()
        {
            MainDialog dialog = MainDialog.Instance;
            // Assigned to the dialog's private simconnect field for the test so that placement can
            // queue aircraft for creation.
            SimConnect sc = new SimConnect("BellaRia", IntPtr.Zero, 0, null, 0);
            FieldInfo scField = typeof(MainDialog).GetField("simconnect", BindingFlags.Instance | BindingFlags.NonPublic);
            // Remembered so the finally block can put the profile setting back.
            bool byCodes = fx.Profile.StaticByGateCodes;
            try
            {
                scField.SetValue(dialog, sc);
                dialog.userPosition = new GeoLocation(50.05, 8.1);
                Map map = new MapFactory().GenerateMapForIcao(ProfileFixture.Icao, dialog.userPosition, true);
                Node gateA = map.Gates.Single(g => g.StrId == "GATE_A");
                Node cargo = map.Gates.Single(g => g.StrId == "RAMP_CARGO");
                // a 70 m stand without id: too wide to be picked before the cargo stand, too narrow for the A380
                map.Gates.Add(new Node(map) { Index = 9, Point = new GeoLocation(50.003, 8.02), Radius = 35 });

                // the airline comes from the gate's codes: the Lufthansa model, at the DLH gate
                fx.Profile.StaticByGateCodes = true;
                // The British Airways model is listed first, yet with gate codes on the DLH gate
                // must get the Lufthansa model.
                Assert.Same(gateA, Place(dialog, map, Model("Stub B738 British Airways", "BAW", 112), Model("Stub B738 Lufthansa", "DLH", 112)));
                Assert.True(gateA.Occupied && gateA.Static);
                AiAircraft parked = dialog.createSimObjectFIFO.Last();
                Assert.Equal("Stub B738 Lufthansa", parked.title);
                Assert.Same(gateA, parked.arrivalGate);
                Assert.Equal(TRAFFICSTATE.PARKED, parked.trafficState);
                // Frees GATE_A again so the next placement is judged on span alone.
                gateA.Occupied = false;

                // 55 m span: too wide for the 40 m DLH gate, so the 60 m cargo stand
                fx.Profile.StaticByGateCodes = false;
                // 180 ft is about 55 m, wider than the 40 m gate but within the 60 m cargo stand.
                Assert.Same(cargo, Place(dialog, map, Model("Stub B744 Lufthansa", "DLH", 180)));
                cargo.Occupied = false;

                // wider than every stand: nothing is created
                int queued = dialog.createSimObjectFIFO.Count;
                // 262 ft is about 80 m, wider than even the added 70 m stand, so the queue length
                // must stay the same.
                Assert.Null(Place(dialog, map, Model("Stub A380 Lufthansa", "DLH", 262)));
                Assert.Equal(queued, dialog.createSimObjectFIFO.Count);
                Assert.False(gateA.Occupied || cargo.Occupied);
            }
            finally
            {
                // Cleanup: restores the setting, empties the creation queue, clears the simconnect
                // field and disposes the connection.
                fx.Profile.StaticByGateCodes = byCodes;
                AiAircraft ac;
                while (dialog.createSimObjectFIFO.TryDequeue(out ac))
                {
                }
                scField.SetValue(dialog, null);
                sc.Dispose();
            }
        }

        /// <summary>Every percent draw (Next(100)) passes; the other draws stay random.</summary>
        private class PercentPasses : Random
        {
            /// <summary>
            /// A maxValue of 100 always yields 0, the lowest possible draw, so each percent check
            /// passes; any other bound still draws at random.
            /// </summary>
            public override int Next(int maxValue)
            {
                return maxValue == 100 ? 0 : base.Next(maxValue);
            }
        }

        /// <summary>
        /// Makes a stand facing heading 180; a nonzero staticId marks it occupied and static by
        /// that id and registers a parked static aircraft with the same objectId in the handler,
        /// while zero leaves it free.
        /// </summary>
        private static Node Stand(Map map, string id, double lat, double lon, AiHandler handler, uint staticId)
        {
            Node stand = new Node(map) { StrId = id, Point = new GeoLocation(lat, lon) { Heading = 180 } };
            if (staticId != 0)
            {
                stand.Occupied = stand.Static = true;
                stand.OccupiedById = staticId;
                handler.staticAircraft.Add(new AiAircraft("LLTX_STATIC", "LLTX_STATIC" + staticId, 0, "Stub Static " + staticId, stand.Point) { objectId = staticId, trafficState = TRAFFICSTATE.PARKED });
            }
            return stand;
        }

        /// <summary>
        /// Turning static aircraft into moving ones: a static helicopter that moves counts toward
        /// the target like any other, and a static plane stays where no moving one may take its
        /// spot (a GATE or beside the user) or where its aircraft is gone.
        /// </summary>
        [Fact]
        public void StaticsTurnMovingOnlyUpToTheTargetAndOnlyWhereTheSpotIsRefilled()
        {
            MainDialog dialog = MainDialog.Instance;
            SimConnect sc = new SimConnect("BellaRia", IntPtr.Zero, 0, null, 0);
            FieldInfo scField = typeof(MainDialog).GetField("simconnect", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo rndField = typeof(MainDialog).GetField("rnd", BindingFlags.Instance | BindingFlags.NonPublic);
            object rnd = rndField.GetValue(dialog);
            GeoLocation user = dialog.userPosition;
            AiHandler connected = dialog.aiHandler;
            object scBefore = scField.GetValue(dialog);
            Definitions p = fx.Profile;
            // Saved in this order so the finally block can restore each percentage.
            double[] percents = { p.OfflineTrafficPercent, p.OfflineTrafficPercentHelo, p.OfflineTrafficPercentMil, p.OfflineTrafficPercentGA };
            AiHandler handler = new AiHandler(sc);
            handler._StopMe = true;
            try
            {
                scField.SetValue(dialog, sc);
                // Replaces the dialog's random source so that every percent roll in dispatch
                // passes.
                rndField.SetValue(dialog, new PercentPasses());
                dialog.aiHandler = handler;
                Assert.NotEmpty(p.offlineDB.helicopters);
                p.OfflineTrafficPercent = 100;

                // four static helicopters on four pads, half of them wanted moving: two move
                p.OfflineTrafficPercentHelo = 50;
                p.OfflineTrafficPercentGA = 0;
                dialog.userPosition = new GeoLocation(50.05, 8.1);
                Map map = new MapFactory().GenerateMapForIcao(ProfileFixture.Icao, dialog.userPosition, true);
                for (uint i = 1; i <= 4; i++)
                {
                    // Four pads 0.002 degrees of longitude apart, holding statics with ids 901 to
                    // 904.
                    map.Helipads.Add(Stand(map, "H" + i, 50.006, 8.02 + i * 0.002, handler, 900 + i));
                }
                ComMenuTests.Call(dialog, "DispatchOfflineTraffic", map);
                // 50 percent of four static helicopters means exactly two turn into moving ones,
                // leaving two pads still static.
                Assert.Equal(2, handler.offlineTraffic.Count(ac => ac.isHelicopter));
                Assert.Equal(2, map.Helipads.Count(h => h.Occupied && h.Static));

                // GA field, then military field: the statics on the GATE, beside the user and the
                // one whose aircraft is gone keep their spots; the free stand gets a moving plane
                p.OfflineTrafficPercentHelo = 0;
                p.OfflineTrafficPercentGA = p.OfflineTrafficPercentMil = 100;
                foreach (bool military in new[] { false, true })
                {
                    handler.offlineTraffic.Clear();
                    // Both lists are cleared so each field type starts with only the statics added
                    // below.
                    handler.staticAircraft.Clear();
                    map = new MapFactory().GenerateMapForIcao(ProfileFixture.Icao, dialog.userPosition, true);
                    map.isMilitary = military;
                    map.isCivillian = !military;
                    map.Gates.Clear();
                    // GATE_A keeps its static because a moving aircraft may not take a GATE.
                    map.Gates.Add(Stand(map, "GATE_A", 50.003, 8.015, handler, 911));
                    // RAMP_USER keeps its static because the user position is set onto it below.
                    map.Gates.Add(Stand(map, "RAMP_USER", 50.003, 8.01, handler, 912));
                    map.Gates.Add(Stand(map, "RAMP_GONE", 50.004, 8.01, handler, 0));
                    // RAMP_GONE is marked static by id 913, but no aircraft with that id is added
                    // to the handler.
                    map.Gates[2].Occupied = map.Gates[2].Static = true;
                    map.Gates[2].OccupiedById = 913;
                    map.Gates.Add(Stand(map, "RAMP_FREE", 50.005, 8.01, handler, 0));
                    // Puts the user exactly on RAMP_USER.
                    dialog.userPosition = new GeoLocation(50.003, 8.01);
                    ComMenuTests.Call(dialog, "DispatchOfflineTraffic", map);
                    Assert.All(map.Gates.Take(3), g => Assert.True(g.Occupied && g.Static, g.StrId));
                    // The single moving plane may be arriving or departing, so whichever of its
                    // two gates is set must be RAMP_FREE.
                    Assert.Same(map.Gates[3], handler.offlineTraffic.Single().arrivalGate ?? handler.offlineTraffic.Single().departureGate);
                }
            }
            finally
            {
                // Restores the profile percentages and then the dialog's swapped fields.
                p.OfflineTrafficPercent = percents[0];
                p.OfflineTrafficPercentHelo = percents[1];
                p.OfflineTrafficPercentMil = percents[2];
                p.OfflineTrafficPercentGA = percents[3];
                rndField.SetValue(dialog, rnd);
                dialog.userPosition = user;
                dialog.aiHandler = connected;
                AiAircraft ac;
                while (dialog.createSimObjectFIFO.TryDequeue(out ac))
                {
                }
                // Puts back the connection that was present before, unlike the first test which
                // clears the field.
                scField.SetValue(dialog, scBefore);
                sc.Dispose();
            }
        }

        [Fact]
        public void OfflineGaDepartureTaxisFromItsStandToTheRunwayIntoTheWindAndFliesToAGaField()
        {
            SimConnect sc = new SimConnect("BellaRia", IntPtr.Zero, 0, null, 0);
            try
            {
                AiHandler handler = new AiHandler(sc);
                handler._StopMe = true;
                // The position passed lies close to the airport.
                Map map = handler.GetAirportMap(ProfileFixture.Icao, new GeoLocation(50.001, 8.015));
                Node stand = map.Gates.Single(g => g.StrId == "RAMP_CARGO");
                AiAircraft ac = new AiAircraft("LLTG1234", "LLTX_GA1", 0, "Cessna Skyhawk 172SP", map.Location);
                ac.fromICAO = ProfileFixture.Icao;
                ac.departureGate = stand;
                ac.departureSloped = true;
                ac.trafficState = TRAFFICSTATE.OUTBOUND;

                // Wind from 270 degrees, so the plane should depart from the runway 27 end.
                handler.DispatchOfflineTrafficOutbound(ac, 270);

                Assert.Equal(TRAFFICSTATE.ENROUTE, ac.trafficState);
                Assert.Equal("TGAF", ac.toICAO);
                List<GeoLocation> wps = ac.aifp.waypoints;
                // taxi route from the stand, on the ground at 5 kt
                Assert.True(GeoCalc.distanceFeet(wps[0], stand.Point) < 1);
                // the runway end facing the wind (27, at 8.03), the roll and the climb-out
                int rwEnd = wps.FindIndex(w => Math.Abs(w.Longitude - 8.03) < 1e-9 && Math.Abs(w.Latitude - 50.0) < 1e-9 && w.Altitude == 0);
                Assert.True(rwEnd > 1);
                // The point just before the threshold is excluded from the 5 kt taxi check.
                Assert.All(wps.Take(rwEnd - 1), w => Assert.Equal(5, w.AirSpeed));
                Assert.Equal(25, wps[rwEnd + 1].AirSpeed);
                // The 25 kt roll point lies west of the threshold, taking off to the west into the
                // wind.
                Assert.True(wps[rwEnd + 1].Longitude < 8.03);
                Assert.Equal(150, wps[rwEnd + 2].AirSpeed);
                Assert.Equal(ac.aifp.cruiseAlt, wps[rwEnd + 2].Altitude);
                // en route: 15 nm out, then 40 nm before the destination
                Assert.Equal(rwEnd + 5, wps.Count);
                // The last point is 40 nm from 53.3, 8.0, compared after rounding to whole
                // nautical miles.
                Assert.Equal(40, GeoCalc.distanceFeet(wps.Last(), new GeoLocation(53.3, 8.0)) / Definitions.NmInFeet, 0);
            }
            finally
            {
                // Disposes the connection whether or not the assertions passed.
                sc.Dispose();
            }
        }
    }
}
