using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace BellaRia
{
    /// <summary>
    /// Fetches METAR reports from the aviation weather service named by profile.MetarUrl:
    /// GET {MetarUrl}?ids=EDDF,EDDM&amp;format=raw answers the reports as text, one a line.
    /// Failures are logged and kept in LastError; the caller gets what could be read.
    /// </summary>
    public class NoaaClient
    {
        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// The error of the last fetch, null when the service answered.
        /// </summary>
        public string LastError { get; private set; }

        /// <summary>
        /// The reports of the given stations by station; a station the service does not know is
        /// missing from the result.
        /// </summary>
        public Dictionary<string, Metar> GetMetars(IEnumerable<string> stations)
        {
            LastError = null;
            List<string> ids = new List<string>();
            foreach (string s in stations)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    ids.Add(s.Trim().ToUpperInvariant());
                }
            }
            if (ids.Count == 0)
            {
                return new Dictionary<string, Metar>();
            }
            try
            {
                string url = (profile.MetarUrl ?? "").TrimEnd('/') + "?ids=" + Uri.EscapeDataString(string.Join(",", ids)) + "&format=raw";
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 10000;
                request.UserAgent = "BellaRia";
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return ParseReports(reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                profile.logIt("METAR: " + ex.Message);
                return new Dictionary<string, Metar>();
            }
        }

        /// <summary>
        /// Reads a text answer, one report a line (lines that are no report, like date lines, are
        /// skipped); the first report of a station counts.
        /// </summary>
        public static Dictionary<string, Metar> ParseReports(string text)
        {
            Dictionary<string, Metar> result = new Dictionary<string, Metar>();
            foreach (string line in (text ?? "").Split('\n'))
            {
                Metar m = Metar.Parse(line);
                if (m != null && !result.ContainsKey(m.station))
                {
                    result.Add(m.station, m);
                }
            }
            return result;
        }
    }
}
