using System.Collections.Generic;

namespace BellaRia
{
    /// <summary>
    /// Counts how often each runway of an airport is used by AI takeoffs and landings.
    /// </summary>
    public class RunwayStats
    {
        private static RunwayStats instance;

        /// <summary>Use count per airport ICAO and runway id.</summary>
        public Dictionary<string, Dictionary<string, int>> usage = new Dictionary<string, Dictionary<string, int>>();

        /// <summary>
        /// The one statistics object of the program.
        /// </summary>
        public static RunwayStats Instance
        {
            get
            {
                if (instance == null) instance = new RunwayStats();
                return instance;
            }
        }

        private RunwayStats()
        {
        }

        /// <summary>
        /// Counts one use of runway rwId at airport icao.
        /// </summary>
        public void AddRwyStat(string icao, string rwId)
        {
            if (icao == null || rwId == null)
                return;
            Dictionary<string, int> runways;
            if (!usage.TryGetValue(icao, out runways))
            {
                runways = new Dictionary<string, int>();
                usage[icao] = runways;
            }
            int count;
            runways.TryGetValue(rwId, out count);
            runways[rwId] = count + 1;
        }
    }
}
