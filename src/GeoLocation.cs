namespace BellaRia
{
    /// <summary>
    /// A position with its flight state: latitude/longitude in degrees, altitude in feet MSL,
    /// speeds in knots, heading in degrees true, vertical speed in feet per minute.
    /// A class, so that list elements can be changed in place.
    /// </summary>
    public class GeoLocation
    {
        /// <summary>Latitude in degrees.</summary>
        public double Latitude { get; set; }
        /// <summary>Longitude in degrees.</summary>
        public double Longitude { get; set; }
        /// <summary>Altitude in feet MSL (20000 with OnGround = 1 places an object on the ground).</summary>
        public double Altitude { get; set; }
        /// <summary>Altitude above ground in feet.</summary>
        public double AltAGL { get; set; }
        /// <summary>Air speed in knots.</summary>
        public double AirSpeed { get; set; }
        /// <summary>Ground speed in knots.</summary>
        public double GroundSpeed { get; set; }
        /// <summary>Heading in degrees true.</summary>
        public double Heading { get; set; }
        /// <summary>Vertical speed in feet per minute.</summary>
        public double VerticalSpeed { get; set; }
        /// <summary>Pitch.</summary>
        public double Pitch { get; set; }
        /// <summary>Bank.</summary>
        public double Bank { get; set; }
        /// <summary>1 when on the ground, else 0.</summary>
        public uint OnGround { get; set; }
        /// <summary>True for a taxi point where the aircraft holds short.</summary>
        public bool HoldShort { get; set; }
        /// <summary>Free text (name of the point).</summary>
        public string Description { get; set; }

        /// <summary>
        /// An empty location (0/0).
        /// </summary>
        public GeoLocation()
        {
        }

        /// <summary>
        /// A location at lat/lon (degrees).
        /// </summary>
        public GeoLocation(double lat, double lon)
        {
            Latitude = lat;
            Longitude = lon;
        }

        /// <summary>
        /// A location at lat/lon (degrees) and altitude (ft).
        /// </summary>
        public GeoLocation(double lat, double lon, double alt)
        {
            Latitude = lat;
            Longitude = lon;
            Altitude = alt;
        }

        /// <summary>
        /// A copy of every field.
        /// </summary>
        public GeoLocation clone()
        {
            return (GeoLocation)MemberwiseClone();
        }

        /// <summary>
        /// Lat/lon as text.
        /// </summary>
        public override string ToString()
        {
            return Latitude.ToString("F6", System.Globalization.CultureInfo.InvariantCulture) + ", " +
                Longitude.ToString("F6", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
