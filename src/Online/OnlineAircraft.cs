namespace BellaRia
{
    /// <summary>
    /// One flight as reported by a live traffic source. The online clients put these into
    /// MainDialog._aircraftList; AiHandler.GetNewAiAircraft and AiAircraft.InitFlightData,
    /// AddWaypoint and RefreshData take them from there.
    /// </summary>
    public class OnlineAircraft
    {
        /// <summary>
        /// Unique id of the flight at its source: the transponder code (hex for OpenSky, decimal
        /// for RealTraffic) or the FlightAware flight id.
        /// </summary>
        public string icao24;

        /// <summary>
        /// ATC callsign, e.g. "DLH123"; the registration when the source gives no callsign.
        /// </summary>
        public string callsign;

        /// <summary>
        /// Departure and arrival airport codes, null when the source does not know them.
        /// </summary>
        public string from;
        public string to;

        /// <summary>
        /// ICAO aircraft type designator (e.g. "A320"), null when unknown.
        /// </summary>
        public string type;

        public string flightnumber;
        public string tailnumber;

        /// <summary>
        /// Reported position: lat/lon, Altitude (ft MSL, 0 on the ground), Heading (deg true),
        /// GroundSpeed and AirSpeed (kt), VerticalSpeed (fpm), OnGround (0/1).
        /// </summary>
        public GeoLocation position;
    }
}
