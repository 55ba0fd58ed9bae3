using System.IO;
using System.Xml.Linq;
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
        public void SettingChangedByDialogOkIsInProfileXmlReadBack()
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
                p.WriteXML();

                XElement xml = XElement.Load(p.configFile);
                Assert.Equal("VICTOR", (string)xml.Element("routeType"));
                Assert.Equal("PROGRAM", (string)xml.Element("simAiTakeoff"));

                p.parameters = new Parameters();
                p.ReadXML();
                using (SimAISettings dlg = new SimAISettings())
                {
                    Assert.Equal(ROUTING_TYPE.VICTOR, dlg.cbRouteType.SelectedItem);
                    Assert.Equal(SIMAI_OPMODE.PROGRAM, dlg.cbTakeoff.SelectedItem);
                    Assert.Equal(SIMAI_OPMODE.SIMULATOR, dlg.cbTaxiIn.SelectedItem);
                }
            }
            finally
            {
                p.parameters = saved;
                foreach (string file in new[] { p.configFile, p.icao24DbFile, p.userAdjustmentsDbFile, p.offlineModelsFile })
                {
                    File.Delete(file);
                }
            }
        }
    }
}
