/*
 * Fetches live traffic for the user's area from FlightAware and completes single flights from the
 * same service. The base loop calls FetchTraffic with a latitude/longitude box, and ParseSearch
 * turns the answer into flights, which the base then filters by range and queues. GetFlightData
 * runs per flight on a background worker: it fetches the flight by the id kept in icao24, copies
 * the missing details, then lets the base look up the type and match the model. Every request goes
 * through Get with the profile's credentials, and AddCost passes each request's fee to the main
 * window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Live traffic from FlightAware AeroAPI: GET {FlightAwareUrl}/flights/search?query=-latlong "minLat minLon maxLat maxLon"
    /// answers {"flights":[{"ident","fa_flight_id","aircraft_type","origin":{"code_icao"},
    /// "destination":{"code_icao"},"last_position":{"latitude","longitude","altitude" (100 ft),
    /// "groundspeed","heading"}}]}; GET {FlightAwareUrl}/flights/{fa_flight_id} gives the flight's
    /// details (registration, flight_number). Both are sent with FlightAwareUser/FlightAwareApiKey,
    /// and each call's fee (FlightAwareFeeClass2 for the search, FlightAwareFeeClass3 for a
    /// flight) is added to the cost MainDialog shows.
    /// </summary>
    public class FlightAwareClient : OnlineClientSC
    {
        public FlightAwareClient()
        {
            this.Text = "FlightAware client";
        }

        protected override List<OnlineAircraft> FetchTraffic(double latMin, double lonMin, double latMax, double lonMax)
        {
            // The box goes in one quoted -latlong term as min lat, min lon, max lat, max lon:
            // 47.1/8.2 to 48/9.5 gives -latlong "47.1 8.2 48 9.5", and the whole term is then
            // escaped for the URL.
            string query = "-latlong \"" + Num(latMin) + " " + Num(lonMin) + " " + Num(latMax) + " " + Num(lonMax) + "\"";
            string json = Get(BaseUrl(profile.FlightAwareUrl) + "/flights/search?query=" + Uri.EscapeDataString(query));
            // The fee is counted once an answer has arrived, even if it holds no flights; a failed
            // request throws before this line and adds nothing.
            AddCost(profile.FlightAwareFeeClass2);
            return ParseSearch(json);
        }

        /// <summary>
        /// Fills type, route, registration and flight number from the flight's record, then the
        /// base's look-up.
        /// </summary>
        public override void GetFlightData(AiAircraft ac)
        {
            // icao24 holds the fa_flight_id set by ParseSearch, or the callsign when the search
            // gave none; without it only the base's look-up runs.
            if (ac.icao24 != null)
            {
                string json = Get(BaseUrl(profile.FlightAwareUrl) + "/flights/" + Uri.EscapeDataString(ac.icao24));
                AddCost(profile.FlightAwareFeeClass3);
                List<OnlineAircraft> flights = ParseSearch(json);
                if (flights.Count > 0)
                {
                    OnlineAircraft f = flights[0];
                    if (f.type != null)
                    {
                        ac.displayedType = f.type;
                    }
                    if (f.tailnumber != null)
                    {
                        ac.tailnumber = f.tailnumber;
                    }
                    if (f.flightnumber != null)
                    {
                        ac.flightnumber = f.flightnumber;
                    }
                    // Route fields are filled only while still unknown, so a route that is already
                    // set is kept; type, registration and flight number are overwritten whenever
                    // the record has them.
                    if (ac.fromICAO == null && f.from != null)
                    {
                        ac.fromICAO = f.from;
                        ac.fromDescription = profile.GetAirportDescriptionForIcao(ac.fromICAO);
                    }
                    if (ac.toICAO == null && f.to != null)
                    {
                        ac.toICAO = f.to;
                        ac.toDescription = profile.GetAirportDescriptionForIcao(ac.toICAO);
                    }
                }
            }
            // Runs last so that the model match sees the type taken from the flight record.
            base.GetFlightData(ac);
        }

        /// <summary>
        /// Turns a flights answer (search or single flight) into flights. Altitude comes in
        /// hundreds of feet; flights without a last position get position null.
        /// </summary>
        public static List<OnlineAircraft> ParseSearch(string json)
        {
            List<OnlineAircraft> result = new List<OnlineAircraft>();
            Dictionary<string, object> root = ParseJson(json) as Dictionary<string, object>;
            object flights;
            // An answer that is not an object with a flights array gives an empty list instead of
            // an error.
            if (root == null || !root.TryGetValue("flights", out flights) || !(flights is object[]))
            {
                return result;
            }
            foreach (object entry in (object[])flights)
            {
                Dictionary<string, object> f = entry as Dictionary<string, object>;
                if (f == null)
                {
                    continue;
                }
                OnlineAircraft ola = new OnlineAircraft()
                {
                    icao24 = GetString(f, "fa_flight_id"),
                    callsign = GetString(f, "ident_icao") ?? GetString(f, "ident"),
                    type = GetString(f, "aircraft_type"),
                    tailnumber = GetString(f, "registration"),
                    flightnumber = GetString(f, "flight_number"),
                    from = AirportCode(f, "origin"),
                    to = AirportCode(f, "destination")
                };
                object lp;
                // A flight with no last_position object, or with no latitude or longitude in it,
                // keeps position null, and the base's FetchAround drops such flights.
                Dictionary<string, object> last = f.TryGetValue("last_position", out lp) ? lp as Dictionary<string, object> : null;
                if (last != null && last.ContainsKey("latitude") && last.ContainsKey("longitude"))
                {
                    // An altitude of 350 gives 35000 ft; 0 or below marks the flight as on the
                    // ground and is stored as altitude 0.
                    double alt = GetDouble(last, "altitude", 0) * 100;
                    // Only ground speed is reported, so it also stands in for air speed.
                    double speed = GetDouble(last, "groundspeed", 0);
                    ola.position = new GeoLocation(GetDouble(last, "latitude", 0), GetDouble(last, "longitude", 0))
                    {
                        Altitude = Math.Max(0, alt),
                        Heading = GetDouble(last, "heading", 0),
                        GroundSpeed = speed,
                        AirSpeed = speed,
                        OnGround = alt <= 0 ? 1u : 0u
                    };
                }
                if (ola.icao24 == null)
                {
                    ola.icao24 = ola.callsign;
                }
                result.Add(ola);
            }
            return result;
        }

        private static string AirportCode(Dictionary<string, object> flight, string name)
        {
            object value;
            Dictionary<string, object> airport = flight.TryGetValue(name, out value) ? value as Dictionary<string, object> : null;
            if (airport == null)
            {
                return null;
            }
            // The ICAO code is preferred, and the other code is used when the airport has none.
            return GetString(airport, "code_icao") ?? GetString(airport, "code");
        }

        private string Get(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = 30000;
            request.UserAgent = "BellaRia";
            // The key goes both in x-apikey and in Basic authorization of user:key; a 401 or 403
            // answer surfaces as a WebException, which makes the base loop shut the client down.
            request.Headers["x-apikey"] = profile.FlightAwareApiKey;
            string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(profile.FlightAwareUser + ":" + profile.FlightAwareApiKey));
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + token;
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Hands the fee of one call to the main window's cost label on its own thread.
        /// </summary>
        private void AddCost(double fee)
        {
            // Fees arise on the loop or worker threads, so the label is updated through
            // BeginInvoke; until the main window's handle exists, fees are not recorded.
            if (mainDialog.IsHandleCreated)
            {
                mainDialog.BeginInvoke(new MethodInvoker(() => mainDialog.ShowFlightAwareCost(fee)));
            }
        }
    }
}
