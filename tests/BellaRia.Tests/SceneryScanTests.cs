/*
 * Builds small BGL files byte by byte, then checks two readers. Header must parse every record
 * kind back into typed subsections, and SceneryScanner must write airports, runways, gates,
 * taxiways, helipads, COM radios and airway waypoints into SQLite. The helpers nest: Rec wraps a
 * body with its type and size, and Airport assembles the subrecords under an airport header.
 * WriteBgl places the file header and section tables in front of the airport and waypoint records.
 * The scan test also checks that a higher scenery layer overrides a lower one and that a truncated
 * file is skipped.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using BellaRia.Bgl;
using BellaRia.Database;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// BGL files built here from the documented FSX record layout, read by Bgl.Header and
    /// scanned into a temporary airport database.
    /// </summary>
    [Collection("Profile")]
    public class SceneryScanTests
    {
        private readonly ProfileFixture fx;

        public SceneryScanTests(ProfileFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>
        /// Runs the given writer against a memory stream and returns the bytes; Flush comes before
        /// ToArray so nothing buffered is lost.
        /// </summary>
        private static byte[] Bytes(Action<BinaryWriter> write)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            write(w);
            w.Flush();
            return ms.ToArray();
        }

        /// <summary>
        /// A record is a 2-byte type and a 4-byte size that counts those 6 bytes plus the body; an
        /// 8-byte body gives size 14.
        /// </summary>
        private static byte[] Rec(int type, byte[] body) => Bytes(w => { w.Write((ushort)type); w.Write(6 + body.Length); w.Write(body); });
        /// <summary>
        /// Maps -180..180 degrees linearly onto 0..805306368; 8.5 gives 188.5 × 805306368 / 360 ≈
        /// 421667362.
        /// </summary>
        private static int Lon(double lon) => (int)Math.Round((lon + 180) * 805306368.0 / 360);
        /// <summary>
        /// Counts down from 90 degrees, so further north is smaller: 50 gives 40 × 268435456 / 90 ≈
        /// 119304647, and the equator 268435456.
        /// </summary>
        private static int Lat(double lat) => (int)Math.Round((90 - lat) * 268435456.0 / 90);
        /// <summary>
        /// Zero-pads to the field length in ASCII; PadRight does not shorten, so a longer string
        /// would overrun the field.
        /// </summary>
        private static byte[] Text(string s, int length) => Encoding.ASCII.GetBytes(s.PadRight(length, '\0'));

        /// <summary>Base-38 ident: ' ' 0, '0'-'9' 2-11, 'A'-'Z' 12-37.</summary>
        private static int Ident(string s) => s.Aggregate(0, (v, c) => v * 38 + (c == ' ' ? 0 : char.IsDigit(c) ? c - '0' + 2 : c - 'A' + 12));

        /// <summary>
        /// An airport at lat/lon: runway 09/27 (2500 m, offset threshold), tower and ground COM,
        /// name, 8 taxi points (3, 4 hold short), 3 parkings with airline codes, taxi paths (runway,
        /// named taxiways, parking), taxiway names and a helipad. Record type 0xab has a 60-byte header;
        /// pad puts a 2-byte pad subsection after the runway.
        /// </summary>
        private static byte[] Airport(string icao, double lat, double lon, int recType = 0x3c, int altitudeMm = 100000, bool pad = false)
        {
            // Runway record with end numbers 9 and 27, read back as labels 09 and 27. It holds the
            // airport position, an altitude of 100000 mm, and the floats 2500, 45 and 90 that come
            // back as length, width and heading.
            byte[] runway = Rec(0x04, Bytes(w =>
            {
                w.Write((ushort)4); w.Write(new byte[] { 9, 0, 27, 0 }); w.Write(0); w.Write(0);
                w.Write(Lon(lon)); w.Write(Lat(lat)); w.Write(100000);
                w.Write(2500f); w.Write(45f); w.Write(90f); w.Write(300f); w.Write((ushort)0); w.Write((ushort)0);
                // The nested 0x05 subrecord carries the 100 that is read back as
                // primaryOffsetThreshold.
                w.Write(Rec(0x05, Bytes(s => { s.Write((ushort)4); s.Write(100f); s.Write(45f); })));
            }));
            // COM record: type, frequency as an integer in Hz (118.5 MHz gives 118500000), then
            // the name with one trailing zero byte.
            Func<int, double, string, byte[]> com = (type, mhz, name) => Rec(0x12, Bytes(w => { w.Write((ushort)type); w.Write((int)Math.Round(mhz * 1000000)); w.Write(Text(name, name.Length + 1)); }));
            // Eight taxi points in three rows. Indices 0-2 lie on the airport latitude, 3-4 are
            // 0.0006° north and 5-7 are 0.0018° north, each row spread 0.017° either side. Point 7
            // of XBRA lands at 50.0018/8.517.
            double[] pointLon = { -0.017, 0, 0.017, -0.017, 0.017, -0.017, 0, 0.017 };
            byte[] points = Rec(0x1a, Bytes(w =>
            {
                w.Write((ushort)8);
                for (int i = 0; i < 8; i++)
                {
                    // Points 3 and 4 get type 2, the hold-short points; all others get type 1.
                    w.Write((byte)(i == 3 || i == 4 ? 2 : 1)); w.Write((byte)0); w.Write((ushort)0);
                    w.Write(Lon(lon + pointLon[i])); w.Write(Lat(lat + (i < 3 ? 0 : i < 5 ? 0.0006 : 0.0018)));
                }
            }));
            // name, number, type (12 GATE_A, 1 PARKING; 9 GATE_MEDIUM, 10 GATE_HEAVY, 5 RAMP_CARGO), codes
            object[][] spots = { new object[] { 12, 1, 9, "DLH", "BAW" }, new object[] { 12, 2, 10, "DLH" }, new object[] { 1, 1, 5 } };
            byte[] parkings = Rec(0x3d, Bytes(w =>
            {
                w.Write((ushort)spots.Length);
                foreach (object[] p in spots)
                {
                    // Packs name, type, number and code count into one int: GATE_A 1 GATE_MEDIUM
                    // with two codes is 12 | 9<<8 | 1<<12 | 2<<24 = 33560844.
                    w.Write((int)p[0] | (int)p[2] << 8 | (int)p[1] << 12 | (p.Length - 3) << 24);
                    // Radius 20 and heading 180, then four values of which 10 and 25 are read back
                    // as teeOffset1 and teeOffset4.
                    w.Write(20f); w.Write(180f); w.Write(10f); w.Write(15f); w.Write(20f); w.Write(25f);
                    // Each stand sits 0.003° north and 0.002° east per stand number, so gate 1 of
                    // XBRA is at 50.003/8.502; one 4-byte code per airline follows.
                    w.Write(Lon(lon + 0.002 * (int)p[1])); w.Write(Lat(lat + 0.003));
                    foreach (string code in p.Skip(3)) w.Write(Text(code, 4));
                }
            }));
            // start, end, type (1 taxi, 2 runway, 3 parking), runway number or name index
            int[,] paths = { { 0, 1, 2, 9 }, { 1, 2, 2, 9 }, { 0, 3, 1, 1 }, { 3, 5, 1, 1 }, { 2, 4, 1, 2 }, { 5, 6, 1, 3 }, { 6, 0, 3, 3 } };
            byte[] pathRec = Rec(0x1c, Bytes(w =>
            {
                w.Write((ushort)paths.GetLength(0));
                for (int i = 0; i < paths.GetLength(0); i++)
                {
                    w.Write((ushort)paths[i, 0]); w.Write((ushort)paths[i, 1]);
                    // The path type is ORed with 0x60 and still reads back as 1, 2 or 3. The
                    // second byte holds the runway number for runway paths and the name index for
                    // the others.
                    w.Write(new byte[] { (byte)(paths[i, 2] | 0x60), (byte)paths[i, 3], 1, 4 }); w.Write(20f); w.Write(0); w.Write(0);
                }
            }));
            // Name table of 8-byte entries indexed by the paths: 0 empty, 1 A, 2 B, 3 T.
            byte[] names = Rec(0x1d, Bytes(w => { w.Write((ushort)4); foreach (string n in new[] { "", "A", "B", "T" }) w.Write(Text(n, 8)); }));
            // Helipad 0.001° south and 0.005° east of the airport, so XBRA's pad is at
            // 49.999/8.505, with heading 45.
            byte[] helipad = Rec(0x26, Bytes(w => { w.Write((ushort)4); w.Write(0); w.Write(Lon(lon + 0.005)); w.Write(Lat(lat - 0.001)); w.Write(100000); w.Write(20f); w.Write(20f); w.Write(45f); }));
            // Subrecords are concatenated in this order; the optional 2-byte pad sits between the
            // runway and the COM records, and the reader has to step over it.
            byte[] subs = new[] { runway, pad ? new byte[2] : new byte[0], com(6, 118.5, icao + " TOWER"), com(5, 121.8, icao + " GROUND"), Rec(0x19, Text("Stand-in Field", 15)), points, parkings, pathRec, names, helipad }.SelectMany(b => b).ToArray();
            // Airport header: position and altitude in millimetres, a tower 30000 mm higher, then
            // ICAO and region idents shifted left by 5. An altitude of 100000 mm is 100 m, read as
            // 328.08 ft. An altitude of -3000 mm reads as -9.84 ft, and its tower at 27000 mm as
            // 88.58 ft.
            byte[] header = Bytes(w =>
            {
                w.Write(new byte[] { 1, 2, 0, 0, 0, 1 });
                w.Write(Lon(lon)); w.Write(Lat(lat)); w.Write(altitudeMm);
                w.Write(Lon(lon + 0.001)); w.Write(Lat(lat + 0.0035)); w.Write(altitudeMm + 30000);
                w.Write(1.5f); w.Write(Ident(icao) << 5); w.Write(Ident("ED") << 5); w.Write(0); w.Write(0);
                // Type 0xab takes 4 extra bytes, so the header grows from 56 bytes (counting the 6
                // type and size bytes) to 60.
                if (recType == 0xab) w.Write(0);
            });
            // The size covers the record's own 6 bytes, the header and all subrecords, which tells
            // the reader where the airport ends.
            return Bytes(w => { w.Write((ushort)recType); w.Write(6 + header.Length + subs.Length); w.Write(header); w.Write(subs); });
        }

        /// <summary>Waypoint with airway UN850 (jet) to next and from previous, null at the ends.</summary>
        private static byte[] Waypoint(string ident, double lat, double lon, string next, string previous)
        {
            // A missing neighbour writes zeros for ident and region, which read back as an empty
            // ident; otherwise the ident is shifted by 5 with the low bit set.
            Action<BinaryWriter, string> routeWp = (w, name) => { w.Write(name == null ? 0 : Ident(name) << 5 | 1); w.Write(name == null ? 0 : Ident("ED")); w.Write(24000f); };
            return Rec(0x22, Bytes(w =>
            {
                w.Write(new byte[] { 1, 1 }); w.Write(Lon(lon)); w.Write(Lat(lat)); w.Write(1.5f); w.Write(Ident(ident) << 5); w.Write(Ident("ED"));
                // Route type 2 and airway UN850, followed by the next and the previous waypoint.
                w.Write((byte)2); w.Write(Text("UN850", 8)); routeWp(w, next); routeWp(w, previous);
            }));
        }

        /// <summary>Header, airport and waypoint section entries, subsection entries, then the records.</summary>
        private static void WriteBgl(string file, params byte[][] airports)
        {
            // Three waypoints chained ALFAX to BRAVX to ZULUX along UN850, the route the scan test
            // later finds between 50.3/8.2 and 49.8/9.0.
            byte[][] wps = { Waypoint("ALFAX", 50.3, 8.2, "BRAVX", null), Waypoint("BRAVX", 50.1, 8.7, "ZULUX", "ALFAX"), Waypoint("ZULUX", 49.8, 9.0, null, "BRAVX") };
            byte[] apt = airports.SelectMany(b => b).ToArray(), wp = wps.SelectMany(b => b).ToArray();
            // Records start at byte 128: a 56-byte file header, two 20-byte section entries and
            // two 16-byte subsection entries.
            int aptOffset = 56 + 2 * 20 + 2 * 16;
            File.WriteAllBytes(file, Bytes(w =>
            {
                foreach (int v in new[] { 0x19920201, 56, 0, 0, 0x08051803, 2, 0, 0, 0, 0, 0, 0, 0, 0 }) w.Write(v);
                // Section entries for type 0x03, read as airports, and type 0x22, read as
                // waypoints; the fourth value of each points at its subsection entry, at 96 and
                // 112.
                foreach (int v in new[] { 0x03, 1, 1, 96, 16, 0x22, 1, 1, 112, 16 }) w.Write(v);
                // Each subsection entry gives the record count, the file offset and the byte
                // length; waypoints start right after the airport bytes.
                foreach (int v in new[] { 0, airports.Length, aptOffset, apt.Length, 0, wps.Length, aptOffset + apt.Length, wp.Length }) w.Write(v);
                w.Write(apt); w.Write(wp);
            }));
        }

        [Fact]
        public void HeaderReadsEveryRecordKindOfTheDocumentedLayout()
        {
            // A GUID file name keeps tests that share the fixture folder from colliding.
            string file = Path.Combine(fx.Dir, "hdr-" + Guid.NewGuid().ToString("N") + ".bgl");
            WriteBgl(file, Airport("XBRA", 50.0, 8.5));
            Header header;
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                header = new Header(fs);
            }
            // Exactly two sections are expected, airports first.
            Assert.Equal(new uint[] { 0x03, 0x22 }, header.sections.Select(s => s.type).ToArray());

            AirportSubSection ap = (AirportSubSection)header.sections[0].subSections.Single();
            Assert.Equal("XBRA", ap.icao);
            Assert.Equal("ED", ap.region);
            Assert.Equal(50.0, ap.latitude, 5);
            Assert.Equal(8.5, ap.longitude, 5);
            Assert.Equal(328.08, ap.altitude, 1);
            Assert.Equal("Stand-in Field", ap.nameRec.name);

            RunwaySubSection rw = ap.runways.Single();
            Assert.Equal(new object[] { "09", "27", 2500.0, 45.0, 90.0, 100.0 },
                new object[] { rw.PrimaryLabel, rw.SecondaryLabel, rw.length, rw.width, rw.heading, rw.primaryOffsetThreshold });
            Assert.Equal(new[] { 118.5, 121.8 }, ap.comFreqs.Select(c => c.frequency).ToArray());
            Assert.Equal(new[] { "6 XBRA TOWER", "5 XBRA GROUND" }, ap.comFreqs.Select(c => c.type + " " + c.name).ToArray());

            List<TaxiwayPoint> points = ap.taxiPoints.Single().points;
            Assert.Equal(new[] { 1, 1, 1, 2, 2, 1, 1, 1 }, points.Select(p => p.type).ToArray());
            Assert.Equal(50.0018, points[7].latitude, 6);
            Assert.Equal(8.517, points[7].longitude, 6);

            Assert.Equal(new[] { "GATE_A 1 GATE_MEDIUM DLH|BAW", "GATE_A 2 GATE_HEAVY DLH", "PARKING 1 RAMP_CARGO " },
                ap.parkings.Single().parkings.Select(p => p.Descriptor + " " + p.AirlineCodes).ToArray());
            TaxiwayParking gate = ap.parkings.Single().parkings[0];
            Assert.Equal(new[] { 20.0, 180.0, 10.0, 25.0, 50.003, 8.502 }, new[] { gate.radius, gate.heading, gate.teeOffset1, gate.teeOffset4, Math.Round(gate.latitude, 6), Math.Round(gate.longitude, 6) });

            Assert.Equal(new[] { "0-1 2 9", "1-2 2 9", "0-3 1 A", "3-5 1 A", "2-4 1 B", "5-6 1 T", "6-0 3 T" },
                ap.taxiPaths.Single().paths.Select(p => p.startIndex + "-" + p.endIndex + " " + p.type + " " + (p.type == 2 ? "" + p.runwayNumber : ap.taxiNames.names[p.nameIndex])).ToArray());
            HelipadSubSection pad = ap.helipads.Single();
            Assert.Equal(new[] { 49.999, 8.505, 45.0 }, new[] { Math.Round(pad.location.Latitude, 6), Math.Round(pad.location.Longitude, 6), pad.heading });

            List<WayPointSubSection> wps = header.sections[1].subSections.Cast<WayPointSubSection>().ToList();
            Assert.Equal(new[] { "ALFAX", "BRAVX", "ZULUX" }, wps.Select(w => w.ident).ToArray());
            RouteSection route = wps[1].routes.Single();
            Assert.Equal("ED UN850 2 ZULUX ALFAX", wps[1].region + " " + route.routeIdent + " " + route.routeType + " " + route.nextIdent + " " + route.previousIdent);
            Assert.Equal(50.1, wps[1].latitude, 5);
            // ZULUX ends the chain, so its missing next neighbour reads as an empty string.
            Assert.Equal("", wps[2].routes.Single().nextIdent);
        }

        [Fact]
        public void HeaderReadsA60ByteAirportHeaderAPadAndAnElevationBelowSeaLevel()
        {
            string file = Path.Combine(fx.Dir, "hdr-" + Guid.NewGuid().ToString("N") + ".bgl");
            // Exercises the 60-byte 0xab header, the 2-byte pad after the runway and an altitude
            // of -3000 mm together.
            WriteBgl(file, Airport("XLOW", 52.3, 4.8, 0xab, -3000, true));
            Header header;
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                header = new Header(fs);
            }
            AirportSubSection ap = (AirportSubSection)header.sections[0].subSections.Single();
            Assert.Equal(-9.84, ap.altitude, 2);
            Assert.Equal(88.58, ap.towerAltitude, 2);
            // the subsections behind the pad are read in line, and none past the record's end
            Assert.Equal(new[] { "6 XLOW TOWER", "5 XLOW GROUND" }, ap.comFreqs.Select(c => c.type + " " + c.name).ToArray());
            Assert.Equal("Stand-in Field", ap.nameRec.name);
            Assert.Equal(3, ap.GetNumberOfParkings());
            Assert.Single(ap.helipads);
            Assert.Empty(ap.wayPoints);
            // All three waypoint records still land in the second section.
            Assert.Equal(3, header.sections[1].subSections.Count);
        }

        [Fact]
        public void ReadingTheSceneryConfigurationReportsAMissingSceneryCfg()
        {
            // a roaming folder without FSX:SE; no FSX scenery.cfg lies in ProgramData here
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Points at a folder under the fixture directory that is never created.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(fx.Dir, "cfg-" + Guid.NewGuid().ToString("N")));
            try
            {
                // ThrowsAny also accepts types derived from IOException, such as a file-not-found
                // error.
                Assert.ThrowsAny<IOException>(() => new SceneryFinder().ReadSceneryCfgs());
            }
            finally
            {
                // Restored so later tests see the environment as before.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            }
        }

        [Fact]
        public void ScanStoresTheAirportRowsAndTheTopmostLayerWins()
        {
            string root = Path.Combine(fx.Dir, "scan-" + Guid.NewGuid().ToString("N"));
            List<SceneryElement> areas = new List<SceneryElement>();
            // topmost layer first: XBRA at 50/8.5 on top, below it XBRA at 40/-3, XLOW and a broken file
            foreach (string area in new[] { "Top", "Low" })
            {
                // Each area needs a scenery subfolder for its BGL files, and the Local line points
                // at the area folder.
                Directory.CreateDirectory(Path.Combine(root, area, "scenery"));
                SceneryElement e = new SceneryElement(PARENT.SCENERYCFG, "Area");
                foreach (string line in new[] { "Title=" + area, "Local=" + Path.Combine(root, area), "Active=TRUE" }) e.AddLine(line);
                areas.Add(e);
            }
            WriteBgl(Path.Combine(root, "Top", "scenery", "top.bgl"), Airport("XBRA", 50.0, 8.5));
            WriteBgl(Path.Combine(root, "Low", "scenery", "low.bgl"), Airport("XBRA", 40.0, -3.0), Airport("XLOW", 41.0, -3.0));
            // a file cut short inside its runway record is logged and skipped
            string broken = Path.Combine(root, "Low", "scenery", "broken.bgl");
            WriteBgl(broken, Airport("XBAD", 42.0, -3.0));
            // The first 200 bytes end inside the runway record, which starts at byte 184, after
            // the 128-byte tables and the 56-byte airport header.
            File.WriteAllBytes(broken, File.ReadAllBytes(broken).Take(200).ToArray());

            string file = Path.Combine(root, "scan.sqlite");
            // A fresh database file, so only rows from this scan are present.
            SQLiteConnection.CreateFile(file);
            using (SQLiteConnection con = new SQLiteConnection("Data Source=" + file + ";Version=3;"))
            {
                con.Open();
                RunwayInformationDbHandler db = new RunwayInformationDbHandler(con);
                RoutingDbHandler routes = new RoutingDbHandler(con);
                List<int> progress = new List<int>();
                // Returns 2 here, matching the two airports stored; the progress callback must end
                // at 100.
                Assert.Equal(2, SceneryScanner.ScanSceneries(areas, null, db, routes, (p, text) => progress.Add(p)));
                Assert.Equal(100, progress.Last());

                Assert.Equal(2, db.GetNumberOfAirports());
                AirportInformation ap = db.GetAirport("XBRA");
                Assert.Equal(50.0, ap.latitude, 5);
                // 2500 m is 8202 ft. A latitude of 50 rather than 40 shows the top layer's XBRA
                // was kept.
                Assert.Equal(8202, ap.rwlength);
                Assert.Equal(3, ap.numpark);
                Assert.NotNull(db.GetAirport("XLOW"));
                Assert.Null(db.GetAirport("XBAD"));

                // both ends share the rwid of the primary end; lengths in feet
                List<RunwayInformation> ends = db.GetRunwayPoints("XBRA");
                // The ordinal sort makes the order independent of culture; RwId gives each end its
                // own label while rwid stays 09.
                Assert.Equal(new[] { "09 27 27", "09 9 09" }, ends.Select(e => e.rwid + " " + e.rwnum + " " + e.RwId).OrderBy(s => s, StringComparer.Ordinal).ToArray());
                Assert.All(ends, e => Assert.Equal(8202, e.length, 0));
                // Heading 90 puts the 09 end west of the runway centre at 8.5.
                Assert.True(ends.Single(e => e.rwnum == 9).longitude < 8.5);

                Assert.Equal(new[] { "GATE_A 1 GATE_MEDIUM|DLH|BAW", "GATE_A 2 GATE_HEAVY|DLH", "PARKING 1 RAMP_CARGO|" },
                    db.GetGatesForAirport("XBRA").Select(g => g.description + "|" + g.airlineCodes).ToArray());
                Assert.Equal(8, db.GetTaxiwayPointsForAirport("XBRA").Count);
                // Links come back with taxiway names resolved through the name table and runway
                // links named by runway number.
                Assert.Equal(new[] { "0-1 9", "0-3 A", "1-2 9", "2-4 B", "3-5 A", "5-6 T", "6-0 T" },
                    db.GetTaxiwayLinksForAirport("XBRA").Select(l => l.sourceindex + "-" + l.targetindex + " " + l.taxiWayName).OrderBy(s => s, StringComparer.Ordinal).ToArray());
                Assert.Equal(49.999, db.GetHelipadsForAirport("XBRA").Single().latitude, 5);
                Assert.Equal(new[] { 118.5, 121.8 }, db.GetComRadiosForAirport("XBRA").Select(c => c.frequency).OrderBy(f => f).ToArray());

                // Routing from the ALFAX to the ZULUX position must pass BRAVX, proving the chain
                // was stored.
                List<GeoLocation> airway = routes.GetAirwayRoute(new GeoLocation(50.3, 8.2), new GeoLocation(49.8, 9.0), ROUTING_TYPE.JET);
                Assert.Equal(new[] { "ALFAX", "BRAVX", "ZULUX" }, airway.Select(w => w.Description).ToArray());
            }
        }
    }
}
