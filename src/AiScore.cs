namespace BellaRia
{
    /// <summary>
    /// A candidate model found during model selection.
    /// </summary>
    public class AiScore
    {
        /// <summary>Simulator model title.</summary>
        public string modelName;
        /// <summary>atc_airline of the model.</summary>
        public string airline;
        /// <summary>Aircraft type designator shown for the flight.</summary>
        public string icao;
        /// <summary>True for a cargo model.</summary>
        public bool isCargo;

        /// <summary>
        /// A candidate with title, airline and cargo flag.
        /// </summary>
        public AiScore(string modelName, string airline, bool isCargo)
        {
            this.modelName = modelName;
            this.airline = airline;
            this.isCargo = isCargo;
        }
    }
}
