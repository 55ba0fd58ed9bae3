/*
 * Keeps airport layout data in SQLite tables for runway ends, helipads, gates, taxiway points and
 * links, airports and com radios, and answers position-based lookups over them. The constructor
 * compares the stored dbversion row with Definitions.dbversion. When that table is missing or the
 * number differs, it drops every table and recreates them empty, so stored data survives only a
 * matching version. The Add methods each write one row, upper-casing text and formatting numbers
 * with Definitions.Instance.culture. Spatial queries let SQL cut a latitude/longitude box, then
 * rank, filter or randomly pick the rows in C#, using the shared rnd field for random picks.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;

namespace BellaRia.Database
{
    /// <summary>
    /// Every query runs on m_dbConnection from the base class and opens its own reader. Each method
    /// closes that reader itself on its normal path and returns only plain result objects, never a
    /// reader.
    /// </summary>
    public class RunwayInformationDbHandler : SQLiteDbHandler
    {
        /// <summary>
        /// Random source shared by the three GetRandom...InBox methods. Random is not thread-safe,
        /// so those methods should not run at the same time on one instance.
        /// </summary>
        private Random rnd;

        /// <summary>
        /// Constructor, checks existence of database and creates it if needed
        /// </summary>
        /// <param name="dbConnection">A valid SQLite database connection</param>
        public RunwayInformationDbHandler(SQLiteConnection dbConnection) : base(dbConnection)
        {
            // Seeding from the hash of a fresh Guid gives each instance an independent seed, so
            // handlers built in quick succession draw different sequences.
            rnd = new Random(Guid.NewGuid().GetHashCode());

            SQLiteDataReader dbfound;

            // Looks the dbversion table up in sqlite_master. No row means a new or unrelated
            // database file, which is then rebuilt from scratch.
            dbfound = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table' AND name='dbversion'", m_dbConnection).ExecuteReader();

            if (!dbfound.HasRows)
            {
                // The reader is closed before any other command runs, because DropDatabase and
                // CreateTables issue their own statements on the same connection.
                dbfound.Close();
                // Dropping first removes any tables left from an earlier layout. CreateTables uses
                // create if not exists, which would otherwise keep old tables with their old
                // columns.
                DropDatabase();
                CreateTables();
                return;
            }

            dbfound.Close();
            // rebuild ends up true when a rebuild is needed. It stays true if dbversion has no
            // row or holds a number other than Definitions.dbversion, and it becomes false only on
            // an exact match.
            bool rebuild = true;
            // Only the first row is read, so any extra rows in dbversion are ignored.
            dbfound = new SQLiteCommand("SELECT versionNumber FROM dbversion", m_dbConnection).ExecuteReader();
            if (dbfound.Read())
            {
                if (getIntField(dbfound, "versionNumber") == Definitions.dbversion)
                    rebuild = false;
            }
            dbfound.Close();

            // A rebuild deletes all stored airport data, so after a version change the tables stay
            // empty until the Add methods fill them again.
            if (rebuild)
            {
                DropDatabase();
                CreateTables();
                return;
            }
        }

        /// <summary>
        /// Deletes all but database version information.
        /// </summary>
        public void ClearDatabase()
        {
            // The seven deletes are committed together by CommitTransaction. dbversion is left
            // untouched, so the next constructor run still finds a matching version and does not
            // rebuild.
            BeginTransaction();

            string cmdText = "delete from gate";
            ExecuteNonQuery(cmdText);
            cmdText = "delete from runway";
            ExecuteNonQuery(cmdText);
            cmdText = "delete from helipad";
            ExecuteNonQuery(cmdText);
            cmdText = "delete from taxiwaypoint";
            ExecuteNonQuery(cmdText);
            cmdText = "delete from taxiwayLink";
            ExecuteNonQuery(cmdText);
            cmdText = "delete from airport";
            ExecuteNonQuery(cmdText);
            cmdText = "delete from comradios";
            ExecuteNonQuery(cmdText);

            CommitTransaction();
        }

        public void DropDatabase()
        {
            // Drops all eight tables, dbversion included. CreateTables is private and called only
            // from the constructor, so after a direct call the tables are gone until a new handler
            // is constructed. That handler then finds no dbversion table and recreates everything.
            BeginTransaction();

            string cmdText = "drop table if exists gate";
            ExecuteNonQuery(cmdText);
            cmdText = "drop table if exists runway";
            ExecuteNonQuery(cmdText);
            cmdText = "drop table if exists helipad";
            ExecuteNonQuery(cmdText);
            cmdText = "drop table if exists taxiwaypoint";
            ExecuteNonQuery(cmdText);
            cmdText = "drop table if exists taxiwayLink";
            ExecuteNonQuery(cmdText);
            cmdText = "drop table if exists airport";
            ExecuteNonQuery(cmdText);
            cmdText = "drop table if exists comradios";
            ExecuteNonQuery(cmdText);
            cmdText = "drop table if exists dbversion";
            ExecuteNonQuery(cmdText);

            CommitTransaction();
        }

        /// <summary>
        /// Creates the schema and records Definitions.dbversion. It runs only right after
        /// DropDatabase, so the insert leaves exactly one dbversion row, which is the row the
        /// constructor reads.
        /// </summary>
        private void CreateTables()
        {
            // heading, radius and the four tee columns are declared real, but AddGateinformation
            // rounds those values to whole numbers before writing them.
            string cmdText = "create table if not exists gate (icao varchar(10), tindex INT, latitude real, longitude real, heading real, radius real, tee1 real, tee2 real, tee3 real, tee4 real, descriptor text, codes text, parkingtype text)";
            ExecuteNonQuery(cmdText);

            cmdText = "create table if not exists runway (icao varchar(10), latitude real, longitude real, altitude real, heading real, length real, width real, rwnum INT, rwid varchar(10))";
            ExecuteNonQuery(cmdText);

            cmdText = "create table if not exists helipad (icao varchar(10), latitude real, longitude real, altitude real, heading real)";
            ExecuteNonQuery(cmdText);
            // hpidx on helipad(icao) is the only index created here, so icao lookups on the other
            // tables scan the whole table.
            cmdText = "create index if not exists hpidx on helipad(icao)";
            ExecuteNonQuery(cmdText);

            cmdText = "create table if not exists taxiwaypoint (icao varchar(10), tindex INT, latitude real, longitude real, flag INT, type INT)";
            ExecuteNonQuery(cmdText);

            // sindex and tindex hold the source and target taxi point indexes that AddTaxiLink
            // writes from sourceindex and targetindex. SQLite does not enforce varchar lengths, so
            // the 8 on taxiwayname is declarative only.
            cmdText = "create table if not exists taxiwayLink (icao varchar(10), sindex INT, tindex INT, type INT, rwnum INT, taxiwayname varchar(8))";
            ExecuteNonQuery(cmdText);

            // civillian, military and slopedrwy hold 0 or 1 as written by AddAirport. rwlength and
            // numpark drive the hub and airfield filters further down.
            cmdText = "create table if not exists airport (icao varchar(10), latitude real, longitude real, altitude real, rwlength INT, numpark INT, civillian INT, military INT, slopedrwy INT)";
            ExecuteNonQuery(cmdText);

            cmdText = "create table if not exists comradios (icao varchar(10), frequency real, type INT, comname varchar(48))";
            ExecuteNonQuery(cmdText);

            cmdText = "create table if not exists dbversion (versionNumber int)";
            ExecuteNonQuery(cmdText);

            // The version number is concatenated into the SQL as text; the constructor compares
            // this value on the next start.
            cmdText = "insert into dbversion (versionNumber) values (" + Definitions.dbversion + ")";
            ExecuteNonQuery(cmdText);

        }

        /// <summary>
        /// Picks the runway end that lies most nearly ahead along refHeading and is aligned with
        /// it. SQL first keeps ends inside a box around pos. C# then keeps ends whose bearing from
        /// pos is within 45 degrees of refHeading, that are seen more than 2 degrees below the
        /// horizon, and whose runway heading is within tolerance degrees of refHeading. Survivors
        /// are scored and the lowest score wins; null is returned when none survive.
        /// </summary>
        public RunwayInformation GetClosestRunwayEndpointDirectional(GeoLocation pos, double refHeading, double distanceMiles, double tolerance)
        {
            // The four bounds are taken from points distanceMiles due south, north, west and east
            // of pos. The box is therefore about twice distanceMiles on each side, and its corners
            // lie farther than distanceMiles from pos.
            double distSouth = GeoCalc.FindPointAtDistanceFrom(pos, 180.0, distanceMiles).Latitude;
            double distNorth = GeoCalc.FindPointAtDistanceFrom(pos, 0.0, distanceMiles).Latitude;
            double distWest = GeoCalc.FindPointAtDistanceFrom(pos, 270.0, distanceMiles).Longitude;
            double distEast = GeoCalc.FindPointAtDistanceFrom(pos, 90.0, distanceMiles).Longitude;

            RunwayInformation closest = null;

            // Bounds are rounded to 10 decimals and formatted with Definitions.Instance.culture.
            // Because they are written into the SQL text, that culture must use a period as
            // decimal separator for SQLite to read them as numbers.
            SQLiteDataReader dbfound = new SQLiteCommand("SELECT icao, latitude, longitude, altitude, heading, length, width, rwnum, rwid FROM runway WHERE latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorth, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEast, 10).ToString("F10", Definitions.Instance.culture), m_dbConnection).ExecuteReader();
            List<RunwayInformation> rwinfo = new List<RunwayInformation> {};

            while (dbfound.Read())
            {
                RunwayInformation entry = new RunwayInformation();
                entry.icao = getStringField(dbfound, "icao");
                entry.latitude = getDoubleField(dbfound, "latitude");
                entry.longitude = getDoubleField(dbfound, "longitude");
                entry.altitude = getDoubleField(dbfound, "altitude");
                entry.heading = getDoubleField(dbfound, "heading");
                entry.length = getDoubleField(dbfound, "length");
                entry.width = getDoubleField(dbfound, "width");
                entry.rwnum = getIntField(dbfound, "rwnum");
                entry.rwid = getStringField(dbfound, "rwid");
                // Rows whose RwId property is null are skipped before any geometry is computed.
                if (entry.RwId != null)
                {
                    // bearingDiff is reused three times: first it holds the bearing from pos to
                    // the runway end, then its absolute difference from refHeading, and finally
                    // the ranking score.
                    entry.bearingDiff = GeoCalc.degreeBearing(pos, entry.MyLocation);
                    entry.bearingDiff = Math.Abs(GeoCalc.GetAngleBetween(refHeading, entry.bearingDiff));
                    // Only ends within 45 degrees on either side of refHeading count as ahead.
                    if (entry.bearingDiff < 45.0)
                    {
                        double distToThreshold = GeoCalc.distanceFeet(pos, entry.MyLocation);
                        // Angle from pos down to the threshold, from AltAGL over the horizontal
                        // distance in feet. At 1000 ft AGL and 20000 ft away, atan(0.05) is about
                        // 2.86 degrees and passes the 2 degree test. At 30000 ft it is about 1.91
                        // degrees, so the end is dropped.
                        double angleBelowHorizon = GeoCalc.RadiansToDegrees(Math.Atan(pos.AltAGL / distToThreshold));
                        // Difference between refHeading and the runway's own heading, which is
                        // compared against tolerance in degrees.
                        double thBearingDiff = Math.Abs(GeoCalc.GetAngleBetween(refHeading, entry.heading));
                        if (angleBelowHorizon > 2.0 && thBearingDiff <= tolerance)
                        {
                            // Bearing offset is weighted three times against heading offset. A
                            // bearing off by 10 and a heading off by 5 scores 35. A bearing off by
                            // 2 and a heading off by 20 scores 26, so the second wins if tolerance
                            // allows 20.
                            entry.bearingDiff = entry.bearingDiff*3 + thBearingDiff;
                            rwinfo.Add(entry);
                        }
                    }
                }
            }
            dbfound.Close();

            // An ascending sort puts the lowest score first.
            rwinfo.Sort((RunwayInformation rw1, RunwayInformation rw2) => { return rw1.bearingDiff.CompareTo(rw2.bearingDiff); });
            // When logDataStream is on, each candidate is printed as rwid-length-score on one
            // console line that ends with '>'.
            if (Definitions.logDataStream)
            {
                foreach (RunwayInformation entry in rwinfo)
                {
                    Console.Write(" " + entry.rwid + "-" + entry.length + "-" + entry.bearingDiff);
                }
                Console.WriteLine(">");
            }

            // An empty candidate list leaves closest null.
            if (rwinfo.Count > 0)
                closest = rwinfo[0];

            return closest;
        }

        /// <summary>
        /// Returns the runway end nearest pos, measured with GeoCalc.distanceFeet, among ends
        /// inside the distanceMiles box and skipping rows whose RwId is null. It returns null when
        /// no row qualifies. No heading, bearing or altitude checks apply here, unlike
        /// GetClosestRunwayEndpointDirectional.
        /// </summary>
        public RunwayInformation GetClosestRunwayEndpoint(GeoLocation pos, double distanceMiles)
        {
            double distSouth = GeoCalc.FindPointAtDistanceFrom(pos, 180.0, distanceMiles).Latitude;
            double distNorth = GeoCalc.FindPointAtDistanceFrom(pos, 0.0, distanceMiles).Latitude;
            double distWest = GeoCalc.FindPointAtDistanceFrom(pos, 270.0, distanceMiles).Longitude;
            double distEast = GeoCalc.FindPointAtDistanceFrom(pos, 90.0, distanceMiles).Longitude;

            string sqlString = "SELECT icao, latitude, longitude, altitude, heading, length, width, rwnum, rwid FROM runway WHERE latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorth, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEast, 10).ToString("F10", Definitions.Instance.culture);

            SQLiteDataReader dbfound = new SQLiteCommand(sqlString, m_dbConnection).ExecuteReader();

            RunwayInformation closest = null;
            // 0.0 marks that no candidate has been taken yet, so the first row with a non-null
            // RwId always becomes the pick.
            double closestDist = 0.0;

            while (dbfound.Read())
            {
                RunwayInformation entry = new RunwayInformation();
                entry.icao = getStringField(dbfound, "icao");
                entry.latitude = getDoubleField(dbfound, "latitude");
                entry.longitude = getDoubleField(dbfound, "longitude");
                entry.altitude = getDoubleField(dbfound, "altitude");
                entry.heading = getDoubleField(dbfound, "heading");
                entry.length = getDoubleField(dbfound, "length");
                entry.width = getDoubleField(dbfound, "width");
                entry.rwnum = getIntField(dbfound, "rwnum");
                entry.rwid = getStringField(dbfound, "rwid");
                // Distance is computed for every row, including rows that the RwId test then
                // rejects.
                double dist = GeoCalc.distanceFeet(pos, entry.MyLocation);
                if (entry.RwId != null && (closestDist == 0.0 || dist < closestDist))
                {
                    closestDist = dist;
                    closest = entry;
                }
            }
            dbfound.Close();

            return closest;
        }

        /// <summary>
        /// Returns every runway end stored for icao whose RwId is not null. The argument is
        /// upper-cased like the icao values written by the Add methods, so lowercase input still
        /// matches. The parameterized lookups further down bind icao unchanged, and SQLite's
        /// default = comparison is case-sensitive, so those lookups match only upper-case input.
        /// </summary>
        public List<RunwayInformation> GetRunwayPoints(string icao)
        {
            string sqlString = "SELECT icao, latitude, longitude, altitude, heading, length, width, rwnum, rwid FROM runway WHERE icao = '" + escStr(icao).ToUpper() + "'";
            SQLiteDataReader dbfound = new SQLiteCommand(sqlString, m_dbConnection).ExecuteReader();

            List<RunwayInformation> ends = new List<RunwayInformation>();

            while (dbfound.Read())
            {
                RunwayInformation entry = new RunwayInformation();
                entry.icao = getStringField(dbfound, "icao");
                entry.latitude = getDoubleField(dbfound, "latitude");
                entry.longitude = getDoubleField(dbfound, "longitude");
                entry.altitude = getDoubleField(dbfound, "altitude");
                entry.heading = getDoubleField(dbfound, "heading");
                entry.length = getDoubleField(dbfound, "length");
                entry.width = getDoubleField(dbfound, "width");
                entry.rwnum = getIntField(dbfound, "rwnum");
                entry.rwid = getStringField(dbfound, "rwid");
                if (entry.RwId != null)
                {
                    ends.Add(entry);
                }
            }
            dbfound.Close();

            return ends;
        }

        /// <summary>
        /// Counts rows with a non-null latitude and halves the count, treating each runway as two
        /// endpoint rows. Integer division drops a lone row, so 7 rows give 3.
        /// </summary>
        public int GetNumberOfRunways()
        {
            string sqlString = "SELECT count(latitude) FROM runway";
            Object obj = new SQLiteCommand(sqlString, m_dbConnection).ExecuteScalar();

            return (Convert.ToInt32(obj) / 2);
        }

        /// <summary>
        /// count(icao) counts every row with a non-null icao, so duplicate rows for one airport are
        /// each counted.
        /// </summary>
        public int GetNumberOfAirports()
        {
            string sqlString = "SELECT count(icao) FROM airport";
            Object obj = new SQLiteCommand(sqlString, m_dbConnection).ExecuteScalar();

            return Convert.ToInt32(obj);
        }

        /// <summary>
        /// Writes one runway end. icao and rwid are upper-cased, and the six real columns are
        /// rounded to 10 decimals and written with Definitions.Instance.culture. rwnum is written
        /// as a plain integer. Because the values sit directly in the SQL text, a comma decimal
        /// separator would split numbers and break the value list.
        /// </summary>
        public void AddRunway(RunwayInformation entry)
        {
            new SQLiteCommand("insert into runway (icao, latitude, longitude, altitude, heading, length, width, rwnum, rwid) values ('" + escStr(entry.icao).ToUpper() + "'," + Math.Round(entry.latitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.longitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.altitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.heading, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.length, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.width, 10).ToString("F10", Definitions.Instance.culture) + "," + entry.rwnum + ",'" + escStr(entry.rwid).ToUpper() + "')", m_dbConnection).ExecuteNonQuery();
        }

        /// <summary>
        /// Writes one helipad row with the same number formatting as AddRunway. Heading keeps its
        /// decimals here, unlike gate headings.
        /// </summary>
        public void AddHelipad(HelipadInformation entry)
        {
            new SQLiteCommand("insert into helipad (icao, latitude, longitude, altitude, heading) values ('" + escStr(entry.icao).ToUpper() + "'," + Math.Round(entry.latitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.longitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.altitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.heading, 10).ToString("F10", Definitions.Instance.culture) + ")", m_dbConnection).ExecuteNonQuery();
        }

        /// <summary>
        /// The three booleans are appended in civillian, military, slopedRunway order as ,1 or ,0,
        /// matching the column list, and GetAirport turns them back with == 1. For example, a
        /// civil, non-military airport with a flat runway ends its values with ,1,0,0).
        /// </summary>
        public void AddAirport(AirportInformation entry)
        {
            new SQLiteCommand("insert into airport (icao, latitude, longitude, altitude, rwlength, numpark, civillian, military, slopedrwy) values ('" + escStr(entry.icao).ToUpper() + "'," + Math.Round(entry.latitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.longitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.altitude, 10).ToString("F10", Definitions.Instance.culture) + "," + entry.rwlength + "," + entry.numpark + (entry.civillian ? ",1" : ",0") + (entry.military ? ",1" : ",0") + (entry.slopedRunway ? ",1" : ",0") + ")", m_dbConnection).ExecuteNonQuery();
        }

        /// <summary>
        /// Heading, radius and the four tee offsets are rounded to whole numbers with Math.Round,
        /// which rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4. GetGatesForAirport
        /// therefore returns whole values. description, airlineCodes and parkingType are stored
        /// upper-cased.
        /// </summary>
        public void AddGateinformation(GateInformation entry)
        {
            new SQLiteCommand("insert into gate (icao, tindex, latitude, longitude, heading, radius, tee1, tee2, tee3, tee4, descriptor, codes, parkingtype) values ('" + escStr(entry.icao).ToUpper() + "'," + entry.index + ", " + Math.Round(entry.latitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.longitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.heading, 0) + "," + Math.Round(entry.radius, 0) + "," + Math.Round(entry.teeOffset_1, 0) + "," + Math.Round(entry.teeOffset_2, 0) + "," + Math.Round(entry.teeOffset_3, 0) + "," + Math.Round(entry.teeOffset_4, 0) + ",'" + escStr(entry.description).ToUpper() + "','" + escStr(entry.airlineCodes).ToUpper() + "','" + escStr(entry.parkingType).ToUpper() + "')", m_dbConnection).ExecuteNonQuery();
        }

        /// <summary>
        /// index, flag and type are written as plain integers; only latitude and longitude go
        /// through the 10-decimal culture formatting.
        /// </summary>
        public void AddTaxiPoint(TaxiPointInformation entry)
        {
            new SQLiteCommand("insert into taxiwaypoint (icao, tindex, latitude, longitude, flag, type) values ('" + escStr(entry.icao).ToUpper() + "'," + entry.index + ", " + Math.Round(entry.latitude, 10).ToString("F10", Definitions.Instance.culture) + "," + Math.Round(entry.longitude, 10).ToString("F10", Definitions.Instance.culture) + "," + entry.flag + "," + entry.type + ")", m_dbConnection).ExecuteNonQuery();
        }

        /// <summary>
        /// sourceindex and targetindex go into sindex and tindex, and taxiWayName is upper-cased.
        /// GetTaxiwayLinksForAirport later replaces an empty name on runway links with rwnum.
        /// </summary>
        public void AddTaxiLink(TaxiLinkInformation entry)
        {
            new SQLiteCommand("insert into taxiwayLink (icao, sindex, tindex, type, rwnum, taxiwayname) values ('" + escStr(entry.icao).ToUpper() + "'," + entry.sourceindex + ", " + entry.targetindex + ", " + entry.type + ", " + entry.rwnum + ", '" + escStr(entry.taxiWayName).ToUpper() + "')", m_dbConnection).ExecuteNonQuery();
        }

        /// <summary>
        /// frequency is kept to 10 decimals, and the radio name is upper-cased into comname.
        /// </summary>
        public void AddComRadio(ComRadioInformation entry)
        {
            new SQLiteCommand("insert into comradios (icao, frequency, type, comname) values ('" + escStr(entry.icao).ToUpper() + "'," + Math.Round(entry.frequency, 10).ToString("F10", Definitions.Instance.culture) + "," + entry.type + ",'" + escStr(entry.name).ToUpper() + "')", m_dbConnection).ExecuteNonQuery();
        }

        /// <summary>
        /// Changes only rwlength, for every airport row whose icao matches the upper-cased value.
        /// The other fields of entry are ignored.
        /// </summary>
        public void UpdateAirport(AirportInformation entry)
        {
            new SQLiteCommand("update airport set " +
                              "rwlength = " + entry.rwlength +
                              " where icao = '" + escStr(entry.icao).ToUpper() + "'", m_dbConnection).ExecuteNonQuery();
        }

        /// <summary>
        /// Removes rows from the airport table only. Runway, gate, helipad, taxiway and radio rows
        /// for the same icao stay in place.
        /// </summary>
        public void DeleteAirport(string icao)
        {
            new SQLiteCommand("delete from airport where icao = '" + escStr(icao).ToUpper() + "'", m_dbConnection).ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the airport row for icao, or null in several cases: icao is null, empty or three
        /// NUL characters, there is no matching row, or a query error occurs. Errors are logged
        /// with the SQL text only when Definitions.logCreates is set.
        /// </summary>
        public AirportInformation GetAirport(string icao)
        {
            if (icao == null)
            {
                return null;
            }

            string sqlString = "";
            try
            {
                // Empty strings and the three-NUL value skip the query and fall through to the
                // final return null.
                if (icao != null && icao.Length > 0 && !icao.Equals("\0\0\0"))
                {
                    AirportInformation entry = null;
                    sqlString = "SELECT latitude, longitude, altitude, rwlength, numpark, civillian, military, slopedrwy FROM airport WHERE icao=@icao";

                    SQLiteCommand cmd = new SQLiteCommand(sqlString, m_dbConnection);
                    // The value is bound as given, without upper-casing, so it must match the
                    // stored upper-case icao exactly.
                    cmd.Parameters.AddWithValue("@icao", icao);
                    SQLiteDataReader dbfound = cmd.ExecuteReader();

                    // With several rows for one icao, each iteration replaces entry, so the last
                    // row read is returned.
                    while (dbfound.Read())
                    {
                        entry = new AirportInformation();
                        // icao is copied from the argument, not read from the row.
                        entry.icao = icao;
                        entry.latitude = getDoubleField(dbfound, "latitude");
                        entry.longitude = getDoubleField(dbfound, "longitude");
                        entry.altitude = getDoubleField(dbfound, "altitude");
                        entry.rwlength = getIntField(dbfound, "rwlength");
                        entry.numpark = getIntField(dbfound, "numpark");
                        entry.civillian = getIntField(dbfound, "civillian") == 1;
                        entry.military = getIntField(dbfound, "military") == 1;
                        entry.slopedRunway = getIntField(dbfound, "slopedrwy") == 1;
                    }
                    dbfound.Close();
                    // Because this return sits inside the try, the final return null is reached
                    // only for rejected input or after an exception.
                    return entry;
                }
            }
            catch (Exception e)
            {
                if (Definitions.logCreates)
                {
                    Definitions.Instance.logIt(e.Message + " " + sqlString);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns all com radios stored for icao, or an empty list when none match. There is no
        /// null check or try block here, so database errors reach the caller, unlike in GetAirport.
        /// </summary>
        public List<ComRadioInformation> GetComRadiosForAirport(string icao)
        {
            List<ComRadioInformation> radios = new List<ComRadioInformation> ();
            string sqlString = "SELECT frequency, type, comname FROM comradios WHERE icao=@icao";

            SQLiteCommand cmd = new SQLiteCommand(sqlString, m_dbConnection);
            cmd.Parameters.AddWithValue("@icao", icao);
            SQLiteDataReader dbfound = cmd.ExecuteReader();

            while (dbfound.Read())
            {
                ComRadioInformation data = new ComRadioInformation();
                // A null argument is stored on each result as an empty string.
                data.icao = icao == null ? "" : icao;
                data.frequency = getDoubleField(dbfound, "frequency");
                data.type = getIntField(dbfound, "type");
                data.name = getStringField(dbfound, "comname");
                radios.Add(data);
            }
            dbfound.Close();

            return radios;
        }

        /// <summary>
        /// Finds the nearest airport that can serve as a hub. It must lie inside the distanceMiles
        /// box around refpos, have rwlength at least 1.5 times runwayLength, and have at least one
        /// parking spot. Only icao, latitude and longitude are filled on the result, and null is
        /// returned when nothing qualifies.
        /// </summary>
        public AirportInformation GetClosestHub(GeoLocation refpos, double distanceMiles, int runwayLength)
        {
            AirportInformation closest = null;
            double distSouth = GeoCalc.FindPointAtDistanceFrom(refpos, 180.0, distanceMiles).Latitude;
            double distNorth = GeoCalc.FindPointAtDistanceFrom(refpos, 0.0, distanceMiles).Latitude;
            // Swapping ensures the lower latitude is the >= bound and the higher one the <= bound,
            // whatever order the computed points come back in.
            if (distSouth > distNorth)
            {
                double tmp = distNorth;
                distNorth = distSouth;
                distSouth = tmp;
            }
            double distWest = GeoCalc.FindPointAtDistanceFrom(refpos, 270.0, distanceMiles).Longitude;
            double distEast = GeoCalc.FindPointAtDistanceFrom(refpos, 90.0, distanceMiles).Longitude;
            if (distWest > distEast)
            {
                double tmp = distWest;
                distWest = distEast;
                distEast = tmp;
            }

            // The runway-length factor is applied in SQL: a runwayLength of 6000 keeps airports
            // with rwlength of 9000 or more.
            string sqlString = "SELECT icao, latitude, longitude FROM airport WHERE latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorth, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEast, 10).ToString("F10", Definitions.Instance.culture) + " and rwlength >= 1.5 * " + runwayLength + " and numpark > 0";
            SQLiteDataReader dbfound = new SQLiteCommand(sqlString, m_dbConnection).ExecuteReader();

            double closestDist = 0.0;
            while (dbfound.Read())
            {
                // The row's coordinates are read here for the distance and read again when the row
                // becomes the current pick.
                GeoLocation pos = new GeoLocation(getDoubleField(dbfound, "latitude"), getDoubleField(dbfound, "longitude"));

                double dist = GeoCalc.distanceFeet(refpos, pos);

                // 0.0 means nothing has been chosen yet. After that, a row replaces the current
                // pick only when it is strictly closer, so ties keep the first row read.
                if (closestDist == 0.0 || dist < closestDist)
                {
                    closestDist = dist;
                    closest = new AirportInformation();
                    closest.icao = getStringField(dbfound, "icao");
                    closest.latitude = getDoubleField(dbfound, "latitude");
                    closest.longitude = getDoubleField(dbfound, "longitude");
                }
            }
            dbfound.Close();

            return closest;
        }

        /// <summary>
        /// Returns the nearest qualifying hub within a square ring around pos rather than a full
        /// box. The ring's inner edge lies distanceMiles - boxWidthMiles and its outer edge
        /// distanceMiles + boxWidthMiles from pos along each cardinal direction. For example, 100
        /// and 20 keep airports between 80 and 120 miles north, south, east or west. Filters match
        /// GetClosestHub, plus military = 1 when isMilitary is set.
        /// </summary>
        public AirportInformation GetHubInBox(GeoLocation pos, double distanceMiles, double boxWidthMiles, int runwayLength, bool isMilitary)
        {
            AirportInformation closest = null;
            // distSouth and distNorth both come from bearing 180, so after the swap they are the
            // lower and higher latitude limits of the band south of pos. The Center pair, from
            // bearing 0, bounds the band north of pos.
            double distSouth = GeoCalc.FindPointAtDistanceFrom(pos, 180.0, distanceMiles - boxWidthMiles).Latitude;
            double distNorth = GeoCalc.FindPointAtDistanceFrom(pos, 180.0, distanceMiles + boxWidthMiles).Latitude;
            if (distSouth > distNorth)
            {
                double tmp = distNorth;
                distNorth = distSouth;
                distSouth = tmp;
            }
            double distSouthCenter = GeoCalc.FindPointAtDistanceFrom(pos, 0.0, distanceMiles - boxWidthMiles).Latitude;
            double distNorthCenter = GeoCalc.FindPointAtDistanceFrom(pos, 0.0, distanceMiles + boxWidthMiles).Latitude;
            if (distSouthCenter > distNorthCenter)
            {
                double tmp = distNorthCenter;
                distNorthCenter = distSouthCenter;
                distSouthCenter = tmp;
            }
            // Likewise, distWest and distEast both come from bearing 270 and bound the western
            // longitude band. The Center pair, from bearing 90, bounds the eastern band.
            double distWest = GeoCalc.FindPointAtDistanceFrom(pos, 270.0, distanceMiles - boxWidthMiles).Longitude;
            double distEast = GeoCalc.FindPointAtDistanceFrom(pos, 270.0, distanceMiles + boxWidthMiles).Longitude;
            if (distWest > distEast)
            {
                double tmp = distEast;
                distEast = distWest;
                distWest = tmp;
            }
            double distWestCenter = GeoCalc.FindPointAtDistanceFrom(pos, 90.0, distanceMiles - boxWidthMiles).Longitude;
            double distEastCenter = GeoCalc.FindPointAtDistanceFrom(pos, 90.0, distanceMiles + boxWidthMiles).Longitude;
            if (distWestCenter > distEastCenter)
            {
                double tmp = distEastCenter;
                distEastCenter = distWestCenter;
                distWestCenter = tmp;
            }

            // Four rectangles are OR'd together. Two are the southern and northern bands, each
            // spanning the full outer width from distWest to distEastCenter. The other two are the
            // western and eastern bands, each spanning the full outer height from distSouth to
            // distNorthCenter. Together they form the ring.
            string sqlString = "SELECT icao, latitude, longitude, military FROM airport WHERE rwlength >= 1.5 * " + runwayLength + " and numpark > 0 " + (isMilitary ? "and military = 1 " : "") + "and ((latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorth, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEastCenter, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(distSouthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEastCenter, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEast, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWestCenter, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEastCenter, 10).ToString("F10", Definitions.Instance.culture) + "))";
            SQLiteDataReader dbfound = new SQLiteCommand(sqlString, m_dbConnection).ExecuteReader();

            double closestDist = 0.0;
            while (dbfound.Read())
            {
                GeoLocation qpos = new GeoLocation(getDoubleField(dbfound, "latitude"), getDoubleField(dbfound, "longitude"));

                double dist = GeoCalc.distanceFeet(pos, qpos);

                // Uses the same nearest-wins loop as GetClosestHub, with distances measured from
                // pos.
                if (closestDist == 0.0 || dist < closestDist)
                {
                    closestDist = dist;
                    closest = new AirportInformation();
                    closest.icao = getStringField(dbfound, "icao");
                    closest.latitude = getDoubleField(dbfound, "latitude");
                    closest.longitude = getDoubleField(dbfound, "longitude");
                }
            }
            dbfound.Close();

            return closest;
        }

        /// <summary>
        /// Uses the same ring and filters as GetHubInBox, but collects every qualifying airport and
        /// picks one at random instead of the nearest. It returns null when the ring holds none.
        /// </summary>
        public AirportInformation GetRandomHubInBox(GeoLocation pos, double distanceMiles, double boxWidthMiles, int runwayLength, bool isMilitary)
        {
            List<AirportInformation> candidates = new List<AirportInformation>();
            double distSouth = GeoCalc.FindPointAtDistanceFrom(pos, 180.0, distanceMiles - boxWidthMiles).Latitude;
            double distNorth = GeoCalc.FindPointAtDistanceFrom(pos, 180.0, distanceMiles + boxWidthMiles).Latitude;
            if (distSouth > distNorth)
            {
                double tmp = distNorth;
                distNorth = distSouth;
                distSouth = tmp;
            }
            double distSouthCenter = GeoCalc.FindPointAtDistanceFrom(pos, 0.0, distanceMiles - boxWidthMiles).Latitude;
            double distNorthCenter = GeoCalc.FindPointAtDistanceFrom(pos, 0.0, distanceMiles + boxWidthMiles).Latitude;
            if (distSouthCenter > distNorthCenter)
            {
                double tmp = distNorthCenter;
                distNorthCenter = distSouthCenter;
                distSouthCenter = tmp;
            }
            double distWest = GeoCalc.FindPointAtDistanceFrom(pos, 270.0, distanceMiles - boxWidthMiles).Longitude;
            double distEast = GeoCalc.FindPointAtDistanceFrom(pos, 270.0, distanceMiles + boxWidthMiles).Longitude;
            if (distWest > distEast)
            {
                double tmp = distEast;
                distEast = distWest;
                distWest = tmp;
            }
            double distWestCenter = GeoCalc.FindPointAtDistanceFrom(pos, 90.0, distanceMiles - boxWidthMiles).Longitude;
            double distEastCenter = GeoCalc.FindPointAtDistanceFrom(pos, 90.0, distanceMiles + boxWidthMiles).Longitude;
            if (distWestCenter > distEastCenter)
            {
                double tmp = distEastCenter;
                distEastCenter = distWestCenter;
                distWestCenter = tmp;
            }

            string sqlString = "SELECT icao, latitude, longitude, military FROM airport WHERE rwlength >= 1.5 * " + runwayLength + " and numpark > 0 " + (isMilitary ? "and military = 1 " : "") + "and ((latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorth, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEastCenter, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(distSouthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEastCenter, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEast, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWestCenter, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEastCenter, 10).ToString("F10", Definitions.Instance.culture) + "))";
            SQLiteDataReader dbfound = new SQLiteCommand(sqlString, m_dbConnection).ExecuteReader();

            while (dbfound.Read())
            {
                AirportInformation entry = new AirportInformation();
                entry.icao = getStringField(dbfound, "icao");
                entry.latitude = getDoubleField(dbfound, "latitude");
                entry.longitude = getDoubleField(dbfound, "longitude");
                candidates.Add(entry);
            }
            dbfound.Close();
            // rnd.Next(0, Count) returns an index from 0 to Count - 1, so with 5 candidates each
            // of indexes 0 to 4 has an equal chance.
            if (candidates.Count > 0)
                return candidates[rnd.Next(0, candidates.Count)];
            else
                return null;
        }

        /// <summary>
        /// Picks a random civil airfield in the same ring shape: military must be 0 and numpark
        /// must be from 1 to 19, with no runway-length test. Unlike the hub pickers, altitude is
        /// also filled on the result.
        /// </summary>
        public AirportInformation GetRandomGAAirfieldInBox(GeoLocation pos, double distanceMiles, double boxWidthMiles)
        {
            List<AirportInformation> candidates = new List<AirportInformation>();
            double distSouth = GeoCalc.FindPointAtDistanceFrom(pos, 180.0, distanceMiles - boxWidthMiles).Latitude;
            double distNorth = GeoCalc.FindPointAtDistanceFrom(pos, 180.0, distanceMiles + boxWidthMiles).Latitude;
            if (distSouth > distNorth)
            {
                double tmp = distNorth;
                distNorth = distSouth;
                distSouth = tmp;
            }
            double distSouthCenter = GeoCalc.FindPointAtDistanceFrom(pos, 0.0, distanceMiles - boxWidthMiles).Latitude;
            double distNorthCenter = GeoCalc.FindPointAtDistanceFrom(pos, 0.0, distanceMiles + boxWidthMiles).Latitude;
            if (distSouthCenter > distNorthCenter)
            {
                double tmp = distNorthCenter;
                distNorthCenter = distSouthCenter;
                distSouthCenter = tmp;
            }
            double distWest = GeoCalc.FindPointAtDistanceFrom(pos, 270.0, distanceMiles - boxWidthMiles).Longitude;
            double distEast = GeoCalc.FindPointAtDistanceFrom(pos, 270.0, distanceMiles + boxWidthMiles).Longitude;
            if (distWest > distEast)
            {
                double tmp = distEast;
                distEast = distWest;
                distWest = tmp;
            }
            double distWestCenter = GeoCalc.FindPointAtDistanceFrom(pos, 90.0, distanceMiles - boxWidthMiles).Longitude;
            double distEastCenter = GeoCalc.FindPointAtDistanceFrom(pos, 90.0, distanceMiles + boxWidthMiles).Longitude;
            if (distWestCenter > distEastCenter)
            {
                double tmp = distEastCenter;
                distEastCenter = distWestCenter;
                distWestCenter = tmp;
            }

            // numpark < 20 excludes larger airports, so an airport with 20 or more parking spots
            // is never returned here.
            string sqlString = "SELECT icao, latitude, longitude, altitude, military FROM airport WHERE military = 0 and numpark > 0 and numpark < 20 and ((latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorth, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEastCenter, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(distSouthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEastCenter, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEast, 10).ToString("F10", Definitions.Instance.culture) + ") or (latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWestCenter, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEastCenter, 10).ToString("F10", Definitions.Instance.culture) + "))";
            SQLiteDataReader dbfound = new SQLiteCommand(sqlString, m_dbConnection).ExecuteReader();

            while (dbfound.Read())
            {
                AirportInformation entry = new AirportInformation();
                entry.icao = getStringField(dbfound, "icao");
                entry.latitude = getDoubleField(dbfound, "latitude");
                entry.longitude = getDoubleField(dbfound, "longitude");
                entry.altitude = getDoubleField(dbfound, "altitude");
                candidates.Add(entry);
            }
            dbfound.Close();
            if (candidates.Count > 0)
                return candidates[rnd.Next(0, candidates.Count)];
            else
                return null;
        }

        /// <summary>
        /// Picks a random helipad in the ring and returns it as a GateInformation with icao,
        /// position, altitude and heading. The join with airport on icao drops helipads whose icao
        /// has no airport row. A helipad appears once per matching airport row, so duplicate
        /// airport rows raise its chance of being picked.
        /// </summary>
        public GateInformation GetRandomHelipadInBox(GeoLocation pos, double distanceMiles, double boxWidthMiles, bool military)
        {
            List<GateInformation> candidates = new List<GateInformation>();
            double distSouth = GeoCalc.FindPointAtDistanceFrom(pos, 180.0, distanceMiles - boxWidthMiles).Latitude;
            double distNorth = GeoCalc.FindPointAtDistanceFrom(pos, 180.0, distanceMiles + boxWidthMiles).Latitude;
            if (distSouth > distNorth)
            {
                double tmp = distNorth;
                distNorth = distSouth;
                distSouth = tmp;
            }
            double distSouthCenter = GeoCalc.FindPointAtDistanceFrom(pos, 0.0, distanceMiles - boxWidthMiles).Latitude;
            double distNorthCenter = GeoCalc.FindPointAtDistanceFrom(pos, 0.0, distanceMiles + boxWidthMiles).Latitude;
            if (distSouthCenter > distNorthCenter)
            {
                double tmp = distNorthCenter;
                distNorthCenter = distSouthCenter;
                distSouthCenter = tmp;
            }
            double distWest = GeoCalc.FindPointAtDistanceFrom(pos, 270.0, distanceMiles - boxWidthMiles).Longitude;
            double distEast = GeoCalc.FindPointAtDistanceFrom(pos, 270.0, distanceMiles + boxWidthMiles).Longitude;
            if (distWest > distEast)
            {
                double tmp = distEast;
                distEast = distWest;
                distWest = tmp;
            }
            double distWestCenter = GeoCalc.FindPointAtDistanceFrom(pos, 90.0, distanceMiles - boxWidthMiles).Longitude;
            double distEastCenter = GeoCalc.FindPointAtDistanceFrom(pos, 90.0, distanceMiles + boxWidthMiles).Longitude;
            if (distWestCenter > distEastCenter)
            {
                double tmp = distEastCenter;
                distEastCenter = distWestCenter;
                distWestCenter = tmp;
            }

            // The unqualified military column exists only in airport. With military set, only
            // helipads at airports flagged military = 1 remain.
            string sqlString = "SELECT h.icao, h.latitude, h.longitude, h.altitude, h.heading FROM helipad h, airport a WHERE h.icao = a.icao " + (military ? "and military = 1 and (" : "and (") + "(h.latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and h.latitude <= " + Math.Round(distNorth, 10).ToString("F10", Definitions.Instance.culture) + " and h.longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and h.longitude <= " + Math.Round(distEastCenter, 10).ToString("F10", Definitions.Instance.culture) + ") or (h.latitude >= " + Math.Round(distSouthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and h.latitude <= " + Math.Round(distNorthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and h.longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and h.longitude <= " + Math.Round(distEastCenter, 10).ToString("F10", Definitions.Instance.culture) + ") or (h.latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and h.latitude <= " + Math.Round(distNorthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and h.longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and h.longitude <= " + Math.Round(distEast, 10).ToString("F10", Definitions.Instance.culture) + ") or (h.latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and h.latitude <= " + Math.Round(distNorthCenter, 10).ToString("F10", Definitions.Instance.culture) + " and h.longitude >= " + Math.Round(distWestCenter, 10).ToString("F10", Definitions.Instance.culture) + " and h.longitude <= " + Math.Round(distEastCenter, 10).ToString("F10", Definitions.Instance.culture) + "))";
            SQLiteDataReader dbfound = new SQLiteCommand(sqlString, m_dbConnection).ExecuteReader();

            while (dbfound.Read())
            {
                GateInformation entry = new GateInformation();
                entry.icao = getStringField(dbfound, "icao");
                entry.latitude = getDoubleField(dbfound, "latitude");
                entry.longitude = getDoubleField(dbfound, "longitude");
                entry.altitude = getDoubleField(dbfound, "altitude");
                entry.heading = getDoubleField(dbfound, "heading");
                candidates.Add(entry);
            }
            dbfound.Close();
            if (candidates.Count > 0)
                return candidates[rnd.Next(0, candidates.Count)];
            else
                return null;
        }

        /// <summary>
        /// Returns the icao codes of airports inside the distanceMiles box around refpos, ordered
        /// by DistSort's own comparison. No distance cutoff follows the SQL, so box corners are
        /// included: with 50 miles, an airport about 70.7 miles away on a diagonal can still be
        /// listed.
        /// </summary>
        public List<string> GetAirportsInRange(GeoLocation refpos, double distanceMiles)
        {
            List<DistSort> all = new List<DistSort>();
            double distSouth = GeoCalc.FindPointAtDistanceFrom(refpos, 180.0, distanceMiles).Latitude;
            double distNorth = GeoCalc.FindPointAtDistanceFrom(refpos, 0.0, distanceMiles).Latitude;
            if (distSouth > distNorth)
            {
                double tmp = distNorth;
                distNorth = distSouth;
                distSouth = tmp;
            }
            double distWest = GeoCalc.FindPointAtDistanceFrom(refpos, 270.0, distanceMiles).Longitude;
            double distEast = GeoCalc.FindPointAtDistanceFrom(refpos, 90.0, distanceMiles).Longitude;
            if (distWest > distEast)
            {
                double tmp = distEast;
                distEast = distWest;
                distWest = tmp;
            }

            // DISTINCT applies to the whole selected row, not just icao, so one icao stored with
            // two different positions is listed twice.
            string sqlString = "SELECT distinct(icao), latitude, longitude FROM airport WHERE latitude >= " + Math.Round(distSouth, 10).ToString("F10", Definitions.Instance.culture) + " and latitude <= " + Math.Round(distNorth, 10).ToString("F10", Definitions.Instance.culture) + " and longitude >= " + Math.Round(distWest, 10).ToString("F10", Definitions.Instance.culture) + " and longitude <= " + Math.Round(distEast, 10).ToString("F10", Definitions.Instance.culture);
            SQLiteDataReader dbfound = new SQLiteCommand(sqlString, m_dbConnection).ExecuteReader();

            while (dbfound.Read())
            {
                GeoLocation pos = new GeoLocation(getDoubleField(dbfound, "latitude"), getDoubleField(dbfound, "longitude"));
                DistSort dataSort = new DistSort();


                dataSort.item = getStringField(dbfound, "icao");
                dataSort.distance = GeoCalc.distanceFeet(refpos, pos);
                all.Add(dataSort);
            }
            dbfound.Close();
            // Sorting relies on DistSort's own comparison; each element carries the icao together
            // with its distance in feet from refpos.
            all.Sort();
            List<string> closest = new List<string>();
            foreach (DistSort asort in all)
            {
                closest.Add(asort.item.ToString());
            }

            return closest;
        }

        /// <summary>
        /// Returns each runway end for icao as a GeoLocation, with the heading and with rwid as
        /// Description. Invalid icao values give an empty list. Any exception is swallowed, and
        /// rows added before it are still returned. Unlike GetRunwayPoints, rows are not filtered
        /// on RwId and icao is not upper-cased.
        /// </summary>
        public List<GeoLocation> GetRunwayPointsForAirport(string icao)
        {
            List<GeoLocation> ends = new List<GeoLocation>() { };
            try
            {

                if (icao != null && icao.Length > 0 && !icao.Equals("\0\0\0"))
                {
                    string sqlString = "SELECT latitude, longitude, heading, rwid FROM runway WHERE icao=@icao";

                    SQLiteCommand cmd = new SQLiteCommand(sqlString, m_dbConnection);
                    cmd.Parameters.AddWithValue("@icao", icao);
                    SQLiteDataReader dbfound = cmd.ExecuteReader();

                    while (dbfound.Read())
                    {
                        GeoLocation pos = new GeoLocation(getDoubleField(dbfound, "latitude"), getDoubleField(dbfound, "longitude"));
                        pos.Heading = getDoubleField(dbfound, "heading");
                        pos.Description = getStringField(dbfound, "rwid");
                        ends.Add(pos);
                    }
                    dbfound.Close();
                }
            }
            catch
            {

            }
            return ends;
        }

        /// <summary>
        /// Returns taxi points with index, position, flag and type, but icao is not set on them.
        /// Input checks and exception handling match GetRunwayPointsForAirport.
        /// </summary>
        public List<TaxiPointInformation> GetTaxiwayPointsForAirport(string icao)
        {
            List<TaxiPointInformation> points = new List<TaxiPointInformation>() { };
            try
            {

                if (icao != null && icao.Length > 0 && !icao.Equals("\0\0\0"))
                {
                    string sqlString = "SELECT tindex, latitude, longitude, flag, type FROM taxiwaypoint WHERE icao=@icao";

                    SQLiteCommand cmd = new SQLiteCommand(sqlString, m_dbConnection);
                    cmd.Parameters.AddWithValue("@icao", icao);
                    SQLiteDataReader dbfound = cmd.ExecuteReader();

                    while (dbfound.Read())
                    {
                        TaxiPointInformation point = new TaxiPointInformation();
                        point.index = getIntField(dbfound, "tindex");
                        point.latitude = getDoubleField(dbfound, "latitude");
                        point.longitude = getDoubleField(dbfound, "longitude");
                        point.flag = getIntField(dbfound, "flag");
                        point.type = getIntField(dbfound, "type");
                        points.Add(point);
                    }
                    dbfound.Close();
                }
            }
            catch
            {

            }
            return points;
        }

        /// <summary>
        /// Returns the gates for icao, but parkingtype is not read back and icao is not set.
        /// Heading, radius and tee values come back as whole numbers because AddGateinformation
        /// rounded them.
        /// </summary>
        public List<GateInformation> GetGatesForAirport(string icao)
        {
            List<GateInformation> gates = new List<GateInformation>() { };
            try
            {

                if (icao != null && icao.Length > 0 && !icao.Equals("\0\0\0"))
                {
                    string sqlString = "SELECT tindex, latitude, longitude, radius, heading, tee1, tee2, tee3, tee4, descriptor, codes FROM gate WHERE icao=@icao";

                    SQLiteCommand cmd = new SQLiteCommand(sqlString, m_dbConnection);
                    cmd.Parameters.AddWithValue("@icao", icao);
                    SQLiteDataReader dbfound = cmd.ExecuteReader();

                    while (dbfound.Read())
                    {
                        GateInformation gate = new GateInformation();
                        gate.index = getIntField(dbfound, "tindex");
                        gate.latitude = getDoubleField(dbfound, "latitude");
                        gate.longitude = getDoubleField(dbfound, "longitude");
                        gate.radius = getDoubleField(dbfound, "radius");
                        gate.heading = getDoubleField(dbfound, "heading");
                        gate.teeOffset_1 = getDoubleField(dbfound, "tee1");
                        gate.teeOffset_2 = getDoubleField(dbfound, "tee2");
                        gate.teeOffset_3 = getDoubleField(dbfound, "tee3");
                        gate.teeOffset_4 = getDoubleField(dbfound, "tee4");
                        gate.description = getStringField(dbfound, "descriptor");
                        gate.airlineCodes = getStringField(dbfound, "codes");
                        gates.Add(gate);
                    }
                    dbfound.Close();
                }
            }
            catch
            {

            }
            return gates;
        }

        /// <summary>
        /// Returns helipads as GateInformation objects that hold only position, altitude and
        /// heading.
        /// </summary>
        public List<GateInformation> GetHelipadsForAirport(string icao)
        {
            List<GateInformation> pads = new List<GateInformation>() { };
            try
            {

                if (icao != null && icao.Length > 0 && !icao.Equals("\0\0\0"))
                {
                    string sqlString = "SELECT latitude, longitude, altitude, heading FROM helipad WHERE icao=@icao";

                    SQLiteCommand cmd = new SQLiteCommand(sqlString, m_dbConnection);
                    cmd.Parameters.AddWithValue("@icao", icao);
                    SQLiteDataReader dbfound = cmd.ExecuteReader();

                    while (dbfound.Read())
                    {
                        GateInformation pad = new GateInformation();
                        pad.latitude = getDoubleField(dbfound, "latitude");
                        pad.longitude = getDoubleField(dbfound, "longitude");
                        pad.altitude = getDoubleField(dbfound, "altitude");
                        pad.heading = getDoubleField(dbfound, "heading");
                        pads.Add(pad);
                    }
                    dbfound.Close();
                }
            }
            catch
            {

            }
            return pads;
        }

        /// <summary>
        /// Returns taxiway links with source and target indexes, type and name. rwnum is not copied
        /// onto the link; it is read only to name runway links.
        /// </summary>
        public List<TaxiLinkInformation> GetTaxiwayLinksForAirport(string icao)
        {
            List<TaxiLinkInformation> links = new List<TaxiLinkInformation>() { };
            try
            {

                if (icao != null && icao.Length > 0 && !icao.Equals("\0\0\0"))
                {
                    string sqlString = "SELECT sindex, tindex, type, rwnum, taxiwayname FROM taxiwayLink WHERE icao=@icao";

                    SQLiteCommand cmd = new SQLiteCommand(sqlString, m_dbConnection);
                    cmd.Parameters.AddWithValue("@icao", icao);
                    SQLiteDataReader dbfound = cmd.ExecuteReader();

                    while (dbfound.Read())
                    {
                        TaxiLinkInformation link = new TaxiLinkInformation();
                        link.sourceindex = getIntField(dbfound, "sindex");
                        link.targetindex = getIntField(dbfound, "tindex");
                        link.type = getIntField(dbfound, "type");
                        link.taxiWayName = getStringField(dbfound, "taxiwayname");
                        // A RUNWAY-type link with an empty name and rwnum 9 is returned with
                        // taxiWayName "9". A non-empty name is kept as stored.
                        if (link.type == (int)EdgeTypeEnum.RUNWAY)
                        {
                            if (link.taxiWayName == null || link.taxiWayName.Length == 0)
                            {
                                // No taxiway name so it's part of a runway
                                link.taxiWayName = "" + getIntField(dbfound, "rwnum");
                            }
                        }
                        links.Add(link);
                    }
                    dbfound.Close();
                }
            }
            catch
            {

            }
            return links;
        }

    }
}
