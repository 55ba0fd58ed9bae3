using System;
using System.Collections.Generic;

namespace BellaRia
{
    /// <summary>
    /// Live traffic from the OpenSky Network REST API: GET {OpenSkyUrl}?lamin=..&amp;lomin=..&amp;lamax=..&amp;lomax=..
    /// (OpenSkyUrl names the /states/all endpoint) answers {"time":t,"states":[[icao24, callsign,
    /// origin_country, time_position, last_contact, longitude, latitude, baro_altitude, on_ground,
    /// velocity, true_track, vertical_rate, sensors, geo_altitude, squawk, spi, position_source], ...]}
    /// in metres and metres per second. Routes come from /routes?callsign=.. beside it.
    /// </summary>
    public class OpenSkyClient : OnlineClientSC
    {
        public OpenSkyClient()
        {
            this.Text = "OpenSky client";
        }

        protected override List<OnlineAircraft> FetchTraffic(double latMin, double lonMin, double latMax, double lonMax)
        {
            string url = BaseUrl(profile.OpenSkyUrl) + "?lamin=" + Num(latMin) + "&lomin=" + Num(lonMin) + "&lamax=" + Num(latMax) + "&lomax=" + Num(lonMax);
            return ParseStates(HttpGet(url));
        }

        /// <summary>
        /// Adds departure and arrival from the route of the callsign, then the base's type look-up.
        /// </summary>
        public override void GetFlightData(AiAircraft ac)
        {
            if (ac.fromICAO == null && ac.callsign != null)
            {
                try
                {
                    string apiBase = BaseUrl(profile.OpenSkyUrl);
                    int cut = apiBase.IndexOf("/states", StringComparison.OrdinalIgnoreCase);
                    if (cut > 0)
                    {
                        apiBase = apiBase.Substring(0, cut);
                    }
                    string[] route = ParseRoute(HttpGet(apiBase + "/routes?callsign=" + Uri.EscapeDataString(ac.callsign.Trim())));
                    if (route != null)
                    {
                        ac.fromICAO = route[0];
                        ac.fromDescription = profile.GetAirportDescriptionForIcao(ac.fromICAO);
                        ac.toICAO = route[1];
                        ac.toDescription = profile.GetAirportDescriptionForIcao(ac.toICAO);
                    }
                }
                catch (Exception ex)
                {
                    profile.logIt("OpenSky route " + ac.callsign + ": " + ex.Message);
                }
            }
            base.GetFlightData(ac);
        }

        /// <summary>
        /// Turns a /states/all answer into flights; entries without a position are skipped. An
        /// empty callsign is replaced by the icao24 code; on_ground gives altitude 0.
        /// </summary>
        public static List<OnlineAircraft> ParseStates(string json)
        {
            List<OnlineAircraft> result = new List<OnlineAircraft>();
            Dictionary<string, object> root = JsonReader.Parse(json) as Dictionary<string, object>;
            object states;
            if (root == null || !root.TryGetValue("states", out states) || !(states is List<object>))
            {
                return result;
            }
            foreach (object entry in (List<object>)states)
            {
                List<object> s = entry as List<object>;
                if (s == null || s.Count < 12 || s[0] == null || s[5] == null || s[6] == null)
                {
                    continue;
                }
                bool onGround = s[8] is bool && (bool)s[8];
                double altMeters = JsonReader.AsDouble(s[7], double.NaN);
                if (double.IsNaN(altMeters) && s.Count > 13)
                {
                    altMeters = JsonReader.AsDouble(s[13], 0);
                }
                double speed = JsonReader.AsDouble(s[9], 0) * KnotsPerMeterPerSecond;
                GeoLocation pos = new GeoLocation(JsonReader.AsDouble(s[6], 0), JsonReader.AsDouble(s[5], 0))
                {
                    Altitude = onGround ? 0 : Math.Max(0, (double.IsNaN(altMeters) ? 0 : altMeters) * FeetPerMeter),
                    Heading = JsonReader.AsDouble(s[10], 0),
                    GroundSpeed = speed,
                    AirSpeed = speed,
                    VerticalSpeed = JsonReader.AsDouble(s[11], 0) * FpmPerMeterPerSecond,
                    OnGround = onGround ? 1u : 0u
                };
                string icao24 = JsonReader.AsString(s[0]);
                string callsign = JsonReader.AsString(s[1]);
                callsign = string.IsNullOrEmpty(callsign) || callsign.Trim().Length == 0 ? icao24.ToUpper() : callsign.Trim();
                result.Add(new OnlineAircraft()
                {
                    icao24 = icao24,
                    callsign = callsign,
                    position = pos
                });
            }
            return result;
        }

        /// <summary>
        /// Departure and arrival from a /routes answer {"callsign":..,"route":["EDDF","KJFK"],..};
        /// null when the route has fewer than two airports.
        /// </summary>
        public static string[] ParseRoute(string json)
        {
            Dictionary<string, object> root = JsonReader.Parse(json) as Dictionary<string, object>;
            object route;
            if (root == null || !root.TryGetValue("route", out route))
            {
                return null;
            }
            List<object> airports = route as List<object>;
            if (airports == null || airports.Count < 2)
            {
                return null;
            }
            return new string[] { JsonReader.AsString(airports[0]), JsonReader.AsString(airports[airports.Count - 1]) };
        }
    }
}
