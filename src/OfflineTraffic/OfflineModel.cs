namespace BellaRia.OfflineTraffic
{
    /// <summary>
    /// A model used for offline traffic (helicopter, military or GA plane), with the airport ICAO
    /// prefix it prefers and the rotor attachment offsets.
    /// </summary>
    public class OfflineModel
    {
        /// <summary>Simulator model title.</summary>
        public string title;
        /// <summary>Aircraft type designator.</summary>
        public string icaoCode;
        /// <summary>Airport ICAO prefix this model is preferred at (empty: anywhere).</summary>
        public string icaoPreference = "";
        /// <summary>True for a military livery.</summary>
        public bool isMilitary;
        /// <summary>True when the model has the flight model that this program flies itself.</summary>
        public bool melbetraFDE;
        /// <summary>True when a separate rotor object is attached.</summary>
        public bool attachRotor;
        /// <summary>Rotor offset sideways.</summary>
        public double shiftX;
        /// <summary>Rotor offset vertical.</summary>
        public double shiftY;
        /// <summary>Rotor offset forward.</summary>
        public double shiftZ;
        /// <summary>Rotor pitch.</summary>
        public double shiftPitch;

        /// <summary>
        /// Empty model, for XmlSerializer.
        /// </summary>
        public OfflineModel()
        {
        }

        /// <summary>
        /// A model with title, type and military flag.
        /// </summary>
        public OfflineModel(string title, string icaoCode, bool isMilitary)
        {
            this.title = title;
            this.icaoCode = icaoCode;
            this.isMilitary = isMilitary;
        }

        /// <summary>
        /// A model with title, type, military flag and flight-model flag.
        /// </summary>
        public OfflineModel(string title, string icaoCode, bool isMilitary, bool melbetraFDE)
            : this(title, icaoCode, isMilitary)
        {
            this.melbetraFDE = melbetraFDE;
        }
    }
}
