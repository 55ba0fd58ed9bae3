namespace BellaRia.Database
{
    /// <summary>
    /// One taxi path row: from taxi point sourceindex to targetindex (a parking index for type 3,
    /// see EdgeTypeEnum), the runway number of runway paths and the taxiway name.
    /// </summary>
    public class TaxiLinkInformation
    {
        public string icao;
        public int sourceindex;
        public int targetindex;
        public int type;
        public int rwnum;
        public string taxiWayName;
    }
}
