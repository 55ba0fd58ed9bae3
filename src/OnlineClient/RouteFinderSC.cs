using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BellaRia.OnlineClient
{
    /// <summary>
    /// The route finder. MainDialog runs it with Application.Run on routeFinderThread; while open it
    /// takes the aircraft of MainDialog._RouteRequestQueue, lays their flight plan along the
    /// airways stored by the scenery scan when profile.RouteType is not DIRECT (and the source is
    /// not OpenSky), else keeps the plan they bring, and puts them on MainDialog._RouteResultQueue
    /// for AiHandler.RouteFinderTimer_Tick. Setting _StopMe closes it and ends the thread.
    /// </summary>
    public class RouteFinderSC : UnmappedForm
    {
        /// <summary>
        /// Set by MainDialog when the main window closes.
        /// </summary>
        public volatile bool _StopMe = false;

        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// The main window whose queues are served, taken once so that no late access of
        /// MainDialog.Instance builds a new window after the main one closed.
        /// </summary>
        private MainDialog mainDialog = MainDialog.Instance;
        private Timer routeTimer = new Timer();

        /// <summary>
        /// The form carries no controls and its window is never shown; it only gives the route
        /// finder its own message loop.
        /// </summary>
        public RouteFinderSC()
        {
            this.Text = "BellaRia route finder";
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(-32000, -32000);
            this.Size = new Size(1, 1);
            routeTimer.Interval = 100;
            routeTimer.Tick += new EventHandler(RouteTimer_Tick);
            this.HandleCreated += new EventHandler(RouteFinderSC_HandleCreated);
            this.FormClosed += new FormClosedEventHandler(RouteFinderSC_FormClosed);
        }

        private void RouteFinderSC_HandleCreated(object sender, EventArgs e)
        {
            routeTimer.Start();
        }

        private void RouteFinderSC_FormClosed(object sender, FormClosedEventArgs e)
        {
            routeTimer.Stop();
        }

        private void RouteTimer_Tick(object sender, EventArgs e)
        {
            if (_StopMe)
            {
                routeTimer.Stop();
                Close();
                return;
            }
            AiAircraft aircraft;
            while (!_StopMe && mainDialog._RouteRequestQueue.TryDequeue(out aircraft))
            {
                if (aircraft == null)
                {
                    continue;
                }
                try
                {
                    if (profile.RouteType != ROUTING_TYPE.DIRECT && profile.Datasource != DATASOURCE.OPENSKY)
                    {
                        RouteAlongAirways(aircraft);
                    }
                }
                catch (Exception ex)
                {
                    profile.logIt("RouteFinder " + aircraft.callsign + ": " + ex.Message);
                }
                mainDialog._RouteResultQueue.Enqueue(aircraft);
            }
        }

        /// <summary>
        /// Replaces the plan's waypoints by the airway route from its departure to its arrival;
        /// the plan stays as it is when the database holds no such route, and when it was already
        /// placed (fpPos set, as hybrid plans are), since fpPos indexes its own waypoints.
        /// </summary>
        public void RouteAlongAirways(AiAircraft aircraft)
        {
            if (aircraft.aifp == null || aircraft.aifp.fpPos >= 0 || profile.routeDB == null)
            {
                return;
            }
            GeoLocation departure = new GeoLocation(aircraft.aifp.dplat, aircraft.aifp.dplon);
            GeoLocation arrival = new GeoLocation(aircraft.aifp.aplat, aircraft.aifp.aplon);
            List<GeoLocation> route = profile.routeDB.GetAirwayRoute(departure, arrival, profile.RouteType);
            if (route.Count > 0)
            {
                aircraft.aifp.waypoints.Clear();
                aircraft.aifp.waypoints.AddRange(route);
                if (Definitions.logCreates) profile.logIt("RouteFinder " + aircraft.callsign + ": " + route.Count + " airway fixes");
            }
        }
    }
}
