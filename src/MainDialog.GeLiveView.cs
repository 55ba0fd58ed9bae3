using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace BellaRia
{
    public partial class MainDialog : Form
    {
        /// <summary>
        /// Number of airport maps in the last taxi maps file; the file is rewritten only when a
        /// map was added or the maps were cleared.
        /// </summary>
        private int geTaxiMapsCount = -1;

        /// <summary>
        /// Opens the Google Earth live view: needs the user position, so it works once the
        /// simulator has sent it.
        /// </summary>
        private void bGeLiveView_Click(object sender, EventArgs e)
        {
            if (userPosition == null)
            {
                profile.logIt("GE live view: no user position yet");
                return;
            }
            StartGeLiveView();
        }

        /// <summary>
        /// Writes the loop, live and taxi maps files and opens the loop file with the program the
        /// .kml extension is associated with (Google Earth). From then on GeLiveLoop keeps the
        /// live file current until the connection is closed.
        /// </summary>
        private void StartGeLiveView()
        {
            geCounter = 0;
            geTaxiMapsCount = -1;
            string loopFile = kmlHandler.KmlExportLiveLoop(userPosition);
            geLiveActive = true;
            WriteGeLiveFiles();
            try
            {
                Process.Start(loopFile);
            }
            catch (Exception ex)
            {
                // No program for .kml files: the files are still written and can be opened by hand.
                profile.logIt("GE live view: cannot open " + loopFile + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Per second, from OneSecondLoop. With GeAutoStart the view opens by itself on the first
        /// second of a connection that has a user position. While active, the trails of the user
        /// and of every aircraft get a point every MainRefreshClock seconds (the sampling that the
        /// trail cap of GeRouteTimelength minutes counts with), and the files are rewritten every
        /// GeLiveInterval seconds.
        /// </summary>
        private void GeLiveLoop()
        {
            if (!geLiveActive)
            {
                if (!profile.GeAutoStart || userPosition == null)
                {
                    return;
                }
                StartGeLiveView();
            }
            geCounter++;
            if (geCounter % profile.MainRefreshClock == 0)
            {
                AppendCurrentRoute();
                foreach (AiAircraft ac in aiHandler.liveAI)
                {
                    ac.AppendCurrentRoute();
                }
                foreach (AiAircraft ac in aiHandler.offlineTraffic)
                {
                    ac.AppendCurrentRoute();
                }
            }
            if (geCounter % profile.GeLiveInterval == 0)
            {
                if (profile.GeFollowUser)
                {
                    // The loop file's view is moved to where the user is now.
                    kmlHandler.KmlExportLiveLoop(userPosition);
                }
                WriteGeLiveFiles();
            }
        }

        /// <summary>
        /// Rewrites the live file, and the taxi maps file when the set of airport maps changed;
        /// with GeLiveShowTaxiMaps a newly written taxi maps file is opened as well. Write errors
        /// are logged and the view stays active.
        /// </summary>
        private void WriteGeLiveFiles()
        {
            try
            {
                kmlHandler.KmlExportLive(userPosition, currentRoute, aiHandler.liveAI, aiHandler.offlineTraffic, followedAi != null ? followedAi.objectId : 0);
                if (airportMaps.Count != geTaxiMapsCount)
                {
                    geTaxiMapsCount = airportMaps.Count;
                    string taxiMapsFile = kmlHandler.ExportTaxiMaps(airportMaps.Values.ToList());
                    if (profile.GeLiveShowTaxiMaps)
                    {
                        Process.Start(taxiMapsFile);
                    }
                }
            }
            catch (Exception ex)
            {
                profile.logIt("GE live view: " + ex.Message);
            }
        }
    }
}
