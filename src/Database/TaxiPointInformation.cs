namespace BellaRia.Database
{
    /// <summary>
    /// One taxi point row: index within the airport, position, the orientation flag and the point
    /// type of the scenery (1 normal, from 2 on hold-short kinds).
    /// </summary>
    public class TaxiPointInformation
    {
        public string icao;
        public int index;
        public double latitude;
        public double longitude;
        public int flag;
        public int type;
    }
}
