using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using BellaRia.RunwayCam;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// The runway cameras dialog: the four observers it makes for a runway of the airport typed in.
    /// </summary>
    [Collection("Profile")]
    public class RunwayCameraTests
    {
        public RunwayCameraTests(ProfileFixture fixture)
        {
        }

        /// <summary>
        /// Types each code into the dialog's airport box in turn, then presses Create cameras; the
        /// observers it hands on, or null when it hands on none.
        /// </summary>
        private static List<Observer> CreateAfterTyping(params string[] codes)
        {
            List<Observer> created = null;
            using (RunwayCameras dlg = new RunwayCameras(new List<Observer>()))
            {
                dlg.OnCreateObservers += list => created = list;
                TextBox tbIcao = (TextBox)typeof(RunwayCameras).GetField("tbIcao", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dlg);
                foreach (string code in codes)
                {
                    tbIcao.Text = code;
                }
                typeof(RunwayCameras).GetMethod("bCreateObs_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dlg, new object[] { null, EventArgs.Empty });
            }
            return created;
        }

        [Fact]
        public void CreateMakesThresholdAndSideObservers()
        {
            List<Observer> created = CreateAfterTyping(ProfileFixture.Icao);

            Assert.NotNull(created);
            Assert.Equal(new[] { "TEST 09_THR_09", "TEST 09_THR_27", "TEST 09_MID_L", "TEST 09_MID_R" }, created.ConvertAll(o => o.szName).ToArray());
            GeoLocation thr09 = created[0].ownLoc, thr27 = created[1].ownLoc, left = created[2].ownLoc, right = created[3].ownLoc;
            Assert.Equal(8.0, thr09.Longitude, 6);
            Assert.Equal(8.03, thr27.Longitude, 6);
            // the side cameras stand 150 ft either side of the runway centre, square to the runway
            GeoLocation centre = new GeoLocation(50.0, 8.015);
            Assert.Equal(150, GeoCalc.distanceFeet(centre, left), 0);
            Assert.Equal(150, GeoCalc.distanceFeet(centre, right), 0);
            Assert.Equal(300, GeoCalc.distanceFeet(left, right), 0);
            Assert.Equal(GeoCalc.distanceFeet(left, thr09), GeoCalc.distanceFeet(left, thr27), 0);
            Assert.True(left.Latitude < 50.0 && right.Latitude > 50.0);
        }

        [Fact]
        public void CreateAfterTheCodeWasEditedToAnUnknownOneMakesNoObservers()
        {
            List<Observer> created = CreateAfterTyping(ProfileFixture.Icao, "TESX");

            Assert.Null(created);
        }
    }
}
