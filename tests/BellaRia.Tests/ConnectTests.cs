using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// The main window's connect sequence against the SimConnect stand-in, and the pairing of
    /// create replies with the aircraft queued for them.
    /// </summary>
    [Collection("Profile")]
    public class ConnectTests
    {
        public const string UserTitle = "Stand-in Cub Paint1";
        private readonly ProfileFixture fx;

        public ConnectTests(ProfileFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>
        /// Gives the stand-in simulator its user aircraft (title, position, and the aircraft file
        /// beside its aircraft.cfg), its log of what reached it and its ground layout. The stand-in
        /// reads them at the first connection of the process, so the Profile fixture calls this
        /// before any test connects.
        /// </summary>
        internal static void StandInUser(string dir)
        {
            if (Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN_USER") != null)
            {
                return;
            }
            string aircraft = Path.Combine(dir, "SimObjects", "Airplanes", "Cub");
            Directory.CreateDirectory(aircraft);
            File.WriteAllText(Path.Combine(aircraft, "aircraft.cfg"), "[fltsim.0]\ntitle=" + UserTitle + "\nsim=Cub\n\n[General]\natc_type=PIPER\n");
            string state = Path.Combine(dir, "standin-user.txt");
            File.WriteAllText(state, "title=" + UserTitle + "\naircraft=" + Path.Combine(aircraft, "Cub.air")
                + "\nlatitude=50.0\nlongitude=8.01\naltitude=1200\nheading=90\nonground=1\n");
            Environment.SetEnvironmentVariable("SIMCONNECT_STANDIN_USER", state);
            Environment.SetEnvironmentVariable("SIMCONNECT_STANDIN_LOG", Path.Combine(dir, "standin.log"));
            // the parking spot of the arrival airport that the autotune test adds
            File.WriteAllText(Path.Combine(dir, "standin-ground.txt"), "PARKING TARR 50.251 8.0 180 30\n");
            Environment.SetEnvironmentVariable("SIMCONNECT_STANDIN_GROUND", Path.Combine(dir, "standin-ground.txt"));
        }

        internal static T Field<T>(MainDialog main, string name)
        {
            return (T)typeof(MainDialog).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(main);
        }

        /// <summary>
        /// Runs a message loop until done or the deadline, as the program's own loop runs: not
        /// DoEvents, under which Mono fires the timers of every thread's loop.
        /// </summary>
        internal static bool Pump(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(15);
            using (ApplicationContext loop = new ApplicationContext())
            using (System.Windows.Forms.Timer check = new System.Windows.Forms.Timer { Interval = 10 })
            {
                check.Tick += (s, e) =>
                {
                    if (done() || DateTime.Now > until)
                    {
                        loop.ExitThread();
                    }
                };
                check.Start();
                Application.Run(loop);
            }
            return done();
        }

        /// <summary>Connects as the Connect button does, with the simulator's cameras.cfg in a temporary config folder.</summary>
        private static MainDialog Connect(string config)
        {
            // the stand-in opens as FSX: cameras.cfg under Microsoft/FSX of the roaming folder
            Directory.CreateDirectory(Path.Combine(config, "Microsoft", "FSX"));
            File.WriteAllText(Path.Combine(config, "Microsoft", "FSX", "cameras.cfg"), "[CameraDefinition.001]\r\nTitle = Cockpit\r\nCategory = Cockpit\r\n\r\n"
                + "[CameraDefinition.002]\r\nTitle = Tower\r\nCategory = Tower\r\nCycleHidden = Yes\r\n");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            MainDialog main = MainDialog.Instance;
            main.buttonConnect_Click(null, null);
            return main;
        }

        [Fact]
        public void ConnectReadsTheUserAircraftAndCamerasThenDisconnectTearsDown()
        {
            string xdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            MainDialog main = Connect(Path.Combine(fx.Dir, "config-" + Guid.NewGuid().ToString("N")));
            try
            {
                Assert.True(Pump(() => Field<bool>(main, "aircraftInitialized")));
                Assert.True(main.SimConnectActive);
                MainDialog.acStruct user = main.aircraftName;
                Assert.Equal(UserTitle, user.title);
                Assert.Equal(Path.Combine(fx.Dir, "SimObjects", "Airplanes", "Cub", "aircraft.cfg"), main.selectedAircraftCfg.fileName);
                Assert.Equal(new[] { "Cockpit", "Tower" }, main.categories.Select(c => c.catName).ToArray());
                Assert.True(main.categories[1].cycleHidden);
                // the per-frame and per-second loops carry the user position
                Assert.True(Pump(() => main.userPosition != null && Math.Abs(main.userPosition.Longitude - 8.01) < 1e-6));
                Assert.Equal(50.0, main.userPosition.Latitude, 6);
                Assert.False(Field<Button>(main, "buttonConnect").Enabled);
            }
            finally
            {
                main.buttonDisconnect_Click(null, null);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdg);
            }
            Assert.False(main.SimConnectActive);
            Assert.Null(Field<object>(main, "aiHandler"));
            Assert.True(Field<Button>(main, "buttonConnect").Enabled);
            Assert.False(Field<Button>(main, "buttonDisconnect").Enabled);
        }

        /// <summary>
        /// Connects, runs the test in the given mode with the connection's AiHandler, then puts the
        /// mode back and disconnects.
        /// </summary>
        internal static void WhileConnected(ProfileFixture fx, OPERATION_MODE mode, Action<MainDialog, AiHandler> test)
        {
            string xdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            OPERATION_MODE before = fx.Profile.mode;
            MainDialog main = Connect(Path.Combine(fx.Dir, "config-" + Guid.NewGuid().ToString("N")));
            try
            {
                Assert.True(Pump(() => Field<bool>(main, "aircraftInitialized")));
                fx.Profile.mode = mode;
                test(main, Field<AiHandler>(main, "aiHandler"));
            }
            finally
            {
                fx.Profile.mode = before;
                main.buttonDisconnect_Click(null, null);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdg);
            }
        }

        [Fact]
        public void CreateRepliesReachTheAircraftQueuedForTheirRequest()
        {
            WhileConnected(fx, OPERATION_MODE.LIVE, (main, handler) =>
            {
                // a parked object, then a live aircraft aloft: two create requests, one queue
                AiAircraft parked = new AiAircraft("PARK1", "p00001", 0, "Stand-in Parked", new GeoLocation(50.003, 8.015) { Heading = 180 });
                parked.trafficState = TRAFFICSTATE.PARKED;
                AiAircraft live = new AiAircraft("LIVE1", "l00001", 0, "Stand-in Live", new GeoLocation(50.2, 8.3, 5000) { Heading = 90, AirSpeed = 250 });
                live.trafficState = TRAFFICSTATE.PUSHBACK_START;
                Assert.True(handler.dispatchAiAircraft(parked));
                Assert.True(handler.dispatchAiAircraft(live));

                Assert.True(Pump(() => live.currentLoc != null && handler.staticAircraft.Contains(parked)));
                Assert.Empty(main.createSimObjectFIFO);
                Assert.NotEqual(0u, parked.objectId);
                Assert.NotEqual(parked.objectId, live.objectId);
                Assert.Same(live, handler.getAiAircraft(live.objectId));
                // the live aircraft's id is the object created at its own position
                Assert.Equal(50.2, live.currentLoc.Latitude, 4);
                Assert.Equal(8.3, live.currentLoc.Longitude, 4);
                Assert.Equal(5000, live.currentLoc.Altitude, 0);
            });
        }

        [Fact]
        public void SimAiFlightIsCreatedEnrouteWithThePlanTheRouteFinderServes()
        {
            WhileConnected(fx, OPERATION_MODE.SIMAI, (main, handler) =>
            {
                AiAircraft ac = new AiAircraft("DLH456", "3c6445", 0, "Stand-in Enroute", new GeoLocation(51.5, 8.0, 24000) { Heading = 0, AirSpeed = 420, GroundSpeed = 420 });
                ac.fromICAO = ProfileFixture.Icao;
                ac.toICAO = "TGAF";
                ac.flightnumber = "456";
                Assert.True(handler.dispatchAiAircraft(ac));

                // the route finder thread hands the request back, then the plan is flown enroute
                Assert.True(Pump(() => ac.objectId != 0 && ac.objectId != Definitions.createId));
                Assert.Equal(TRAFFICSTATE.SIMAI_ENROUTE, ac.trafficState);
                Assert.Same(ac, handler.getAiAircraft(ac.objectId));
                string plan = File.ReadAllText(ac.aifp.flightPlanFile + ".pln");
                Assert.Contains("<DepartureID>TEST</DepartureID>", plan);
                Assert.Contains("<DestinationID>TGAF</DestinationID>", plan);
            });
        }
    }
}
