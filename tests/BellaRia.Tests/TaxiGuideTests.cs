/*
 * Drives the taxi guide and gauge installer end to end: the gauge key exchange over TCP, panel.cfg
 * gauge add and remove round trips, the installer's restore button and the taxi-way sort order.
 * Tests that need a simulator connection use reflection to put a new SimConnect into the main
 * window's private simconnect field, and they restore the old value in finally. The dialogs run on
 * the test thread, so every waiting loop calls Application.DoEvents to keep window timers and
 * messages running. Panel configurations are compared as the text that Write produces from what
 * Read loaded.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using BellaRia.ConfigFiles;
using BellaRia.Database;
using BellaRia.TaxiGuide;
using Microsoft.FlightSimulator.SimConnect;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace BellaRia.Tests
{
    [Collection("Profile")]
    public class TaxiGuideTests
    {
        private readonly ProfileFixture fx;

        public TaxiGuideTests(ProfileFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>
        /// Sends a key code as the gauge does and waits, pumping the dialog's timers, for the
        /// list string the taxi guide answers.
        /// </summary>
        private static string Key(NetworkStream gauge, string code, int seconds = 10)
        {
            // The code is sent with no terminator, so one write can carry part of a code or
            // several codes, as the split and joined cases below use.
            byte[] bytes = Encoding.UTF8.GetBytes(code);
            gauge.Write(bytes, 0, bytes.Length);
            DateTime until = DateTime.Now.AddSeconds(seconds);
            byte[] buffer = new byte[4096];
            // Polls until the deadline. It returns the text of the first read that finds data, or
            // null if nothing arrived; the split-code check relies on that null after its
            // one-second wait.
            while (DateTime.Now < until)
            {
                Application.DoEvents();
                if (gauge.DataAvailable)
                {
                    return Encoding.UTF8.GetString(buffer, 0, gauge.Read(buffer, 0, buffer.Length));
                }
                System.Threading.Thread.Sleep(10);
            }
            return null;
        }

        /// <summary>
        /// Connects as the gauge once the server, started on its own thread after the dialog
        /// loads, listens.
        /// </summary>
        private static TcpClient ConnectGauge(int port)
        {
            // Retries every 50 ms for up to 10 s. Once the deadline passes, the exception filter
            // is false and the SocketException reaches the test.
            DateTime until = DateTime.Now.AddSeconds(10);
            while (true)
            {
                Application.DoEvents();
                // Each attempt uses a new TcpClient, and a client that fails to connect is closed
                // before the next try.
                TcpClient client = new TcpClient();
                try
                {
                    client.Connect(IPAddress.Loopback, port);
                    return client;
                }
                catch (SocketException) when (DateTime.Now < until)
                {
                    client.Close();
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        [Fact]
        public void GaugeKeysAddAndUndoTaxiwaysAndGetTheListsBack()
        {
            // the main window as connected: ShowTaxiRoute places the lights in the simulator
            MainDialog main = MainDialog.Instance;
            // The private simconnect field is read first so the finally block can put the original
            // value back.
            FieldInfo scField = typeof(MainDialog).GetField("simconnect", BindingFlags.Instance | BindingFlags.NonPublic);
            object before = scField.GetValue(main);
            SimConnect sc = new SimConnect("BellaRia", main.Handle, 838, null, 0);
            scField.SetValue(main, sc);
            // Binding to port 0 lets the system pick a free port. The listener is stopped so the
            // dialog's gauge server can take that port from the profile.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            fx.Profile.GaugeServerPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // on runway 09 of the test airport
            InputDialog dlg = new InputDialog(new GeoLocation(50.0, 8.01), ProfileFixture.Icao, false);
            // Show, not ShowDialog, keeps the test thread running; the server starts only after
            // the dialog loads, which ConnectGauge waits for.
            dlg.Show();
            try
            {
                using (TcpClient client = ConnectGauge(fx.Profile.GaugeServerPort))
                {
                    NetworkStream gauge = client.GetStream();

                    // The starting list begins with A and has no T entry. Its first entry, without
                    // the leading letter, is what the add key is expected to append.
                    string start = Key(gauge, "GAUGE:0:0");
                    Assert.StartsWith("A", start);
                    Assert.DoesNotContain(start.Split(';'), entry => entry.StartsWith("T"));

                    string first = start.Split(';')[0].Substring(1);
                    // After GAUGE:100:0 the list ends with that entry marked T, and GAUGE:110:0
                    // brings back exactly the starting list.
                    string added = Key(gauge, "GAUGE:100:0");
                    Assert.EndsWith(";T" + first + ";", added);

                    Assert.Equal(start, Key(gauge, "GAUGE:110:0"));

                    // a code split over two reads waits for its rest; two codes in one read are both taken
                    Assert.Null(Key(gauge, "GAUGE:10", 1));
                    // The rest completes GAUGE:100:0, which adds the same taxiway again and gives
                    // the same list as before.
                    Assert.Equal(added, Key(gauge, "0:0"));
                    // Both codes come in one write. The reply must begin with the starting list,
                    // and more text after it is allowed.
                    Assert.StartsWith(start, Key(gauge, "GAUGE:110:0GAUGE:0:0"));
                }
            }
            finally
            {
                // Closes the dialog and restores the field before disposing the SimConnect the
                // test created.
                dlg.Close();
                scField.SetValue(main, before);
                sc.Dispose();
            }
        }

        [Fact]
        public void PanelCfgGaugeAddedThenRemovedGivesTheOriginalSections()
        {
            // A new file name for each test keeps tests from sharing a file in the fixture
            // directory.
            string file = Path.Combine(fx.Dir, "panel-" + Guid.NewGuid().ToString("N") + ".cfg");
            File.WriteAllText(file, "[Window Titles]\nWindow00=Main Panel\nWindow01=GPS\n\n[Window00]\nsize_mm=1024\nident=MAIN_PANEL\ngauge00=SimIcons1024!Kneeboard Icon, 10,10\n\n"
                + "[Window01]\nsize_mm=300,200\ngauge00=fs9gps!gps_500, 0,0,300,200\n\n[Default View]\nX=0\nY=0\n\n[VCockpit01]\nfile=c172_vc.bmp\n");
            // Reading twice keeps original untouched for the final comparison with the panel that
            // gets the gauge added and then removed.
            PanelCfg original = Read(file);
            PanelCfg panel = Read(file);

            panel.AddGauges();
            string withGauge = Write(panel);
            // the gauge window comes after the two windows of the aircraft
            Assert.Contains("\nWindow02=", withGauge);
            Assert.Contains("\n[Window02]", withGauge);
            // Searching from [Window02] onward checks that type=special comes with the new window
            // and not with the aircraft's own two windows.
            Assert.Contains("type=special", withGauge.Substring(withGauge.IndexOf("[Window02]")));

            panel.RemoveGauges();
            // The comparison is on written text, so removal must give back the same sections, keys
            // and order.
            Assert.Equal(Write(original), Write(panel));
        }

        [Fact]
        public void PanelCfgWithoutWindowTitlesIsWrittenWithItsSections()
        {
            string file = Path.Combine(fx.Dir, "panel-" + Guid.NewGuid().ToString("N") + ".cfg");
            File.WriteAllText(file, "[Default View]\nX=0\nY=0\n\n[VCockpit01]\nfile=c172_vc.bmp\n");

            // With no [Window Titles] section, writing adds no window sections and keeps the other
            // sections as read.
            string written = Write(Read(file));
            Assert.Contains("[Default View]", written);
            Assert.Contains("file=c172_vc.bmp", written);
            Assert.DoesNotContain("[Window", written);
        }

        [Fact]
        public void GaugeInstallerRestoreShowsAndWritesTheRestoredPanel()
        {
            // A temporary aircraft folder with its own aircraft.cfg and Panel\panel.cfg, so the
            // real aircraft files are never touched.
            string aircraft = Path.Combine(fx.Dir, "aircraft-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(aircraft, "Panel"));
            File.WriteAllText(Path.Combine(aircraft, "aircraft.cfg"), "[fltsim.0]\ntitle=Test\n");
            string panel = Path.Combine(aircraft, "Panel", "panel.cfg");
            File.WriteAllText(panel, "[Window Titles]\nWindow00=Main Panel\n\n[Window00]\nsize_mm=1024\n\n[VCockpit01]\nfile=c172_vc.bmp\n");
            MainDialog main = MainDialog.Instance;
            FieldInfo scField = typeof(MainDialog).GetField("simconnect", BindingFlags.Instance | BindingFlags.NonPublic);
            object before = scField.GetValue(main);
            string airFileBefore = main.airFile;
            SimConnect sc = new SimConnect("BellaRia", main.Handle, 838, null, 0);
            scField.SetValue(main, sc);
            // The installer works on the aircraft whose cfg path is in main.airFile, so that path
            // points at the temporary folder until finally.
            main.airFile = Path.Combine(aircraft, "aircraft.cfg");
            // answers the installer's message boxes
            Timer okay = new Timer { Interval = 50 };
            // Every 50 ms, closes any open message box so the installer's modal boxes don't block
            // the handler calls. OpenForms is copied first because closing a form changes that
            // collection.
            okay.Tick += (sender, e) =>
            {
                foreach (Form box in new System.Collections.ArrayList(Application.OpenForms))
                {
                    if (box.GetType().Name == "MessageBoxForm")
                    {
                        box.Close();
                    }
                }
            };
            okay.Start();
            try
            {
                using (GaugeInstaller dlg = new GaugeInstaller())
                {
                    // The private gauge list is read by reflection to check what the dialog shows
                    // after restore.
                    ListBox gauges = (ListBox)typeof(GaugeInstaller).GetField("lbGauges", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dlg);
                    Click(dlg, "bAddGauge_Click");
                    Click(dlg, "bWriteCfg_Click");
                    // Adding and then writing puts the gauge's entry into panel.cfg.
                    Assert.Contains("Melbetra TaxiGuide", File.ReadAllText(panel));

                    Click(dlg, "buttonRestorePanel_Click");
                    // Restore leaves a single list entry, Main Panel, and the next write drops the
                    // gauge entry from the file.
                    Assert.StartsWith("00: Main Panel", Assert.Single(gauges.Items).ToString());
                    Click(dlg, "bWriteCfg_Click");
                    Assert.DoesNotContain("Melbetra TaxiGuide", File.ReadAllText(panel));
                }
            }
            finally
            {
                // Stops the message-box timer and restores airFile and the field before disposing
                // the test's SimConnect.
                okay.Dispose();
                main.airFile = airFileBefore;
                scField.SetValue(main, before);
                sc.Dispose();
            }
        }

        [Fact]
        public void TaxiWayCompareAgreesBothWaysForNamedGatesAndUnnamedLinks()
        {
            TaxiWayCompare compare = new TaxiWayCompare(new GeoLocation(50.0, 8.0));
            Edge named = new Edge { TaxiWayName = "A" }, gate = new Edge { TaxiWayName = "GATE 1" }, unnamed = new Edge { TaxiWayName = "" };
            // Each pair is checked in both argument orders: a named taxiway sorts before a gate,
            // and a gate sorts before an unnamed edge.
            Assert.True(compare.Compare(named, gate) < 0 && compare.Compare(gate, named) > 0);
            Assert.True(compare.Compare(gate, unnamed) < 0 && compare.Compare(unnamed, gate) > 0);
        }

        private static void Click(object form, string handler)
        {
            // Invokes the named private handler with a null sender and empty EventArgs, without
            // going through the button.
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        private static PanelCfg Read(string file)
        {
            PanelCfg cfg = new PanelCfg(new FileInfo(file));
            // The object ReadData returns is closed right after, so the file is not left open.
            cfg.ReadData(new StreamReader(file)).Close();
            return cfg;
        }

        private static string Write(PanelCfg cfg)
        {
            // The writer is flushed before ToArray, or buffered text would be missing. The
            // StreamWriter's default UTF-8 encoding matches the decode.
            MemoryStream ms = new MemoryStream();
            StreamWriter sw = new StreamWriter(ms);
            cfg.WriteData(sw);
            sw.Flush();
            return Encoding.UTF8.GetString(ms.ToArray());
        }
    }
}
