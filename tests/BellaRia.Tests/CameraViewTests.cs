using System;
using System.IO;
using BellaRia.ConfigFiles;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// The AI view: how many VIEW_MODE presses reach the "Airtraffic" cameras of a cameras.cfg,
    /// and the patch "Enable AI view" makes to the simulator's cameras.cfg.
    /// </summary>
    public class CameraViewTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "bellaria-cameras-" + Guid.NewGuid().ToString("N") + ".cfg");

        public void Dispose()
        {
            File.Delete(file);
        }

        private static string Camera(int number, string category, bool hidden)
        {
            return "[CameraDefinition." + number.ToString("000") + "]\r\nTitle = " + category + " view\r\nOrigin = Center\r\nCategory = " + category + "\r\n"
                + (hidden ? "CycleHidden = Yes\r\n" : "") + "\r\n";
        }

        [Fact]
        public void ViewStepsCountCyclingCategoriesBeforeAirtraffic()
        {
            File.WriteAllText(file, Camera(1, "Cockpit", false) + Camera(2, "Outside", true) + Camera(3, "Tower", false) + Camera(4, "Airtraffic", false));
            Assert.Equal(2, MainDialog.AirtrafficViewSteps(new CamerasCfg(file).categories));

            File.WriteAllText(file, Camera(1, "Cockpit", false) + Camera(2, "Airtraffic", true));
            Assert.Equal(-1, MainDialog.AirtrafficViewSteps(new CamerasCfg(file).categories));

            File.WriteAllText(file, Camera(1, "Cockpit", false) + Camera(2, "Outside", false));
            Assert.Equal(-1, MainDialog.AirtrafficViewSteps(new CamerasCfg(file).categories));
        }

        [Fact]
        public void PatchAddsTheAirtrafficCameraOnce()
        {
            File.WriteAllText(file, Camera(1, "Cockpit", false) + Camera(2, "Outside", false));

            Assert.True(MainDialog.PatchCamerasCfg(file));
            CamerasCfg patched = new CamerasCfg(file);
            Assert.Equal(3, patched.cameraDefinitions.Count);
            Assert.Equal("[CameraDefinition.003]", patched.cameraDefinitions[2].Title.Trim());
            Assert.Equal(2, MainDialog.AirtrafficViewSteps(patched.categories));

            string text = File.ReadAllText(file);
            Assert.False(MainDialog.PatchCamerasCfg(file));
            Assert.Equal(text, File.ReadAllText(file));
        }

        [Fact]
        public void PatchShowsAHiddenAirtrafficCategory()
        {
            File.WriteAllText(file, Camera(1, "Cockpit", false) + Camera(2, "Airtraffic", true));

            Assert.True(MainDialog.PatchCamerasCfg(file));
            CamerasCfg patched = new CamerasCfg(file);
            Assert.Equal(2, patched.cameraDefinitions.Count);
            Assert.Equal(1, MainDialog.AirtrafficViewSteps(patched.categories));
        }
    }
}
