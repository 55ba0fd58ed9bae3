using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace BellaRia
{
    /// <summary>
    /// Reads the current UTC from the time server named by profile.TimeUrl: the Date header of
    /// its answer, or a date in its body when there is no header. When the server fails, the
    /// local clock is used and FromServer is false.
    /// </summary>
    public class GoogleTimeClient
    {
        private Definitions profile = Definitions.Instance;

        /// <summary>
        /// Whether the last GetUtcTime came from the server.
        /// </summary>
        public bool FromServer { get; private set; }

        /// <summary>
        /// Server time minus local clock at the last successful read.
        /// </summary>
        public TimeSpan Offset { get; private set; }

        /// <summary>
        /// The current UTC as the server gives it, else the local clock's.
        /// </summary>
        public DateTime GetUtcTime()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(profile.TimeUrl);
                request.Timeout = 3000;
                request.UserAgent = "BellaRia";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    string header = response.Headers[HttpResponseHeader.Date];
                    DateTime? server = ParseServerTime(header, string.IsNullOrEmpty(header) ? reader.ReadToEnd() : null);
                    if (server != null)
                    {
                        Offset = server.Value - DateTime.UtcNow;
                        FromServer = true;
                        return server.Value;
                    }
                }
                profile.logIt("Time server gave no time");
            }
            catch (Exception ex)
            {
                profile.logIt("Time server: " + ex.Message);
            }
            FromServer = false;
            return DateTime.UtcNow;
        }

        /// <summary>
        /// UTC from an HTTP Date header (RFC 1123), else from a body holding a date (e.g. ISO
        /// 8601); null when neither holds one.
        /// </summary>
        public static DateTime? ParseServerTime(string dateHeader, string body)
        {
            DateTime result;
            if (!string.IsNullOrEmpty(dateHeader) &&
                DateTime.TryParseExact(dateHeader.Trim(), "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out result))
            {
                return DateTime.SpecifyKind(result, DateTimeKind.Utc);
            }
            if (!string.IsNullOrEmpty(body) &&
                DateTime.TryParse(body.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out result))
            {
                return DateTime.SpecifyKind(result, DateTimeKind.Utc);
            }
            return null;
        }
    }
}
