using System.Collections.Generic;

namespace BellaRia
{
    /// <summary>
    /// Fixed model assignments per transponder code (BellaRia_TRANSPONDER_DB.XML).
    /// </summary>
    public class Icao24AssignmentDatabase
    {
        /// <summary>The assignments.</summary>
        public List<Icao24Assignment> TransponderAssignments = new List<Icao24Assignment>();
    }

    /// <summary>
    /// A transponder code with its aircraft type and model title; an exclusive model is used for
    /// this transponder only.
    /// </summary>
    public class Icao24Assignment
    {
        /// <summary>Transponder (ICAO 24-bit) code.</summary>
        public string icao24;
        /// <summary>Aircraft type designator.</summary>
        public string typeIcao;
        /// <summary>Simulator model title.</summary>
        public string title;
        /// <summary>True when the model is reserved for this transponder.</summary>
        public bool exclusive;
    }
}
