/*
 * Exercises the profile's XML persistence and the AI flight plan: a round trip of settings and an
 * airport correction through WriteXML and ReadXML, the .pln file a plan writes, and how far along
 * its legs a position lies. All three tests share the ProfileFixture singleton and its temporary
 * folder. The first test therefore hands the earlier parameters back and deletes the profile files
 * it wrote, even when an assert fails.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BellaRia.UserAdjustment;
using Xunit;

namespace BellaRia.Tests
{
    [Collection("Profile")]
    public class ProfileAndPlanTests
    {
        /// <summary>
        /// Shared fixture; its Dir is the folder the profile and plan files are expected in.
        /// </summary>
        private readonly ProfileFixture fx;

        public ProfileAndPlanTests(ProfileFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void ProfileWrittenByWriteXmlIsReadBackByReadXml()
        {
            Definitions p = fx.Profile;
            // Kept so the finally block can give the shared singleton its earlier parameters back.
            Parameters saved = p.parameters;
            try
            {
                // Each value differs from a fresh Parameters, so the read-back passes only if each
                // one was written and read again.
                p.parameters = new Parameters();
                p.parameters.radarRange = 77;
                p.parameters.datasource = DATASOURCE.REALTRAFFIC;
                p.parameters.routeType = ROUTING_TYPE.JET;
                p.OpenSkyUrl = "http://127.0.0.1:8780/api/states/all";
                p.parameters.lowerAltitudeRange = 1234.5;
                p.userAdjustDB.apCorrections.Add(new AirportCorrection { icao = "EDDF", teeAdjustMeters = 2.5 });
                p.WriteXML();

                // Clearing parameters and dropping userAdjustDB makes ReadXML rebuild both from
                // disk; the acEngEffectAdjust check shows it also recreates parts of the database
                // not set here.
                p.parameters = new Parameters();
                p.userAdjustDB = null;
                p.ReadXML();

                Assert.Equal(77, p.parameters.radarRange);
                Assert.Equal(DATASOURCE.REALTRAFFIC, p.parameters.datasource);
                Assert.Equal(ROUTING_TYPE.JET, p.parameters.routeType);
                Assert.Equal("http://127.0.0.1:8780/api/states/all", p.OpenSkyUrl);
                Assert.Equal(1234.5, p.parameters.lowerAltitudeRange);
                Assert.Equal(2.5, p.userAdjustDB.apCorrections.Single(c => c.icao == "EDDF").teeAdjustMeters);
                Assert.NotNull(p.userAdjustDB.acEngEffectAdjust);
            }
            finally
            {
                p.parameters = saved;
                // The EDDF correction went into the shared adjustments database, so it is removed
                // here rather than left for other tests.
                p.userAdjustDB.apCorrections.Clear();
                // later readers of the profile (MainDialog) start from the defaults again
                foreach (string file in new[] { p.configFile, p.icao24DbFile, p.userAdjustmentsDbFile, p.offlineModelsFile })
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void PlanFileHoldsDepartureWaypointsAndDestination()
        {
            // Departure 50.0375 N appears as 50° 2' 15.00" in DepartureLLA: 0.0375° × 60 = 2.25
            // minutes, and 0.25 minutes is 15 seconds.
            AiFlightPlan plan = new AiFlightPlan("EDDF", 50.0375, 8.570556, "EDDM", 48.353889, 11.786111, 24000);
            GeoLocation wp = new GeoLocation(50.9, 9.2, 24000);
            wp.Description = "TOSTU";
            plan.waypoints.Add(wp);
            // An unnamed waypoint south and west of zero: it is listed as WP2, its place after the
            // departure, with S and W hemisphere letters.
            plan.waypoints.Add(new GeoLocation(-0.5, -0.25, 23000));
            plan.writeIFRPlanToFile();
            try
            {
                string file = plan.flightPlanFile + ".pln";
                Assert.True(File.Exists(file));
                Assert.Equal(fx.Dir, Path.GetDirectoryName(file));
                XElement fp = XDocument.Load(file).Root.Element("FlightPlan.FlightPlan");
                Assert.Equal("IFR", (string)fp.Element("FPType"));
                Assert.Equal("24000", (string)fp.Element("CruisingAlt"));
                Assert.Equal("EDDF", (string)fp.Element("DepartureID"));
                Assert.Equal("EDDM", (string)fp.Element("DestinationID"));
                Assert.Equal("N50° 2' 15.00\",E8° 34' 14.00\",+000000.00", (string)fp.Element("DepartureLLA"));
                XElement[] wps = fp.Elements("ATCWaypoint").ToArray();
                Assert.Equal(new[] { "EDDF", "TOSTU", "WP2", "EDDM" }, wps.Select(w => (string)w.Attribute("id")).ToArray());
                Assert.Equal(new[] { "Airport", "User", "User", "Airport" }, wps.Select(w => (string)w.Element("ATCWaypointType")).ToArray());
                Assert.Equal("N50° 54' 0.00\",E9° 12' 0.00\",+024000.00", (string)wps[1].Element("WorldPosition"));
                Assert.Equal("S0° 30' 0.00\",W0° 15' 0.00\",+023000.00", (string)wps[2].Element("WorldPosition"));
                Assert.Equal("EDDM", (string)wps[3].Element("ICAO").Element("ICAOIdent"));

                // Writing a second time must reuse the same base name rather than choose a new
                // one.
                string first = plan.flightPlanFile;
                plan.writeIFRPlanToFile();
                Assert.Equal(first, plan.flightPlanFile);
            }
            finally
            {
                plan.DeleteFile();
            }
            // Checked after the finally block, so DeleteFile is shown to remove the .pln file.
            Assert.False(File.Exists(plan.flightPlanFile + ".pln"));
        }

        [Fact]
        public void LocationOnPlanCountsLegsFromTheDeparture()
        {
            // All points lie on latitude 50, one degree apart: departure at 8, waypoints at 9 and
            // 10, destination at 11, giving three legs.
            AiFlightPlan plan = new AiFlightPlan("AAAA", 50, 8, "BBBB", 50, 11, 30000);
            plan.waypoints.Add(new GeoLocation(50, 9));
            plan.waypoints.Add(new GeoLocation(50, 10));
            // 9.5 lies halfway along the second leg, giving 1.5; a point before the departure
            // gives 0 and one past the destination gives 3, the leg count.
            Assert.Equal(1.5, plan.SetLocationOnFlightplan(new GeoLocation(50.05, 9.5)), 2);
            Assert.Equal(0, plan.SetLocationOnFlightplan(new GeoLocation(50, 7)), 6);
            Assert.Equal(3, plan.SetLocationOnFlightplan(new GeoLocation(50.1, 12)), 6);
        }
    }
}
