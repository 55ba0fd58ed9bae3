/*
 * Checks that the SimAI settings dialog writes its combo box choices into the shared profile's
 * parameters on SaveSettings, and that a newly opened dialog shows them again. The test swaps in a
 * fresh Parameters object and puts the original back in finally, because every test in the Profile
 * collection shares the one fixture profile.
 */
using Xunit;

namespace BellaRia.Tests
{
    [Collection("Profile")]
    public class SettingsTests
    {
        private readonly ProfileFixture fx;

        public SettingsTests(ProfileFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void SettingChangedByDialogOkIsInTheProfileAndShownAgain()
        {
            Definitions p = fx.Profile;
            Parameters saved = p.parameters;
            try
            {
                p.parameters = new Parameters();
                using (SimAISettings dlg = new SimAISettings())
                {
                    dlg.cbRouteType.SelectedItem = ROUTING_TYPE.VICTOR;
                    dlg.cbTakeoff.SelectedItem = SIMAI_OPMODE.PROGRAM;
                    dlg.SaveSettings();
                }
                Assert.Equal(ROUTING_TYPE.VICTOR, p.RouteType);
                Assert.Equal(SIMAI_OPMODE.PROGRAM, p.parameters.simAiTakeoff);

                using (SimAISettings dlg = new SimAISettings())
                {
                    Assert.Equal(ROUTING_TYPE.VICTOR, dlg.cbRouteType.SelectedItem);
                    Assert.Equal(SIMAI_OPMODE.PROGRAM, dlg.cbTakeoff.SelectedItem);
                    // The taxi-in box was never changed, so it shows the value held by the fresh
                    // Parameters object.
                    Assert.Equal(SIMAI_OPMODE.SIMULATOR, dlg.cbTaxiIn.SelectedItem);
                }
            }
            finally
            {
                p.parameters = saved;
            }
        }
    }
}
