/*
 * Opens the exhaust effects dialog for an aircraft while an environment switch keeps it from
 * connecting to the simulator. It edits one shift and invokes the dialog's Apply handler by
 * reflection. The test then checks the adjustment stored in the shared profile's user adjustment
 * database.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BellaRia.UserAdjustment;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// The "Adjust exhaust effects" dialog: what Apply keeps for the aircraft's folder.
    /// </summary>
    [Collection("Profile")]
    public class EngineEffectTests
    {
        private readonly ProfileFixture fx;

        public EngineEffectTests(ProfileFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void ApplyKeepsTheEditedShiftsWhenTheDialogCannotReachTheSimulator()
        {
            const string folder = "Stub Effects Folder";
            AiAircraft ac = new AiAircraft("DLH1", "e00001", 0, "Stub B738 Effects", new GeoLocation(50.0, 8.0));
            ac.effectsAdjust = new EngineEffectAdjustment { aircraftFolder = folder, title = ac.title, shiftX = 1, shiftY = 2, shiftZ = 3 };
            // The previous value of the switch is kept so the finally block can restore it for
            // later tests.
            string nosim = Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN_NOSIM");
            try
            {
                Environment.SetEnvironmentVariable("SIMCONNECT_STANDIN_NOSIM", "1");
                AdjustEngineEffect dlg = new AdjustEngineEffect(ac);
                dlg.Show();
                Assert.True(dlg.IsHandleCreated);
                Func<string, object> member = name => typeof(AdjustEngineEffect).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dlg);
                Assert.Null(member("simconnect"));
                ((NumericUpDown)member("nudUD")).Value = 2.5m;
                typeof(AdjustEngineEffect).GetMethod("bApply_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dlg, new object[] { null, EventArgs.Empty });

                // Single throws unless exactly one stored entry has this folder, so a duplicate
                // left behind by Apply would fail here.
                EngineEffectAdjustment saved = fx.Profile.userAdjustDB.acEngEffectAdjust.Single(a => a.aircraftFolder == folder);
                Assert.Equal(new[] { 1, 2.5, 3 }, new[] { saved.shiftX, saved.shiftY, saved.shiftZ });
                // the aircraft's own adjustment was only copied
                Assert.Equal(2, ac.effectsAdjust.shiftY);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SIMCONNECT_STANDIN_NOSIM", nosim);
                // Removes the saved entry so later tests in the Profile collection, which share
                // this profile, do not find it.
                fx.Profile.DeleteEngEffectAdjust(folder);
            }
        }
    }
}
