using System;

namespace BellaRia
{
    /// <summary>
    /// Great-circle calculations. Angles in degrees true (unless named Radians), offsets in nm,
    /// distances in feet.
    /// </summary>
    public static class GeoCalc
    {
        /// <summary>Mean earth radius in feet (6371 km).</summary>
        public const double EarthRadiusFeet = 6371000.0 / 0.3048;

        /// <summary>
        /// Degrees to radians.
        /// </summary>
        public static double DegreesToRadians(double deg)
        {
            return deg * Math.PI / 180.0;
        }

        /// <summary>
        /// Radians to degrees.
        /// </summary>
        public static double RadiansToDegrees(double rad)
        {
            return rad * 180.0 / Math.PI;
        }

        /// <summary>
        /// Great-circle distance in feet.
        /// </summary>
        public static double distanceFeet(GeoLocation a, GeoLocation b)
        {
            return distanceFeet(a.Latitude, a.Longitude, b.Latitude, b.Longitude);
        }

        /// <summary>
        /// Great-circle distance in feet (haversine).
        /// </summary>
        public static double distanceFeet(double lat1, double lon1, double lat2, double lon2)
        {
            double p1 = DegreesToRadians(lat1);
            double p2 = DegreesToRadians(lat2);
            double dp = p2 - p1;
            double dl = DegreesToRadians(lon2 - lon1);
            double h = Math.Sin(dp / 2) * Math.Sin(dp / 2) + Math.Cos(p1) * Math.Cos(p2) * Math.Sin(dl / 2) * Math.Sin(dl / 2);
            return 2 * EarthRadiusFeet * Math.Atan2(Math.Sqrt(h), Math.Sqrt(Math.Max(0, 1 - h)));
        }

        /// <summary>
        /// Initial true bearing in radians (-pi..pi) from point 1 to point 2.
        /// </summary>
        public static double bearing(double lat1, double lon1, double lat2, double lon2)
        {
            double p1 = DegreesToRadians(lat1);
            double p2 = DegreesToRadians(lat2);
            double dl = DegreesToRadians(lon2 - lon1);
            double y = Math.Sin(dl) * Math.Cos(p2);
            double x = Math.Cos(p1) * Math.Sin(p2) - Math.Sin(p1) * Math.Cos(p2) * Math.Cos(dl);
            return Math.Atan2(y, x);
        }

        /// <summary>
        /// Initial true bearing in degrees 0..360 from one point to another (0 for the same point).
        /// </summary>
        public static double degreeBearing(GeoLocation from, GeoLocation to)
        {
            double deg = RadiansToDegrees(bearing(from.Latitude, from.Longitude, to.Latitude, to.Longitude));
            return (deg + 360.0) % 360.0;
        }

        /// <summary>
        /// The point at distanceNm along bearingDeg from start: a clone of start (altitude,
        /// heading, speeds kept) with the new latitude/longitude.
        /// </summary>
        public static GeoLocation FindPointAtDistanceFrom(GeoLocation start, double bearingDeg, double distanceNm)
        {
            double d = distanceNm * Definitions.NmInFeet / EarthRadiusFeet;
            double b = DegreesToRadians(bearingDeg);
            double p1 = DegreesToRadians(start.Latitude);
            double l1 = DegreesToRadians(start.Longitude);
            double p2 = Math.Asin(Math.Sin(p1) * Math.Cos(d) + Math.Cos(p1) * Math.Sin(d) * Math.Cos(b));
            double l2 = l1 + Math.Atan2(Math.Sin(b) * Math.Sin(d) * Math.Cos(p1), Math.Cos(d) - Math.Sin(p1) * Math.Sin(p2));
            GeoLocation result = start.clone();
            result.Latitude = RadiansToDegrees(p2);
            result.Longitude = (RadiansToDegrees(l2) + 540.0) % 360.0 - 180.0;
            return result;
        }

        /// <summary>
        /// Signed smallest difference b - a in degrees, in (-180, 180].
        /// </summary>
        public static double GetAngleBetween(double a, double b)
        {
            double diff = (b - a) % 360.0;
            if (diff <= -180.0)
                diff += 360.0;
            else if (diff > 180.0)
                diff -= 360.0;
            return diff;
        }

        /// <summary>
        /// Unsigned smallest difference between two headings in degrees, 0..180.
        /// </summary>
        public static double GetAngleBetween360(double a, double b)
        {
            return Math.Abs(GetAngleBetween(a, b));
        }

        /// <summary>
        /// Signed smallest difference b - a in radians, in (-pi, pi].
        /// </summary>
        public static double GetAngleBetweenRadians(double a, double b)
        {
            return DegreesToRadians(GetAngleBetween(RadiansToDegrees(a), RadiansToDegrees(b)));
        }

        /// <summary>
        /// Heading difference a - b in radians, normalised to (-pi, pi].
        /// </summary>
        public static double heading_delta(double a, double b)
        {
            double diff = (a - b) % (2 * Math.PI);
            if (diff <= -Math.PI)
                diff += 2 * Math.PI;
            else if (diff > Math.PI)
                diff -= 2 * Math.PI;
            return diff;
        }
    }
}
