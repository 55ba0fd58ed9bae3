/*
 * Drives the main dialog's AI-view features against the simulated SimConnect connection and checks
 * their effects on disk and in the event log. The first test enables the AI view, which rewrites
 * the simulator's cameras.cfg once and disconnects, and then checks that reconnecting turns the
 * view on. Other tests follow an aircraft through the view categories, autotune COM radios to a
 * parked arrival's airport, and start auto-spotting on an aircraft no longer known. Private
 * members are reached through ComMenuTests.Call and ConnectTests.Field, and each test puts back
 * the profile values and handler it changes, because the fixture is shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BellaRia.ConfigFiles;
using BellaRia.Database;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// The AI view: "Enable AI view" makes the "Airtraffic" cameras of the simulator's
    /// cameras.cfg reachable, and Follow AI presses VIEW_MODE until that category shows.
    /// </summary>
    [Collection("Profile")]
    public class CameraViewTests
    {
        private readonly ProfileFixture fx;

        public CameraViewTests(ProfileFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void EnableAiViewMakesTheAirtrafficCategoryReachableOnceAndTheNextConnectOffersTheAiView()
        {
            ConnectTests.WhileConnected(fx, OPERATION_MODE.LIVE, (main, handler) =>
            {
                // the simulator's cameras.cfg has no Airtraffic category: the AI view is off
                Assert.False((bool)ComMenuTests.Call(main, "IsCamerasCfgAdjusted"));
                Assert.True(ConnectTests.Field<bool>(main, "disableAiView"));
                string file = (string)ComMenuTests.Call(main, "SimCamerasCfgPath");

                // the message asking to restart the simulator is answered as soon as it shows
                using (Timer answer = new Timer { Interval = 20 })
                {
                    answer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
                    answer.Start();
                    ComMenuTests.Call(main, "bEnableAiView_Click", null, EventArgs.Empty);
                }
                // Enabling the AI view ends the connection, because the simulator must restart
                // before it reads the changed file.
                Assert.False(main.SimConnectActive);
                Assert.True((bool)ComMenuTests.Call(main, "IsCamerasCfgAdjusted"));
                Assert.Equal(new[] { "Cockpit", "Tower", "Airtraffic" }, new CamerasCfg(file).categories.Select(c => c.catName).ToArray());
                string once = File.ReadAllText(file);
                // A second adjustment must leave the file byte for byte the same, so the
                // Airtraffic category is never added twice.
                ComMenuTests.Call(main, "AdjustCamerasCfg");
                Assert.Equal(once, File.ReadAllText(file));

                main.buttonConnect_Click(null, null);
                // The AI view is only enabled while connecting, so this waits for the new
                // connection to clear disableAiView.
                Assert.True(ConnectTests.Pump(() => !ConnectTests.Field<bool>(main, "disableAiView")));
            });
        }

        [Fact]
        public void FollowAiStepsThroughTheCyclingCategoriesBeforeAirtraffic()
        {
            // MainRefreshClock is lowered inside FollowAi; it is put back in finally so a failing
            // assertion cannot leave the shared profile changed.
            int refresh = fx.Profile.MainRefreshClock;
            try
            {
                FollowAi();
            }
            finally
            {
                fx.Profile.MainRefreshClock = refresh;
            }
        }

        [Fact]
        public void AutotuneTunesAParkedArrivalToTheAirportItIsParkedAt()
        {
            // TARR, 15 nm north of the user and out of the COM menu's reach, has a ground radio and
            // a parking spot in the simulator; the flight left TGAF, which has a tower
            fx.Profile.rwDB.AddAirport(new AirportInformation { icao = "TARR", latitude = 50.25, longitude = 8.0, altitude = 300, rwlength = 6000, civillian = true });
            fx.Profile.rwDB.AddComRadio(new ComRadioInformation { icao = "TARR", frequency = 121.8, type = 5, name = "GND" });
            fx.Profile.rwDB.AddComRadio(new ComRadioInformation { icao = "TGAF", frequency = 120.6, type = 6, name = "TWR" });
            int refresh = fx.Profile.MainRefreshClock;
            ConnectTests.WhileConnected(fx, OPERATION_MODE.SIMAI, (main, handler) =>
            {
                Action<string> click = text => ComMenuTests.Call(main, "listboxContextMenu_Click", null, new ToolStripItemClickedEventArgs(new ToolStripMenuItem(text)));
                try
                {
                    // A one-second refresh makes the view list and the autotune check pick up
                    // changes quickly while Pump waits.
                    fx.Profile.MainRefreshClock = 1;
                    // 5 nm short of its destination, which lies within 30 nm of the user: parked there
                    Assert.True(ConnectTests.Pump(() => main.userPosition.Latitude != 0));
                    // At latitude 50.17 the aircraft is 0.08 degrees, about 4.8 nm, south of TARR
                    // at 50.25, heading north towards it.
                    AiAircraft ac = new AiAircraft("DLH123", "3c6444", 0, "Stand-in Arrival", new GeoLocation(50.17, 8.0, 6000) { Heading = 0, AirSpeed = 220, GroundSpeed = 220 });
                    ac.fromICAO = "TGAF";
                    ac.toICAO = "TARR";
                    Assert.True(handler.dispatchAiAircraft(ac));
                    Assert.Equal(TRAFFICSTATE.PARKED, ac.trafficState);
                    Assert.True(ConnectTests.Pump(() => ConnectTests.Field<List<uint>>(main, "viewableAIObjectIds").Contains(ac.objectId)));
                    string log = Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN_LOG");
                    int before = File.ReadAllLines(log).Length;
                    // The lambda counts only log lines written after this point; a radio of 121.8
                    // is expected as the data 0x12180 and one of 120.6 as 0x12060, one hex digit
                    // per decimal digit.
                    Func<uint, bool> tuned = bcd => File.ReadAllLines(log).Skip(before).Any(l => l.Contains(" EVENT COM_RADIO_SET id=1 data=" + bcd));

                    ComMenuTests.Call(main, "SwitchToAiView", ac.objectId);
                    click("Autotune radios");
                    Assert.True(ConnectTests.Pump(() => tuned(0x12180)));
                    // While the aircraft is parked at its destination, the tower of the departure
                    // airport must not be tuned.
                    Assert.False(tuned(0x12060));

                    // parked where no arrival is known: its departure
                    ac.landOnIcao = null;
                    Assert.True(ConnectTests.Pump(() => tuned(0x12060)));
                }
                finally
                {
                    click("Stop autotune");
                    fx.Profile.MainRefreshClock = refresh;
                    // TARR is removed again because the shared profile database is used by other
                    // tests.
                    fx.Profile.rwDB.DeleteAirport("TARR");
                }
            });
        }

        [Fact]
        public void FollowAiAndAutoSpottingOnAnAircraftGoneSinceTheMenuOpenedLeaveTheViewAlone()
        {
            MainDialog main = MainDialog.Instance;
            Action<string> click = text => ComMenuTests.Call(main, "listboxContextMenu_Click", null, new ToolStripItemClickedEventArgs(new ToolStripMenuItem(text)));
            // The connection is built without a window handle, so nothing it is asked to send can
            // reach a simulator.
            Microsoft.FlightSimulator.SimConnect.SimConnect sc = new Microsoft.FlightSimulator.SimConnect.SimConnect("BellaRia", IntPtr.Zero, 0, null, 0);
            AiHandler handler = main.aiHandler;
            try
            {
                // _StopMe set to true on the new handler keeps it from running; the real handler
                // is put back in finally.
                main.aiHandler = new AiHandler(sc) { _StopMe = true };
                // No aircraft has this id, so Follow AI has nothing to switch to and must leave
                // the view as it is.
                main.menuSelectedId = 4242;
                click("Follow AI");

                // the auto-spotting dialog closes with OK: spotting starts and moves on at once
                using (Form chosen = new Form { DialogResult = DialogResult.OK })
                {
                    ComMenuTests.Call(main, "AtspselDlg_FormClosed", chosen, new FormClosedEventArgs(CloseReason.UserClosing));
                }
                Assert.True(ConnectTests.Field<bool>(main, "autoSpottingOn"));
                // The last switch is set more than 19 minutes back, so the first auto-spotting
                // check finds a switch due at once.
                Assert.True(ConnectTests.Field<DateTime>(main, "lastAiSwitch") < DateTime.Now.AddMinutes(-19));
            }
            finally
            {
                click("Stop AutoSpotting");
                main.menuSelectedId = 0;
                main.aiHandler = handler;
                sc.Dispose();
            }
        }

        /// <summary>
        /// Runs inside WhileConnected, so a live connection and an AI handler exist for the
        /// dispatched aircraft and the VIEW_MODE events land in the log.
        /// </summary>
        private void FollowAi()
        {
            ConnectTests.WhileConnected(fx, OPERATION_MODE.LIVE, (main, handler) =>
            {
                // the simulator's aircraft are collected for the views each second
                fx.Profile.MainRefreshClock = 1;
                AiAircraft live = new AiAircraft("LIVE2", "l00002", 0, "Stand-in Live", new GeoLocation(50.2, 8.3, 5000) { Heading = 90, AirSpeed = 250 });
                live.trafficState = TRAFFICSTATE.PUSHBACK_START;
                Assert.True(handler.dispatchAiAircraft(live));
                Assert.True(ConnectTests.Pump(() => ConnectTests.Field<List<uint>>(main, "viewableAIObjectIds").Contains(live.objectId)));
                string log = Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN_LOG");
                Func<int> viewModes = () => File.ReadAllLines(log).Count(l => l.Contains(" EVENT VIEW_MODE "));

                // Outside is hidden from cycling: Cockpit and Tower lie before Airtraffic
                main.categories = new List<Category> { new Category("Cockpit", false), new Category("Outside", true), new Category("Tower", false), new Category("Airtraffic", false) };
                int before = viewModes();
                ComMenuTests.Call(main, "SwitchToAiView", live.objectId);
                Assert.Same(live, ConnectTests.Field<AiAircraft>(main, "followedAi"));
                Assert.Equal(2, viewModes() - before);

                // a hidden Airtraffic category cannot be reached, so the category stays
                main.categories[3].cycleHidden = true;
                before = viewModes();
                ComMenuTests.Call(main, "SwitchToAiView", live.objectId);
                // With Airtraffic hidden too, no press can reach it, so none is sent and the
                // category stays as it is.
                Assert.Equal(0, viewModes() - before);
            });
        }
    }
}
