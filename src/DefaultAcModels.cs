using System.Collections.Generic;

namespace BellaRia
{
    /// <summary>
    /// The simulator's own default aircraft per aircraft type, the last fallback of the model
    /// selection when no installed AI model fits a flight.
    /// </summary>
    public class DefaultAcModels
    {
        /// <summary>Default model per type designator.</summary>
        public List<DefaultAcModel> modelList = new List<DefaultAcModel>();

        /// <summary>
        /// Fills the list with the FSX default aircraft.
        /// </summary>
        public DefaultAcModels()
        {
            Add("Airbus A321 Paint1", "A318", "A319", "A320", "A321");
            Add("Boeing 737-800 Paint1", "B733", "B734", "B735", "B736", "B737", "B738", "B739", "B752", "B753");
            Add("Boeing 747-400 Paint1", "B741", "B742", "B743", "B744", "B748", "B762", "B763", "B764",
                "B772", "B773", "B77L", "B77W", "B788", "B789", "B78X", "A332", "A333", "A343", "A346", "A359", "A35K", "A388");
            Add("Bombardier CRJ700 Paint1", "CRJ1", "CRJ2", "CRJ7", "CRJ9", "CRJX", "E170", "E175", "E190", "E195", "E145", "E135");
            Add("De Havilland Dash 8-100 Paint1", "DH8A", "DH8B", "DH8C", "DH8D", "AT43", "AT45", "AT72", "AT75", "AT76", "SF34");
            Add("Learjet 45 Paint1", "LJ35", "LJ45", "LJ60", "C25A", "C25B", "C560", "C56X", "C680", "C750", "CL30", "CL60", "GLF4", "GLF5", "GLEX", "F2TH", "F900", "FA7X", "E55P");
            Add("Beech King Air 350 Paint1", "B350", "BE20", "BE9L", "PC12");
            Add("Cessna Grand Caravan Paint1", "C208");
            Add("Beech Baron 58 Paint1", "BE58", "BE55", "PA34", "DA42", "P68");
            Add("Mooney Bravo", "M20P", "M20T", "M20M", "SR22", "SR20");
            Add("Cessna Skyhawk 172SP Paint1", "C150", "C152", "C172", "C182", "DA40", "DV20");
            Add("Piper Cherokee 180 Paint1", "P28A", "P28B", "P28R", "PA28");
            Add("Bell 206B JetRanger Paint1", "B06", "B407", "EC35", "EC45", "AS50", "R44");
            Add("AgustaWestland EH101", "EH10");
        }

        private void Add(string title, params string[] types)
        {
            foreach (string t in types)
            {
                modelList.Add(new DefaultAcModel(t, title));
            }
        }
    }

    /// <summary>
    /// A type designator with its default model title.
    /// </summary>
    public class DefaultAcModel
    {
        /// <summary>Type designator.</summary>
        public string ICAO;
        /// <summary>Title of the default model.</summary>
        public string defaultModel;

        /// <summary>
        /// Entry for a type and its default title.
        /// </summary>
        public DefaultAcModel(string icao, string defaultModel)
        {
            ICAO = icao;
            this.defaultModel = defaultModel;
        }
    }
}
