/*
 * Fetches live traffic for a latitude/longitude box by posting a form request and turning the JSON
 * answer into OnlineAircraft records. FetchTraffic sends the request synchronously and hands the
 * whole response text to ParseTraffic. ParseTraffic reads each flight array by position into a
 * GeoLocation and an OnlineAircraft. OnDataReceived only raises MainDialog's _closeWaitDlg flag,
 * which the wait window's poll timer reads to close itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace BellaRia
{
    /// <summary>
    /// Live traffic from RealTraffic: POST to RealTrafficUrl with the form fields querytype=locationtraffic,
    /// top, bottom, left, right answers {"status":200,"data":{"&lt;id&gt;":[id, lat, lon, track, baro_alt_ft,
    /// gs_kt, squawk, source, type, registration, epoch, from, to, callsign, on_ground, vs_fpm,
    /// flightnumber], ...}}. Ids are decimal transponder codes. The first answer closes
    /// MainDialog's wait window.
    /// </summary>
    public class RealTrafficClient : OnlineClientSC
    {
        public RealTrafficClient()
        {
            this.Text = "RealTraffic client";
        }

        /// <summary>
        /// The box edges go to the form as top=Num(latMax), bottom=Num(latMin), left=Num(lonMin),
        /// right=Num(lonMax). For a box from 47 to 48 north, top carries Num(48) and bottom carries
        /// Num(47).
        /// </summary>
        protected override List<OnlineAircraft> FetchTraffic(double latMin, double lonMin, double latMax, double lonMax)
        {
            string form = "querytype=locationtraffic&top=" + Num(latMax) + "&bottom=" + Num(latMin) + "&left=" + Num(lonMin) + "&right=" + Num(lonMax);
            // The form has only ASCII characters, so the byte count is also the ContentLength
            // sent.
            byte[] body = Encoding.ASCII.GetBytes(form);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BaseUrl(profile.RealTrafficUrl));
            request.Method = "POST";
            // The 30 s limit covers GetRequestStream and GetResponse; a timeout ends in a
            // WebException, which is not caught here.
            request.Timeout = 30000;
            request.UserAgent = "BellaRia";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = body.Length;
            // The request stream is disposed before GetResponse, so the whole body has been sent
            // first.
            using (Stream s = request.GetRequestStream())
            {
                s.Write(body, 0, body.Length);
            }
            // A non-success HTTP status makes GetResponse throw, so ParseTraffic only sees bodies
            // of successful answers.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return ParseTraffic(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// The count is ignored, so an answer with zero flights also releases the wait window.
        /// </summary>
        protected override void OnDataReceived(int count)
        {
            mainDialog._closeWaitDlg = true;
        }

        /// <summary>
        /// Turns a traffic answer into flights; members of "data" that are not flight arrays (e.g.
        /// counters) are skipped. Empty route fields become null; on_ground gives altitude 0.
        /// </summary>
        public static List<OnlineAircraft> ParseTraffic(string json)
        {
            List<OnlineAircraft> result = new List<OnlineAircraft>();
            Dictionary<string, object> root = ParseJson(json) as Dictionary<string, object>;
            object data;
            // A root that is not an object, or has no object "data", gives an empty list rather
            // than an error.
            if (root == null || !root.TryGetValue("data", out data) || !(data is Dictionary<string, object>))
            {
                return result;
            }
            foreach (KeyValuePair<string, object> entry in (Dictionary<string, object>)data)
            {
                object[] f = entry.Value as object[];
                // At least 16 elements are needed, so indexes up to 15 (vs_fpm) exist; a flight
                // without a position is dropped.
                if (f == null || f.Length < 16 || f[1] == null || f[2] == null)
                {
                    continue;
                }
                bool onGround = AsDouble(f[14], 0) != 0;
                // The feed has one speed, so it fills both ground speed and air speed.
                double speed = AsDouble(f[5], 0);
                // On the ground the altitude is 0 whatever the feed says; in the air a negative
                // baro altitude such as -150 becomes 0.
                GeoLocation pos = new GeoLocation(AsDouble(f[1], 0), AsDouble(f[2], 0))
                {
                    Altitude = onGround ? 0 : Math.Max(0, AsDouble(f[4], 0)),
                    Heading = AsDouble(f[3], 0),
                    GroundSpeed = speed,
                    AirSpeed = speed,
                    VerticalSpeed = AsDouble(f[15], 0),
                    OnGround = onGround ? 1u : 0u
                };
                string id = AsString(f[0]) ?? entry.Key;
                string tail = NonEmpty(f[9]);
                // An empty callsign falls back to the registration, then to the id.
                string callsign = NonEmpty(f[13]) ?? tail ?? id;
                // The flight number is read only when a 17th element exists.
                result.Add(new OnlineAircraft()
                {
                    icao24 = id,
                    callsign = callsign,
                    type = NonEmpty(f[8]),
                    tailnumber = tail,
                    from = NonEmpty(f[11]),
                    to = NonEmpty(f[12]),
                    flightnumber = f.Length > 16 ? NonEmpty(f[16]) : null,
                    position = pos
                });
            }
            return result;
        }

        /// <summary>
        /// A whitespace-only value becomes null; "  ABC " becomes "ABC".
        /// </summary>
        private static string NonEmpty(object value)
        {
            string s = AsString(value);
            return string.IsNullOrEmpty(s) || s.Trim().Length == 0 ? null : s.Trim();
        }
    }
}
