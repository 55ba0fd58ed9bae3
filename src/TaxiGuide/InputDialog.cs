/*
 * Lets the user build a taxi route one edge at a time and keeps the map in MainDialog showing it.
 * The airport map is built once in the constructor, and Load lists the edges nearest the user's
 * location. Each added edge replaces the available list with the edges that follow from it, and
 * the route is redrawn from lbCurrentRoute, with any starting gate edge placed first. A remote
 * panel drives the same actions: key requests wait in _KeyEvents and are handled on the UI thread
 * by a 10 ms timer, which queues list strings in _Responses for a 100 ms timer to send through the
 * GaugeServer. That server is created on its own thread when the form loads. Option controls write
 * their values straight into the shared Definitions profile.
 */
using BellaRia.Database;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace BellaRia.TaxiGuide
{
    public partial class InputDialog : Form
    {
        private Database.Map airport;
        /// <summary>
        /// First gate edge returned by GetClosestEdges, or null when there is none; it is put ahead
        /// of the route edges each time routeNodes is rebuilt, and Undo-to-empty and Clear look it
        /// up again.
        /// </summary>
        private Edge startFromGate;
        private readonly Definitions profile = Definitions.Instance;
        private GeoLocation userLoc;

        /// <summary>
        /// Public so code holding this dialog can queue panel requests; the concurrent queues let
        /// other threads add items while the UI-thread timers remove them.
        /// </summary>
        public readonly ConcurrentQueue<RemoteKeyCode> _KeyEvents = new ConcurrentQueue<RemoteKeyCode>();
        public readonly ConcurrentQueue<string> _Responses = new ConcurrentQueue<string>();

        /// <summary>
        /// The list handed to ShowTaxiRoute; it is cleared and rebuilt from startFromGate plus
        /// lbCurrentRoute after each route change, so the option handlers can redraw with the
        /// current route.
        /// </summary>
        private List<Edge> routeNodes = new List<Edge>();

        /// <summary>
        /// Assigned on gaugeThread in ThreadProc, so it stays null until that thread has run;
        /// FormClosing checks for null for this reason.
        /// </summary>
        private GaugeServer gaugeSrv;
        private Thread gaugeThread;
        public readonly AutoResetEvent _signal = new AutoResetEvent(true);

        /// <summary>
        /// Windows Forms timers tick on the UI thread, which lets their handlers change the list
        /// boxes directly.
        /// </summary>
        private Timer keyEventTimer;
        private Timer responseEventTimer;

        private bool startMinimized;
        /// <summary>
        /// Set when the spacing value changes and cleared when the mouse leaves its panel; the
        /// redraw waits for that leave, so stepping through values does not redraw the map at each
        /// step.
        /// </summary>
        private bool nudValueChanged = false;

        public InputDialog(GeoLocation userLoc, string icao, bool startMinimized)
        {
            InitializeComponent();
            // Read once by Load, which clears it after minimising the window.
            this.startMinimized = startMinimized;

            MapFactory mf = new MapFactory();
            airport = mf.GenerateMapForIcao(icao, userLoc, true);
            this.userLoc = userLoc;

            Load += InputDialog_Load;
            FormClosing += InputDialog_FormClosing;

            cbFill.Checked = profile.FillInTaxilights;
            // The NumericUpDown range is 65 to 500, so a stored distance outside it makes this
            // assignment throw; the assignment also raises ValueChanged, which writes the same
            // value back and sets nudValueChanged.
            nudFillIn.Value = Convert.ToDecimal(profile.FillInDistance);
            // Any index other than 0 or 1 leaves both radio buttons unchecked.
            switch (profile.TaxilightModelIndex)
            {
                case 0:
                    rbBlinkYellow.Checked = true;
                    break;
                case 1:
                    rbConstantRed.Checked = true;
                    break;
            }

            // The timers are created here but only started in Load.
            keyEventTimer = new Timer();
            keyEventTimer.Interval = 10;
            keyEventTimer.Tick += KeyEventTimer_Tick;

            responseEventTimer = new Timer();
            responseEventTimer.Interval = 100;
            responseEventTimer.Tick += ResponseEventTimer_Tick;
        }

        // The panel needs a response string
        private void ResponseEventTimer_Tick(object sender, EventArgs e)
        {
            string response;
            // Drains every queued response on each tick, so several answers can be sent in one
            // tick.
            while (_Responses.TryDequeue(out response))
            {
                gaugeSrv.Send(response);
            }
        }

        // The panel button code was just pressed
        private void KeyEventTimer_Tick(object sender, EventArgs e)
        {
            RemoteKeyCode rkc;
            while (_KeyEvents.TryDequeue(out rkc))
            {
                // Codes 100 to 109 pick an available link by position plus the panel's index
                // offset, e.g. code 103 with availableIndex 10 selects item 13; an index past the
                // end adds nothing, but the list string is still sent so the panel shows the
                // unchanged state.
                if (rkc.actionCode >= 100 && rkc.actionCode < 110)
                {
                    // Available links
                    int indx = rkc.actionCode - 100 + rkc.availableIndex;
                    if (indx < lbAvailableLinks.Items.Count)
                    {
                        lbAvailableLinks.SelectedIndex = indx;
                        bAddTaxiway_Click(null, null);
                    }
                    // Other codes than 0, 99, 100 to 110 are dropped without a reply.
                    _Responses.Enqueue(GetListString());
                }
                else if (rkc.actionCode == 110)
                {
                    bUndo_Click(null, null);
                    _Responses.Enqueue(GetListString());
                }
                else if (rkc.actionCode == 99)
                {
                    Close();
                }
                else if (rkc.actionCode == 0)
                {
                    // Code 0 only asks for the current lists.
                    _Responses.Enqueue(GetListString());
                }
            }
        }

        private void InputDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            keyEventTimer.Stop();
            responseEventTimer.Stop();
            if (gaugeSrv != null)
                gaugeSrv.StopAndClose();
        }

        private void InputDialog_Load(object sender, EventArgs e)
        {
            keyEventTimer.Start();
            responseEventTimer.Start();

            startFromGate = null;
            List<Edge> connectedEdges = new List<Edge>();
            List<Edge> gates = new List<Edge>();
            // GetClosestEdges fills both lists and returns a location name; when it returns null,
            // the name of the first sorted edge is shown instead, and with no edges the box is
            // left empty.
            string best = airport.GetClosestEdges(userLoc, connectedEdges, gates);
            if (gates.Count > 0)
                startFromGate = gates[0];
            connectedEdges.Sort(new TaxiWayCompare(userLoc));
            if (best == null && connectedEdges.Count > 0)
                best = connectedEdges[0].TaxiWayName;
            tbLoc.Text = best;
            foreach (Edge e2 in connectedEdges)
            {
                lbAvailableLinks.Items.Add(e2);
            }

            // The server thread starts only after the available list is filled, so panel requests
            // handled afterwards see the initial links.
            _signal.Set();
            gaugeThread = new Thread(ThreadProc);
            gaugeThread.Start();

            if (startMinimized)
            {
                startMinimized = false; // Once only
                WindowState = FormWindowState.Minimized;
            }
            // The installer edits the loaded aircraft's panel.cfg, so it is offered once the
            // simulator has reported that aircraft.
            bGaugeInstall.Visible = MainDialog.Instance.airFile != null;
        }

        // The listener thread - to avoid blocking the main GUI thread
        private void ThreadProc()
        {
            // The server form is created and shown on this thread rather than the UI thread; it is
            // 1 by 1 pixel, borderless, minimised and kept off the taskbar so nothing of it is
            // visible.
            gaugeSrv = new GaugeServer(profile.GaugeServerPort, this);
            gaugeSrv.ShowInTaskbar = false;
            gaugeSrv.Width = 1;
            gaugeSrv.Height = 1;
            gaugeSrv.FormBorderStyle = FormBorderStyle.None;
            gaugeSrv.Show();
            gaugeSrv.WindowState = FormWindowState.Minimized;
            gaugeSrv.StartListening();
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void lbAvailableLinks_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void bAddTaxiway_Click(object sender, EventArgs e)
        {
            // With nothing selected the route, list and map are left unchanged.
            if (lbAvailableLinks.SelectedItem != null)
            {
                lbCurrentRoute.Items.Add(lbAvailableLinks.SelectedItem);

                // Check for bad next node on same named taxiway - faulty data
                if (lbCurrentRoute.Items.Count > 1)
                {
                    Edge entry = (Edge)lbCurrentRoute.Items[lbCurrentRoute.Items.Count - 1];
                    Edge prevEntry = (Edge)lbCurrentRoute.Items[lbCurrentRoute.Items.Count - 2];
                    // Bearing from the previous edge's source node to the new edge's source node;
                    // when the previous edge's heading differs from it by more than 90 degrees
                    // according to GeoCalc, that edge points away from the new one.
                    double thisBearing = GeoCalc.degreeBearing(prevEntry.SourceNode.Point, entry.SourceNode.Point);
                    if (Math.Abs(GeoCalc.GetAngleBetween(prevEntry.Heading, thisBearing)) > 90)
                    {
                        // Looks for a connection from the same source node with the same taxiway
                        // name and a heading within 90 degrees of that bearing, and swaps it in
                        // for the previous route entry; if none matches, the entry stays as it
                        // was.
                        foreach (Edge con in prevEntry.SourceNode.Connections)
                        {
                            if (con.TaxiWayName.Equals(prevEntry.TaxiWayName) &&
                                Math.Abs(GeoCalc.GetAngleBetween(con.Heading, thisBearing)) < 90)
                            {
                                lbCurrentRoute.Items[lbCurrentRoute.Items.Count - 2] = con;
                                break;
                            }
                        }
                    }
                }

                airport.Reset(false);

                lbAvailableLinks.Items.Clear();
                // An edge of type 3 ends the route: the available list stays empty and only Undo
                // or Clear can continue.
                if (((Edge)lbCurrentRoute.Items[lbCurrentRoute.Items.Count - 1]).Type != 3)
                {
                    List<Edge> nextLinks = airport.GetEdgesOnTaxiway((Edge)lbCurrentRoute.Items[lbCurrentRoute.Items.Count - 1]);

                    nextLinks.Sort(new TaxiWayCompare(userLoc));
                    foreach (Edge edge in nextLinks)
                    {
                        // Edges of type 2 get SetRunwayNameForEdge before they are listed.
                        if (edge.Type == 2)
                        {
                            airport.SetRunwayNameForEdge(edge);
                        }
                        lbAvailableLinks.Items.Add(edge);
                    }
                }

                // Update map display
                routeNodes.Clear();
                if (startFromGate != null)
                {
                    routeNodes.Add(startFromGate);
                }
                foreach (Edge routeEdge in lbCurrentRoute.Items)
                {
                    routeNodes.Add(routeEdge);
                }
                MainDialog.Instance.ShowTaxiRoute(airport, routeNodes);
            }
        }

        private void lbAvailableLinks_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            bAddTaxiway_Click(null, null);
        }

        private void bUndo_Click(object sender, EventArgs e)
        {
            // With an empty route, Undo does nothing and the map is not redrawn.
            if (lbCurrentRoute.Items.Count > 0)
            {
                lbCurrentRoute.Items.RemoveAt(lbCurrentRoute.Items.Count - 1);

                // Update list of available links and map
                if (lbCurrentRoute.Items.Count > 0)
                {
                    airport.Reset(false);

                    lbAvailableLinks.Items.Clear();
                    List<Edge> nextLinks = airport.GetEdgesOnTaxiway((Edge)lbCurrentRoute.Items[lbCurrentRoute.Items.Count - 1]);

                    nextLinks.Sort(new TaxiWayCompare(userLoc));
                    foreach (Edge edge in nextLinks)
                    {
                        if (edge.Type == 2)
                        {
                            airport.SetRunwayNameForEdge(edge);
                        }
                        lbAvailableLinks.Items.Add(edge);
                    }

                    // Update map display
                    routeNodes.Clear();
                    if (startFromGate != null)
                    {
                        routeNodes.Add(startFromGate);
                    }
                    foreach (Edge routeEdge in lbCurrentRoute.Items)
                    {
                        routeNodes.Add(routeEdge);
                    }
                }
                else
                {
                    lbAvailableLinks.Items.Clear();
                    startFromGate = null;
                    List<Edge> connectedEdges = new List<Edge>();
                    List<Edge> gates = new List<Edge>();
                    string best = airport.GetClosestEdges(userLoc, connectedEdges, gates);
                    if (gates.Count > 0)
                        startFromGate = gates[0];
                    connectedEdges.Sort(new TaxiWayCompare(userLoc));
                    if (best == null && connectedEdges.Count > 0)
                        best = connectedEdges[0].TaxiWayName;
                    tbLoc.Text = best;
                    foreach (Edge e2 in connectedEdges)
                    {
                        lbAvailableLinks.Items.Add(e2);
                    }
                    routeNodes.Clear();
                }
                MainDialog.Instance.ShowTaxiRoute(airport, routeNodes);
            }
        }

        private void bClearRoute_Click(object sender, EventArgs e)
        {
            // Rebuilds the starting lists just as Load does, then draws an empty route.
            lbCurrentRoute.Items.Clear();
            lbAvailableLinks.Items.Clear();
            startFromGate = null;
            List<Edge> connectedEdges = new List<Edge>();
            List<Edge> gates = new List<Edge>();
            string best = airport.GetClosestEdges(userLoc, connectedEdges, gates);
            if (gates.Count > 0)
                startFromGate = gates[0];
            connectedEdges.Sort(new TaxiWayCompare(userLoc));
            if (best == null && connectedEdges.Count > 0)
                best = connectedEdges[0].TaxiWayName;
            tbLoc.Text = best;
            foreach (Edge e2 in connectedEdges)
            {
                lbAvailableLinks.Items.Add(e2);
            }
            routeNodes.Clear();
            MainDialog.Instance.ShowTaxiRoute(airport, routeNodes);
        }

        private void rbBlinkYellow_Click(object sender, EventArgs e)
        {
            profile.TaxilightModelIndex = 0;
            MainDialog.Instance.ShowTaxiRoute(airport, routeNodes);
        }

        private void rbConstantRed_Click(object sender, EventArgs e)
        {
            profile.TaxilightModelIndex = 1;
            MainDialog.Instance.ShowTaxiRoute(airport, routeNodes);
        }

        private void cbFill_Click(object sender, EventArgs e)
        {
            profile.FillInTaxilights = cbFill.Checked;
            MainDialog.Instance.ShowTaxiRoute(airport, routeNodes);
        }

        private void nudFillIn_ValueChanged(object sender, EventArgs e)
        {
            // Only stores the value; the map is redrawn in mousePanel_MouseLeave.
            profile.FillInDistance = Convert.ToDouble(nudFillIn.Value);
            nudValueChanged = true;
        }

        private void mousePanel_MouseLeave(object sender, EventArgs e)
        {
            nudValueChanged = false;
            MainDialog.Instance.ShowTaxiRoute(airport, routeNodes);
        }

        /// <summary>
        /// Builds the panel reply: each available item as "A" + text + ";", then each route item as
        /// "T" + text + ";"; for available X and Y with route Z the result is "AX;AY;TZ;", and
        /// empty lists give an empty string.
        /// </summary>
        private string GetListString()
        {
            string str = "";
            foreach (var s in lbAvailableLinks.Items)
            {
                str += ("A" + s.ToString() + ";");
            }
            foreach (var s in lbCurrentRoute.Items)
            {
                str += ("T" + s.ToString() + ";");
            }
            return str;
        }

        private void bGaugeInstall_Click(object sender, EventArgs e)
        {
            // Shown modally and centred on this dialog, so the dialog waits until the installer
            // closes.
            GaugeInstaller dlg = new GaugeInstaller();
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.ShowDialog(this);
        }

        private void lbCurrentRoute_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // The route list allows no selection, so a double-click anywhere on it removes the
            // last edge, whichever item was clicked.
            bUndo_Click(null, null);
        }
    }
}
