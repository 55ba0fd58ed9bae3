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
            Dictionary<string, object> root = ParseJson(json) as Dictionary<string, object>;
            object states;
            if (root == null || !root.TryGetValue("states", out states) || !(states is object[]))
            {
                return result;
            }
            foreach (object entry in (object[])states)
            {
                object[] s = entry as object[];
                if (s == null || s.Length < 12 || s[0] == null || s[5] == null || s[6] == null)
                {
                    continue;
                }
                bool onGround = s[8] is bool && (bool)s[8];
                double altMeters = AsDouble(s[7], double.NaN);
                if (double.IsNaN(altMeters) && s.Length > 13)
                {
                    altMeters = AsDouble(s[13], 0);
                }
                double speed = AsDouble(s[9], 0) * KnotsPerMeterPerSecond;
                GeoLocation pos = new GeoLocation(AsDouble(s[6], 0), AsDouble(s[5], 0))
                {
                    Altitude = onGround ? 0 : Math.Max(0, (double.IsNaN(altMeters) ? 0 : altMeters) * FeetPerMeter),
                    Heading = AsDouble(s[10], 0),
                    GroundSpeed = speed,
                    AirSpeed = speed,
                    VerticalSpeed = AsDouble(s[11], 0) * FpmPerMeterPerSecond,
                    OnGround = onGround ? 1u : 0u
                };
                string icao24 = AsString(s[0]);
                string callsign = AsString(s[1]);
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
            Dictionary<string, object> root = ParseJson(json) as Dictionary<string, object>;
            object route;
            if (root == null || !root.TryGetValue("route", out route))
            {
                return null;
            }
            object[] airports = route as object[];
            if (airports == null || airports.Length < 2)
            {
                return null;
            }
            return new string[] { AsString(airports[0]), AsString(airports[airports.Length - 1]) };
        }
    }
}
