/*
 * Checks GeoCalc's distance, bearing, destination point and angle difference against fixed
 * expected values, including bearings past 180 and a longitude that crosses 180.
 */
using Xunit;

namespace BellaRia.Tests
{
    /// <summary>
    /// Great-circle values of the common worked example (Land's End to John o' Groats, R = 6371 km).
    /// </summary>
    public class GeoCalcTests
    {
        private static readonly GeoLocation landsEnd = new GeoLocation(50.066389, -5.714722);
        private static readonly GeoLocation johnOGroats = new GeoLocation(58.643889, -3.07);

        [Fact]
        public void DistanceAndBearingMatchKnownValues()
        {
            // distanceFeet returns feet; × 0.3048 / 1000 turns it into kilometres, about 968.9.
            Assert.InRange(GeoCalc.distanceFeet(landsEnd, johnOGroats) * 0.3048 / 1000, 968.8, 969.0);
            Assert.InRange(GeoCalc.degreeBearing(landsEnd, johnOGroats), 9.10, 9.14);
            // westward of south: 0..360, not negative
            Assert.InRange(GeoCalc.degreeBearing(johnOGroats, landsEnd), 191.2, 191.35);
        }

        [Fact]
        public void DestinationPointMatchesKnownValueAndWrapsTheDateLine()
        {
            GeoLocation start = new GeoLocation(53.320556, -1.729722, 1200);
            // 124.8 km / 1.852 is about 67.39 nm, so the distance argument is in nautical miles,
            // and the start altitude is carried to the result.
            GeoLocation end = GeoCalc.FindPointAtDistanceFrom(start, 96.021667, 124.8 / 1.852);
            Assert.InRange(end.Latitude, 53.1878, 53.1888);
            Assert.InRange(end.Longitude, 0.1328, 0.1338);
            Assert.Equal(1200, end.Altitude);

            // 60 nm due east on the equator is one degree: 179.5 + 1 = 180.5, expected back as
            // -179.5.
            GeoLocation east = GeoCalc.FindPointAtDistanceFrom(new GeoLocation(0, 179.5), 90, 60);
            Assert.InRange(east.Longitude, -179.51, -179.49);
        }

        [Fact]
        public void AngleBetweenTakesTheShortWayAcrossNorth()
        {
            Assert.Equal(20, GeoCalc.GetAngleBetween(170, -170), 6);
            // The signed angle from 10 to 350 is -20, while GetAngleBetween360 returns 20 for the
            // same pair.
            Assert.Equal(-20, GeoCalc.GetAngleBetween(10, 350), 6);
            Assert.Equal(20, GeoCalc.GetAngleBetween360(10, 350), 6);
        }
    }
}
