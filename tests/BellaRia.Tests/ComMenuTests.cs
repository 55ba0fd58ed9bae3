/*
 * Drives the dialog's COM frequency menu through its nonpublic members by reflection. The first
 * test swaps a SimConnect object into the dialog's simconnect field, sends the show-frequencies
 * menu event and then a menu pick, and reads the menu text built after each. The second test
 * checks the BCD conversion used for the value sent to COM1. Both use the single MainDialog
 * instance, so the first test puts back the field it replaced.
 */
using System;
using System.Reflection;
using BellaRia.Database;
using Microsoft.FlightSimulator.SimConnect;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// The in-sim "Show available COMs" menu: its pages of frequencies and the BCD value a pick
    /// sends to COM1.
    /// </summary>
    [Collection("Profile")]
    public class ComMenuTests
    {
        private readonly ProfileFixture fixture;

        public ComMenuTests(ProfileFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Finds a nonpublic instance method by name and invokes it. A name with no such method
        /// makes GetMethod return null, and the call then throws.
        /// </summary>
        internal static object Call(MainDialog dialog, string method, params object[] args)
        {
            return typeof(MainDialog).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, args);
        }

        private static object Field(MainDialog dialog, string name)
        {
            return typeof(MainDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
        }

        /// <summary>
        /// The menu text is a run of null-separated entries closed by a double null. The closing
        /// pair is checked and cut off before splitting, so no empty entry follows the last one.
        /// </summary>
        private static string[] MenuEntries(MainDialog dialog)
        {
            object menu = Field(dialog, "menuText");
            string text = (string)menu.GetType().GetField("text").GetValue(menu);
            Assert.EndsWith("\0\0", text);
            return text.Substring(0, text.Length - 2).Split('\0');
        }

        private static void Receive(MainDialog dialog, SimConnect sc, uint eventId, uint data)
        {
            Call(dialog, "simconnect_OnRecvEvent", sc, new SIMCONNECT_RECV_EVENT { uEventID = eventId, dwData = data });
        }

        [Fact]
        public void MenuPickListsNearbyFrequenciesNinePerPageAndNextShowsTheRest()
        {
            // Eleven frequencies 0.025 MHz apart, 118.000 to 118.250: a first page of nine leaves
            // two for the next page.
            for (int i = 0; i < 11; i++)
            {
                fixture.Profile.rwDB.AddComRadio(new ComRadioInformation { icao = ProfileFixture.Icao, frequency = 118.0 + i * 0.025, type = 6, name = "TWR" + i });
            }
            MainDialog dialog = MainDialog.Instance;
            SimConnect sc = new SimConnect("BellaRia", IntPtr.Zero, 0, null, 0);
            FieldInfo scField = typeof(MainDialog).GetField("simconnect", BindingFlags.Instance | BindingFlags.NonPublic);
            object before = scField.GetValue(dialog);
            try
            {
                scField.SetValue(dialog, sc);
                dialog.userPosition = new GeoLocation(50.001, 8.015);

                Receive(dialog, sc, (uint)MainDialog.MENU_EVENTS.SHOW_FREQUENCIES, 201);
                string[] page = MenuEntries(dialog);
                // Title, prompt, nine frequencies (118.000 at index 2 up to 118.200 at index 10)
                // and Next make twelve entries.
                Assert.Equal(12, page.Length);
                Assert.Equal("LLTX", page[0]);
                Assert.Equal("COM:", page[1]);
                Assert.Equal("TEST TOWER: 118.000", page[2]);
                Assert.Equal("TEST TOWER: 118.200", page[10]);
                Assert.Equal("Next", page[11]);

                // Next is the tenth selectable entry after the nine frequencies, so MENU_SELECT_10
                // pages on.
                Receive(dialog, sc, (uint)MainDialog.EVENTS.COM_RADIO, (uint)SIMCONNECT_TEXT_RESULT.MENU_SELECT_10);
                page = MenuEntries(dialog);
                Assert.Equal(new[] { "LLTX", "COM:", "TEST TOWER: 118.225", "TEST TOWER: 118.250" }, page);
                Assert.Equal(2, ((System.Collections.Generic.List<double>)Field(dialog, "menuFrequencies")).Count);
            }
            finally
            {
                scField.SetValue(dialog, before);
                sc.Dispose();
            }
        }

        [Fact]
        public void Dec2BcdPutsEachDecimalDigitInItsOwnNibble()
        {
            MainDialog dialog = MainDialog.Instance;
            Assert.Equal(0x12345u, Call(dialog, "Dec2Bcd", 12345u));
            // Convert.ToUInt32 rounds to the nearest value, so 118.0 * 100 gives 11800, and each
            // of its decimal digits becomes one hex nibble: 0x11800.
            Assert.Equal(0x11800u, Call(dialog, "Dec2Bcd", Convert.ToUInt32(118.0 * 100)));
            Assert.Equal(0u, Call(dialog, "Dec2Bcd", 0u));
        }
    }
}
