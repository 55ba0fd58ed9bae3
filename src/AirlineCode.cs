namespace BellaRia
{
    /// <summary>
    /// An airline of the ICAO database (BellaRia_ICAO_DB.XML): its ICAO code, a one-letter
    /// category, its name and its radio callsign.
    /// </summary>
    public class AirlineCode
    {
        /// <summary>ICAO airline designator, e.g. "DLH".</summary>
        public string ICAO;
        /// <summary>One-letter category (e.g. "H" private, "Z" military); not evaluated.</summary>
        public string Category;
        /// <summary>Airline name, e.g. "Lufthansa".</summary>
        public string Name;
        /// <summary>Radio callsign, e.g. "LUFTHANSA".</summary>
        public string Callsign;

        /// <summary>
        /// Empty entry, for XmlSerializer and object initializers.
        /// </summary>
        public AirlineCode()
        {
        }

        /// <summary>
        /// Entry with code, category and name.
        /// </summary>
        public AirlineCode(string icao, string category, string name)
        {
            ICAO = icao;
            Category = category;
            Name = name;
        }
    }
}
