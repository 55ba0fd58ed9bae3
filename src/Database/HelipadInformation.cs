namespace BellaRia.Database
{
    /// <summary>
    /// One helipad row of the airport database (altitude in feet).
    /// </summary>
    public class HelipadInformation
    {
        public string icao;
        public double latitude;
        public double longitude;
        public double altitude;
        public double heading;
    }
}
