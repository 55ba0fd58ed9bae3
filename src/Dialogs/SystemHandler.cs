/*
 * Holds one window of thirteen system buttons for a single AI aircraft. Each button keeps its
 * event in Tag, and one shared click handler sends that event. Initialize must run first to set
 * the connection and aircraft, or clicks send nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.FlightSimulator.SimConnect;

namespace BellaRia
{
    /// <summary>
    /// Operates the systems of one AI aircraft: each button sends one of the events that
    /// MainDialog maps into its systems notification group (lights, battery, engines, gear,
    /// flaps, parking brake) to that aircraft's object.
    /// </summary>
    public class SystemHandler : Form
    {
        private static SystemHandler instance;
        private SimConnect simconnect;
        private AiAircraft aircraft;
        private Label lbAircraft;

        /// <summary>
        /// The one window; a new one is made when none exists or the last one was disposed.
        /// </summary>
        public static SystemHandler Instance
        {
            get
            {
                // Closing the form disposes it, so a disposed instance is replaced rather than
                // shown again.
                if (instance == null || instance.IsDisposed)
                {
                    instance = new SystemHandler();
                }
                return instance;
            }
        }

        private SystemHandler()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lbAircraft = new Label();
            lbAircraft.AutoSize = true;
            lbAircraft.Location = new Point(12, 12);
            this.Controls.Add(lbAircraft);
            AddButton(0, "Battery / alternator", MainDialog.EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR);
            AddButton(1, "Engines start", MainDialog.EVENTS.ENGINE_START);
            AddButton(2, "Engines stop", MainDialog.EVENTS.ENGINE_STOP);
            AddButton(3, "Beacon", MainDialog.EVENTS.BEACON_TOGGLE);
            AddButton(4, "Navigation lights", MainDialog.EVENTS.NAV_TOGGLE);
            AddButton(5, "Strobes", MainDialog.EVENTS.STROBE_TOGGLE);
            AddButton(6, "Landing lights", MainDialog.EVENTS.LANDING_TOGGLE);
            AddButton(7, "Taxi lights", MainDialog.EVENTS.TAXI_TOGGLE);
            AddButton(8, "Gear up", MainDialog.EVENTS.GEAR_UP);
            AddButton(9, "Gear down", MainDialog.EVENTS.GEAR_DOWN);
            AddButton(10, "Flaps up", MainDialog.EVENTS.FLAPS_UP);
            AddButton(11, "Flaps down", MainDialog.EVENTS.FLAPS_DOWN);
            AddButton(12, "Parking brake", MainDialog.EVENTS.BRAKES);
            this.ClientSize = new Size(300, 40 + 7 * 30 + 10);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = "Systems";
        }

        private void AddButton(int index, string text, MainDialog.EVENTS simEvent)
        {
            Button b = new Button();
            b.Text = text;
            b.Tag = simEvent;
            b.Size = new Size(135, 26);
            // Even indexes go in the left column and odd ones in the right, 143 px apart; index 5
            // gives column 1, row 2, at (155, 100). Thirteen buttons fill seven rows, which
            // matches the ClientSize height.
            b.Location = new Point(12 + (index % 2) * 143, 40 + (index / 2) * 30);
            b.Click += new EventHandler(bSystem_Click);
            this.Controls.Add(b);
        }

        /// <summary>
        /// Sets the connection and the aircraft the buttons act on.
        /// </summary>
        public void Initialize(SimConnect simconnect, AiAircraft aircraft)
        {
            this.simconnect = simconnect;
            this.aircraft = aircraft;
            lbAircraft.Text = aircraft == null ? "No aircraft" : aircraft.callsign + "  " + aircraft.title;
        }

        private void bSystem_Click(object sender, EventArgs e)
        {
            if (simconnect == null || aircraft == null)
            {
                return;
            }
            // The event comes from the button's Tag set in AddButton, and 1 is passed as the event
            // data.
            simconnect.TransmitClientEvent(aircraft.objectId, (MainDialog.EVENTS)((Button)sender).Tag, 1,
                MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        }
    }
}
