/*
 * Fills the airport and routing databases from the simulator's scenery library, shown as a
 * progress dialog. When the dialog is shown, a background worker calls ScanSceneryLibrary, which
 * finds the scenery areas and hands them to ScanSceneries. ScanSceneries lists the BGL files of
 * each active area, then parses them inside one database transaction, passing airport records to
 * AddAirport and waypoint records to AddWaypoint. Sets shared across all files keep the first
 * airport, waypoint or airway segment found and skip later copies. Progress travels from the
 * worker to the dialog through ReportProgress, and the scanning flag blocks closing until the
 * worker completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BellaRia.Bgl;

namespace BellaRia.Database
{
    /// <summary>
    /// Dialog that scans the simulator's scenery library (scenery.cfg, add-ons.cfg, add-on.xml)
    /// into the airport database: airports, runway ends, parkings, taxi points and links,
    /// helipads, COM frequencies, and the waypoints and airways for routing. Runs when opened
    /// and shows its progress; Close is enabled once the scan is done.
    /// </summary>
    public class SceneryScanner : Form
    {
        /// <summary>
        /// Shared settings object; it supplies both database handlers and the log used by the scan.
        /// </summary>
        private Definitions profile = Definitions.Instance;
        private Label lStatus;
        private Label lFile;
        private ProgressBar pbScan;
        private Button bClose;
        private BackgroundWorker worker;
        /// <summary>
        /// Set true in Shown before the worker starts and false in RunWorkerCompleted, so
        /// FormClosing refuses to close for the whole run.
        /// </summary>
        private bool scanning;

        public SceneryScanner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WorkerReportsProgress must stay true, because ReportProgress throws
        /// InvalidOperationException without it. Close stays disabled until the scan ends and then
        /// closes the dialog with DialogResult.OK.
        /// </summary>
        private void InitializeComponent()
        {
            lStatus = new Label();
            lFile = new Label();
            pbScan = new ProgressBar();
            bClose = new Button();
            worker = new BackgroundWorker();
            SuspendLayout();

            lStatus.Location = new Point(12, 12);
            lStatus.Size = new Size(456, 20);
            lStatus.Text = "Scanning the scenery library...";

            lFile.Location = new Point(12, 36);
            lFile.Size = new Size(456, 20);
            lFile.AutoEllipsis = true;

            pbScan.Location = new Point(12, 62);
            pbScan.Size = new Size(456, 22);
            pbScan.Minimum = 0;
            pbScan.Maximum = 100;

            bClose.Location = new Point(393, 96);
            bClose.Size = new Size(75, 25);
            bClose.Text = "Close";
            bClose.Enabled = false;
            bClose.DialogResult = DialogResult.OK;

            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            ClientSize = new Size(480, 133);
            Controls.Add(lStatus);
            Controls.Add(lFile);
            Controls.Add(pbScan);
            Controls.Add(bClose);
            AcceptButton = bClose;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = "Scenery library scan";
            Shown += new EventHandler(SceneryScanner_Shown);
            FormClosing += new FormClosingEventHandler(SceneryScanner_FormClosing);
            ResumeLayout(false);
        }

        private void SceneryScanner_Shown(object sender, EventArgs e)
        {
            // Setting the flag before starting the worker means an immediate close attempt is
            // already refused.
            scanning = true;
            worker.RunWorkerAsync();
        }

        private void SceneryScanner_FormClosing(object sender, FormClosingEventArgs e)
        {
            // the database is written inside one transaction until the scan ends
            if (scanning) e.Cancel = true;
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so progress goes through ReportProgress rather than
            // touching controls. An exception thrown here comes back as e.Error in
            // RunWorkerCompleted, and the airport count comes back as e.Result.
            e.Result = ScanSceneryLibrary(profile.rwDB, profile.routeDB,
                (percent, text) => worker.ReportProgress(percent, text));
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressBar.Value throws outside 0..100, so the reported percent is clamped first.
            pbScan.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            // The user state is the "area: file" text; any value that is not a string clears the
            // label.
            lFile.Text = e.UserState as string;
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clearing the flag lets FormClosing accept the next close.
            scanning = false;
            pbScan.Value = 100;
            if (e.Error != null)
            {
                profile.logIt("Scenery scan failed: " + e.Error.Message);
                lStatus.Text = "Scan failed: " + e.Error.Message;
            }
            else
            {
                // Result is read only when Error is null, because reading it after a failure
                // throws.
                lStatus.Text = "Scan finished: " + e.Result + " airports stored.";
            }
            lFile.Text = "";
            bClose.Enabled = true;
        }

        /// <summary>
        /// Reads the scenery configuration of the installed simulator and scans every active
        /// area into the databases (see ScanSceneries). Returns the number of airports stored.
        /// </summary>
        /// <param name="progress">called with percent done and the file in work; may be null</param>
        public static int ScanSceneryLibrary(RunwayInformationDbHandler rwDB, RoutingDbHandler routeDB, Action<int, string> progress)
        {
            SceneryFinder finder = new SceneryFinder();
            finder.ReadSceneryCfgs();
            // A missing installation is only logged; the scan still runs over whatever sections
            // were read, with a null simulator folder.
            if (finder.PathToSimulator == null) Definitions.Instance.logIt("Scenery scan: no simulator installation found");
            return ScanSceneries(finder.sections, finder.PathToSimulator, rwDB, routeDB, progress);
        }

        /// <summary>
        /// Replaces the database contents with the BGL files of the active areas whose path holds
        /// BGL files, in one transaction. Areas come topmost layer first: the first airport found
        /// for an ICAO wins, later ones are skipped. A file that cannot be read is logged and
        /// skipped. Returns the number of airports stored.
        /// </summary>
        /// <param name="areas">scenery areas, topmost layer first (SceneryFinder.sections)</param>
        /// <param name="simDirectory">simulator folder, base of relative area paths</param>
        /// <param name="routeDB">waypoint and airway tables, not written when null</param>
        /// <param name="progress">called with percent done and the file in work; may be null</param>
        public static int ScanSceneries(List<SceneryElement> areas, string simDirectory, RunwayInformationDbHandler rwDB, RoutingDbHandler routeDB, Action<int, string> progress)
        {
            // collect the files first to show the progress
            List<KeyValuePair<SceneryElement, FileInfo>> files = new List<KeyValuePair<SceneryElement, FileInfo>>();
            foreach (SceneryElement area in areas)
            {
                // Inactive areas and areas whose path fails IsSceneryPathOK add no files.
                if (!area.Active || !area.IsSceneryPathOK(simDirectory)) continue;
                List<FileInfo> areaFiles = new List<FileInfo>();
                DirectoryInfo di = new DirectoryInfo(area.sceneryPath);
                // BGL files come from a subfolder named "scenery" (matched case-insensitively) and
                // from the area folder itself.
                foreach (DirectoryInfo d in di.GetDirectories())
                    if (d.Name.ToLower().Equals("scenery")) areaFiles.AddRange(d.GetFiles("*.bgl"));
                areaFiles.AddRange(di.GetFiles("*.bgl"));
                // Sorting by name mixes both folders, so within an area the files are read in name
                // order, not folder order.
                areaFiles.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
                // The area's file count and size are recomputed on each scan; the size is in MiB
                // (1048576 bytes).
                area.numFiles = areaFiles.Count;
                area.sizeMbyte = 0;
                foreach (FileInfo fi in areaFiles)
                {
                    area.sizeMbyte += fi.Length / 1048576d;
                    files.Add(new KeyValuePair<SceneryElement, FileInfo>(area, fi));
                }
            }

            // The keys are the ICAO in upper case, ident|region and airway|from|to. The sets live
            // across all files, so the topmost area wins.
            HashSet<string> airportsDone = new HashSet<string>();
            HashSet<string> waypointsDone = new HashSet<string>();
            HashSet<string> segmentsDone = new HashSet<string>();

            rwDB.ClearDatabase();
            rwDB.BeginTransaction();
            try
            {
                // Being inside the try means the commit in finally still runs if clearing the
                // routes throws.
                if (routeDB != null) routeDB.ClearRoutes();
                for (int i = 0; i < files.Count; i++)
                {
                    FileInfo fi = files[i].Value;
                    // Integer percent: file 3 of 8 gives 100*3/8 = 37. Count is at least 1 inside
                    // the loop; with no files only the final 100 is reported.
                    if (progress != null) progress(100 * i / files.Count, files[i].Key.Title + ": " + fi.Name);
                    try
                    {
                        Header header;
                        using (FileStream fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // The whole file is parsed into the Header while the stream is open;
                            // the stream is closed before the sections are walked.
                            header = new Header(fs);
                        }
                        foreach (Section section in header.sections)
                        {
                            foreach (SubSectionData data in section.subSections)
                            {
                                AirportSubSection airport = data as AirportSubSection;
                                // A blank ICAO is skipped without entering the set. Add returns
                                // false for an ICAO already stored, which skips the later copy.
                                if (airport != null && airport.icao != null && airport.icao.Trim().Length > 0
                                    && airportsDone.Add(airport.icao.Trim().ToUpper()))
                                {
                                    AddAirport(rwDB, airport);
                                }
                                // Each subsection is tested for both kinds, and at most one cast
                                // succeeds.
                                WayPointSubSection wp = data as WayPointSubSection;
                                if (wp != null && routeDB != null)
                                {
                                    AddWaypoint(routeDB, wp, waypointsDone, segmentsDone);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rows already written from this file stay in the transaction. An airport
                        // whose AddAirport threw part-way keeps its partial rows and stays in
                        // airportsDone.
                        Definitions.Instance.logIt("Scenery scan: error in " + fi.FullName + ": " + ex.Message);
                    }
                }
            }
            finally
            {
                // The commit runs even when an exception leaves the loop; that exception then
                // reaches DoWork and shows up as e.Error.
                rwDB.CommitTransaction();
            }
            if (progress != null) progress(100, "");
            Definitions.Instance.logIt("Scenery scan: " + airportsDone.Count + " airports from " + files.Count + " files");
            // Counts every ICAO put in the set, including one whose rows failed part-way.
            return airportsDone.Count;
        }

        /// <summary>
        /// Writes the rows of one airport: airport, both ends of each runway (lengths in feet),
        /// parkings, taxi points and paths, helipads and COM frequencies.
        /// </summary>
        private static void AddAirport(RunwayInformationDbHandler rwDB, AirportSubSection airport)
        {
            // The same normalisation as the duplicate key, so stored rows match it.
            string icao = airport.icao.Trim().ToUpper();

            AirportInformation ai = new AirportInformation();
            ai.icao = icao;
            ai.latitude = airport.latitude;
            ai.longitude = airport.longitude;
            ai.altitude = airport.altitude;
            double longest = 0;
            foreach (RunwaySubSection rw in airport.runways)
                if (rw.length > longest) longest = rw.length;
            // Runway lengths are in metres; the longest is converted to whole feet, and an airport
            // without runways gets 0.
            ai.rwlength = (int)Math.Round(longest * Definitions.MetersInFeet);
            ai.numpark = airport.GetNumberOfParkings();
            bool hasCivil = false;
            bool hasMilitary = false;
            foreach (ParkingSubSection ps in airport.parkings)
                foreach (TaxiwayParking p in ps.parkings)
                {
                    if (p.IsMilitary) hasMilitary = true; else hasCivil = true;
                }
            ai.military = hasMilitary;
            // Civilian is true when any parking is non-military or none is military. With only
            // military parkings it is military only; with no parkings it is civilian only.
            ai.civillian = hasCivil || !hasMilitary;
            ai.slopedRunway = false;
            rwDB.AddAirport(ai);

            foreach (RunwaySubSection rw in airport.runways)
            {
                // Two rows per runway; AddRunwayEnd gives both ends the primary label.
                AddRunwayEnd(rwDB, icao, rw, rw.PrimaryEnd, rw.primaryNumber);
                AddRunwayEnd(rwDB, icao, rw, rw.SecondaryEnd, rw.secondaryNumber);
            }

            foreach (ParkingSubSection ps in airport.parkings)
            {
                foreach (TaxiwayParking p in ps.parkings)
                {
                    GateInformation gate = new GateInformation();
                    gate.icao = icao;
                    gate.index = p.index;
                    gate.latitude = p.latitude;
                    gate.longitude = p.longitude;
                    gate.altitude = p.altitude;
                    gate.heading = p.heading;
                    gate.radius = p.radius;
                    gate.teeOffset_1 = p.teeOffset1;
                    gate.teeOffset_2 = p.teeOffset2;
                    gate.teeOffset_3 = p.teeOffset3;
                    gate.teeOffset_4 = p.teeOffset4;
                    gate.description = p.Descriptor;
                    gate.airlineCodes = p.AirlineCodes;
                    gate.parkingType = p.TypeStr;
                    rwDB.AddGateinformation(gate);
                }
            }

            foreach (TaxiwayPointSubSection tps in airport.taxiPoints)
            {
                foreach (TaxiwayPoint p in tps.points)
                {
                    TaxiPointInformation tp = new TaxiPointInformation();
                    tp.icao = icao;
                    tp.index = p.index;
                    tp.latitude = p.latitude;
                    tp.longitude = p.longitude;
                    tp.flag = p.flag;
                    tp.type = p.type;
                    rwDB.AddTaxiPoint(tp);
                }
            }

            foreach (TaxiwayPathSubSection tps in airport.taxiPaths)
            {
                foreach (TaxiwayPath p in tps.paths)
                {
                    TaxiLinkInformation tl = new TaxiLinkInformation();
                    tl.icao = icao;
                    tl.sourceindex = p.startIndex;
                    tl.targetindex = p.endIndex;
                    tl.type = p.type;
                    tl.rwnum = p.runwayNumber;
                    // runway paths carry the runway number instead of a name
                    tl.taxiWayName = "";
                    // Only a non-runway path with a name index inside the name list gets a taxiway
                    // name; all others keep "".
                    if (p.type != (int)EdgeTypeEnum.RUNWAY && airport.taxiNames != null && p.nameIndex < airport.taxiNames.names.Count)
                        tl.taxiWayName = airport.taxiNames.names[p.nameIndex];
                    rwDB.AddTaxiLink(tl);
                }
            }

            foreach (HelipadSubSection h in airport.helipads)
            {
                HelipadInformation hi = new HelipadInformation();
                hi.icao = icao;
                hi.latitude = h.location.Latitude;
                hi.longitude = h.location.Longitude;
                hi.altitude = h.location.Altitude;
                hi.heading = h.heading;
                rwDB.AddHelipad(hi);
            }

            foreach (ComSubSection c in airport.comFreqs)
            {
                ComRadioInformation com = new ComRadioInformation();
                com.icao = icao;
                com.frequency = c.frequency;
                com.type = c.type;
                com.name = c.name;
                rwDB.AddComRadio(com);
            }
        }

        /// <summary>
        /// One runway end; both ends share the runway's primary label as rwid.
        /// </summary>
        private static void AddRunwayEnd(RunwayInformationDbHandler rwDB, string icao, RunwaySubSection rw, GeoLocation end, int number)
        {
            RunwayInformation ri = new RunwayInformation();
            ri.icao = icao;
            ri.latitude = end.Latitude;
            ri.longitude = end.Longitude;
            ri.altitude = end.Altitude;
            ri.heading = end.Heading;
            // Length and width are converted from metres to feet.
            ri.length = rw.length * Definitions.MetersInFeet;
            ri.width = rw.width * Definitions.MetersInFeet;
            ri.rwnum = number;
            // Both ends store the primary label, and RunwayInformation.RwId derives each end's own
            // label from rwnum. For example, with primary "09L" and end number 27, it gives "27R".
            ri.rwid = rw.PrimaryLabel;
            rwDB.AddRunway(ri);
        }

        /// <summary>
        /// Stores a waypoint and the airway segments to its next waypoints, each only once
        /// (the topmost layer first).
        /// </summary>
        private static void AddWaypoint(RoutingDbHandler routeDB, WayPointSubSection wp, HashSet<string> waypointsDone, HashSet<string> segmentsDone)
        {
            // A waypoint without an ident is skipped together with its routes.
            if (wp.ident == null || wp.ident.Trim().Length == 0) return;
            string ident = wp.ident.Trim().ToUpper();
            // The region is part of the key, so the same ident in two regions is stored twice.
            if (waypointsDone.Add(ident + "|" + wp.region))
                routeDB.AddWaypoint(ident, wp.region, wp.waypointType, wp.latitude, wp.longitude);
            foreach (RouteSection route in wp.routes)
            {
                if (route.nextIdent == null || route.nextIdent.Trim().Length == 0) continue;
                string next = route.nextIdent.Trim().ToUpper();
                // The segment key is the airway plus both idents, so the reverse direction counts
                // as a separate segment, and the region plays no part.
                if (segmentsDone.Add(route.routeIdent + "|" + ident + "|" + next))
                    routeDB.AddRouteSegment(route.routeIdent, route.routeType, ident, next);
            }
        }
    }
}
