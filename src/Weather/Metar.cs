using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace BellaRia
{
    /// <summary>
    /// One METAR report, parsed from its text. Fields the report does not give stay null; the
    /// raw text from the station on is kept for the simulator's weather observation.
    /// </summary>
    public class Metar
    {
        /// <summary>
        /// Hectopascal per inch of mercury, for the A (altimeter) form.
        /// </summary>
        public const double HpaPerInHg = 33.8639;

        public string raw;
        public string station;
        /// <summary>
        /// Observation time (UTC), the day taken in the month of the reference date or the one before.
        /// </summary>
        public DateTime? time;
        /// <summary>
        /// Wind direction in degrees true; null when variable (VRB) or missing.
        /// </summary>
        public int? windDirection;
        public bool windVariable;
        /// <summary>
        /// Wind speed and gust in knots (MPS and KMH converted).
        /// </summary>
        public double? windSpeed;
        public double? windGust;
        /// <summary>
        /// Prevailing visibility in metres (9999 and CAVOK give 10000; SM converted).
        /// </summary>
        public double? visibility;
        /// <summary>
        /// Temperature and dew point in degrees Celsius.
        /// </summary>
        public double? temperature;
        public double? dewpoint;
        /// <summary>
        /// QNH in hPa, from the Q form or converted from the A form (inches of mercury).
        /// </summary>
        public double? qnh;

        private static readonly Regex stationRx = new Regex("^[A-Z][A-Z0-9]{3}$");
        private static readonly Regex timeRx = new Regex("^(\\d{2})(\\d{2})(\\d{2})Z$");
        private static readonly Regex windRx = new Regex("^(\\d{3}|VRB)(\\d{2,3})(G(\\d{2,3}))?(KT|MPS|KMH)$");
        private static readonly Regex visMetresRx = new Regex("^(\\d{4})(NDV)?$");
        private static readonly Regex visMilesRx = new Regex("^(M|P)?(\\d+)?(/(\\d+))?SM$");
        private static readonly Regex tempRx = new Regex("^(M?\\d{2})/(M?\\d{2})?$");
        private static readonly Regex qnhRx = new Regex("^(Q|A)(\\d{4})$");

        /// <summary>
        /// Parses a report against the current UTC date; null when no station is found.
        /// </summary>
        public static Metar Parse(string text)
        {
            return Parse(text, DateTime.UtcNow);
        }

        /// <summary>
        /// Parses a report ("METAR"/"SPECI" prefix optional); the remarks (RMK) and trend groups
        /// are not read. Null when the text holds no station.
        /// </summary>
        public static Metar Parse(string text, DateTime referenceUtc)
        {
            if (text == null)
            {
                return null;
            }
            string[] tokens = text.Trim().Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            int i = 0;
            while (i < tokens.Length && (tokens[i] == "METAR" || tokens[i] == "SPECI"))
            {
                i++;
            }
            if (i >= tokens.Length || !stationRx.IsMatch(tokens[i]))
            {
                return null;
            }
            Metar m = new Metar();
            m.raw = string.Join(" ", tokens, i, tokens.Length - i);
            m.station = tokens[i++];
            for (; i < tokens.Length; i++)
            {
                string t = tokens[i];
                if (t == "RMK" || t == "TEMPO" || t == "BECMG" || t == "NOSIG")
                {
                    break;
                }
                Match match;
                if (m.time == null && (match = timeRx.Match(t)).Success)
                {
                    m.time = ObservationTime(referenceUtc, int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value));
                }
                else if (m.windSpeed == null && (match = windRx.Match(t)).Success)
                {
                    double factor = match.Groups[5].Value == "MPS" ? 1.943844 : (match.Groups[5].Value == "KMH" ? 1 / 1.852 : 1);
                    m.windVariable = match.Groups[1].Value == "VRB";
                    m.windDirection = m.windVariable ? (int?)null : int.Parse(match.Groups[1].Value);
                    m.windSpeed = int.Parse(match.Groups[2].Value) * factor;
                    if (match.Groups[4].Success)
                    {
                        m.windGust = int.Parse(match.Groups[4].Value) * factor;
                    }
                }
                else if (t == "CAVOK")
                {
                    m.visibility = 10000;
                }
                else if (m.visibility == null && (match = visMetresRx.Match(t)).Success)
                {
                    int metres = int.Parse(match.Groups[1].Value);
                    m.visibility = metres == 9999 ? 10000 : metres;
                }
                else if (m.visibility == null && (match = visMilesRx.Match(t)).Success && (match.Groups[2].Success || match.Groups[4].Success))
                {
                    double miles = 0;
                    if (match.Groups[3].Success)
                    {
                        miles = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture) / double.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture);
                        // "1 1/2SM": the whole miles stand in the token before
                        int whole;
                        if (i > 0 && int.TryParse(tokens[i - 1], out whole) && whole < 10)
                        {
                            miles += whole;
                        }
                    }
                    else
                    {
                        miles = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                    }
                    m.visibility = miles * 1609.344;
                }
                else if (m.temperature == null && (match = tempRx.Match(t)).Success)
                {
                    m.temperature = Celsius(match.Groups[1].Value);
                    if (match.Groups[2].Success)
                    {
                        m.dewpoint = Celsius(match.Groups[2].Value);
                    }
                }
                else if (m.qnh == null && (match = qnhRx.Match(t)).Success)
                {
                    double value = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                    m.qnh = match.Groups[1].Value == "Q" ? value : Math.Round(value / 100.0 * HpaPerInHg, 1);
                }
            }
            return m;
        }

        private static double Celsius(string value)
        {
            return value.StartsWith("M") ? -int.Parse(value.Substring(1)) : int.Parse(value);
        }

        /// <summary>
        /// The day given in the report, in the month of the reference or, when that day is still
        /// to come, in the month before.
        /// </summary>
        private static DateTime? ObservationTime(DateTime referenceUtc, int day, int hour, int minute)
        {
            DateTime month = new DateTime(referenceUtc.Year, referenceUtc.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            if (day > referenceUtc.Day)
            {
                month = month.AddMonths(-1);
            }
            if (day < 1 || day > DateTime.DaysInMonth(month.Year, month.Month) || hour > 23 || minute > 59)
            {
                return null;
            }
            return month.AddDays(day - 1).AddHours(hour).AddMinutes(minute);
        }
    }
}
