/*
 * Builds the shared test environment once for the Profile collection: a unique temporary folder,
 * the Definitions singleton pointed at files inside it, and a fresh SQLite airport database filled
 * through RunwayInformationDbHandler. Every test class tagged with the collection receives this
 * same instance. Dispose closes the database before deleting the folder.
 */
using System;
using System.IO;
using BellaRia.Database;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// Points the Definitions singleton at a temporary folder and a temporary airport database
    /// holding the small airport TEST (runway 09/27, taxiways A and B, a closed shortcut, two
    /// stands, one lone taxi point) and the GA field TGAF, so no test writes into the user's
    /// profile or database.
    /// </summary>
    public class ProfileFixture : IDisposable
    {
        public const string Icao = "TEST";
        /// <summary>
        /// A GUID in the folder name keeps separate runs from sharing files.
        /// </summary>
        public readonly string Dir;
        public readonly Definitions Profile;

        public ProfileFixture()
        {
            Dir = Path.Combine(Path.GetTempPath(), "bellaria-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            ConnectTests.StandInUser(Dir);
            Profile = Definitions.Instance;
            // The four file paths are redirected before ReadXML, so the profile is read from, and
            // later written to, the temporary folder.
            Profile.configPath = Dir;
            Profile.configFile = Path.Combine(Dir, "profile.xml");
            Profile.icao24DbFile = Path.Combine(Dir, "transponder.xml");
            Profile.userAdjustmentsDbFile = Path.Combine(Dir, "user.xml");
            Profile.offlineModelsFile = Path.Combine(Dir, "offline.xml");
            Profile.ReadXML();
            // Any database the singleton already holds is closed before the temporary one opens;
            // the assert stops the fixture if opening fails.
            Profile.CloseDatabase();
            Assert.True(Profile.OpenDataBase(Path.Combine(Dir, "airports.sqlite"), false));

            RunwayInformationDbHandler db = Profile.rwDB;
            db.AddAirport(new AirportInformation { icao = Icao, latitude = 50.001, longitude = 8.015, altitude = 364, rwlength = 7000, civillian = true });
            db.AddRunway(new RunwayInformation { icao = Icao, latitude = 50.0, longitude = 8.0, altitude = 364, heading = 90, length = 7000, width = 150, rwnum = 9, rwid = "09" });
            // Both runway ends carry rwid 09 and differ only in position, heading and rwnum; the
            // scan test expects the same shape from scanned runways.
            db.AddRunway(new RunwayInformation { icao = Icao, latitude = 50.0, longitude = 8.03, altitude = 364, heading = 270, length = 7000, width = 150, rwnum = 27, rwid = "09" });
            double[,] points = { { 50.0, 8.0 }, { 50.0, 8.03 }, { 50.001, 8.0 }, { 50.002, 8.005 }, { 50.002, 8.01 }, { 50.002, 8.015 }, { 50.01, 8.05 }, { 50.008, 8.0075 } };
            for (int i = 0; i < points.GetLength(0); i++)
            {
                // Point 2 is the only point of type 2. Point 6 appears in no link, which makes it
                // the lone taxi point.
                db.AddTaxiPoint(new TaxiPointInformation { icao = Icao, index = i, latitude = points[i, 0], longitude = points[i, 1], type = i == 2 ? 2 : 1 });
            }
            // 0-1 runway; A: 0-2-3-4-5; B: 5-7-2 (fewer hops, longer); 2-5 closed (shortest)
            int[,] links = { { 0, 1, 2 }, { 0, 2, 1 }, { 2, 3, 1 }, { 3, 4, 1 }, { 4, 5, 1 }, { 5, 7, 1 }, { 7, 2, 1 }, { 2, 5, 5 }, { 5, 0, 3 } };
            for (int i = 0; i < links.GetLength(0); i++)
            {
                // A row whose third column is 2 is the runway link and gets an empty name. The
                // other rows before index 5 are A, and the rest are B, including the closed 2-5
                // row and the 5-0 row.
                db.AddTaxiLink(new TaxiLinkInformation { icao = Icao, sourceindex = links[i, 0], targetindex = links[i, 1], type = links[i, 2], rwnum = 9, taxiWayName = links[i, 2] == 2 ? "" : (i < 5 ? "A" : "B") });
            }
            db.AddGateinformation(new GateInformation { icao = Icao, index = 0, description = "GATE_A", latitude = 50.003, longitude = 8.015, heading = 180, radius = 20, airlineCodes = "DLH" });
            db.AddGateinformation(new GateInformation { icao = Icao, index = 1, description = "RAMP_CARGO", latitude = 50.003, longitude = 8.01, heading = 180, radius = 30, airlineCodes = "" });
            // a GA field 200 nm north, the destination of flights that leave TEST
            db.AddAirport(new AirportInformation { icao = "TGAF", latitude = 53.3, longitude = 8.0, altitude = 50, rwlength = 2500, numpark = 4, civillian = true });
        }

        public void Dispose()
        {
            Profile.CloseDatabase();
            try
            {
                // Runs after CloseDatabase so the SQLite file is no longer held open; an
                // IOException is swallowed so cleanup does not fail the test run.
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// xUnit creates one ProfileFixture for all classes in the Profile collection and runs them one
    /// after another, so their use of the singleton does not overlap.
    /// </summary>
    [CollectionDefinition("Profile")]
    public class ProfileCollection : ICollectionFixture<ProfileFixture>
    {
    }
}
