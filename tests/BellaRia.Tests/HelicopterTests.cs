using System.Collections.Generic;
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// A helicopter this client flies itself: where its plan has it after some seconds.
    /// </summary>
    public class HelicopterTests
    {
        [Fact]
        public void HoversUpAtThePadThenCruisesAtTheWaypointSpeedUntilArrived()
        {
            GeoLocation pad = new GeoLocation(50.0, 8.5, 0);
            GeoLocation hover = GeoCalc.FindPointAtDistanceFrom(pad, 0, 50 / Definitions.NmInFeet);
            hover.Altitude = 70;
            GeoLocation cruise = GeoCalc.FindPointAtDistanceFrom(pad, 0, 10);
            cruise.Altitude = 1070;
            cruise.AirSpeed = 90;
            List<GeoLocation> path = new List<GeoLocation>() { pad, hover, cruise };
            bool arrived;

            // 70 ft at 500 ft/min take 8.4 s: half way up after 4.2 s
            GeoLocation pos = AiHandler.HeloPositionAt(path, 4.2, out arrived);
            Assert.False(arrived);
            Assert.Equal(35, pos.Altitude, 1);
            Assert.InRange(GeoCalc.distanceFeet(pad, pos), 24, 26);

            // then 90 kt: half of the 10 nm leg after 200 s more, half way to its height
            pos = AiHandler.HeloPositionAt(path, 208.4, out arrived);
            Assert.False(arrived);
            Assert.Equal(570, pos.Altitude, 0);
            Assert.InRange(GeoCalc.distanceFeet(hover, pos) / Definitions.NmInFeet, 4.95, 5.0);
            Assert.InRange(pos.Heading, 0, 0.01);

            pos = AiHandler.HeloPositionAt(path, 409, out arrived);
            Assert.True(arrived);
            Assert.Equal(cruise.Latitude, pos.Latitude, 9);
        }
    }
}
