using System.Collections.Generic;

namespace BellaRia
{
    /// <summary>
    /// The ICAO database (Default\BellaRia_ICAO_DB.XML): aircraft types with range and runway
    /// length, airlines, and airport descriptions.
    /// </summary>
    public class IcaoAssignmentDatabase
    {
        /// <summary>Aircraft type designators.</summary>
        public List<AircraftCode> AircraftCodes = new List<AircraftCode>();
        /// <summary>Airline designators.</summary>
        public List<AirlineCode> AirlineCodes = new List<AirlineCode>();
        /// <summary>Airports with IATA code and description.</summary>
        public List<AirportCode> AirportCodes = new List<AirportCode>();
    }

    /// <summary>
    /// An aircraft type: ICAO designator, range in nm and needed runway length in ft.
    /// </summary>
    public class AircraftCode
    {
        /// <summary>Type designator, e.g. "B738".</summary>
        public string ICAO;
        /// <summary>Range in nm.</summary>
        public int Range;
        /// <summary>Needed runway length in ft.</summary>
        public int RunwayLength;
    }

    /// <summary>
    /// An airport: ICAO code, IATA code and description.
    /// </summary>
    public class AirportCode
    {
        /// <summary>ICAO code, e.g. "EDDF".</summary>
        public string icao;
        /// <summary>IATA code, e.g. "FRA".</summary>
        public string iata;
        /// <summary>Description, e.g. "Frankfurt Main".</summary>
        public string description;
    }
}
