namespace BellaRia.Database
{
    /// <summary>
    /// One airport row of the airport database: position, longest runway and parking count.
    /// </summary>
    public class AirportInformation
    {
        public string icao;
        public double latitude;
        public double longitude;
        /// <summary>
        /// Field elevation in feet.
        /// </summary>
        public double altitude;
        /// <summary>
        /// Length of the longest runway in feet.
        /// </summary>
        public int rwlength;
        public int numpark;
        public bool civillian;
        public bool military;
        public bool slopedRunway;

        /// <summary>
        /// The airport position as a new location (altitude in feet), so callers may change it.
        /// </summary>
        public GeoLocation MyLocation
        {
            get
            {
                return new GeoLocation(latitude, longitude, altitude);
            }
        }
    }
}
