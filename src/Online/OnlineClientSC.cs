using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Base of the live traffic clients. MainDialog runs it with Application.Run on its own thread
    /// (onlineClientThread); while the form is open a background loop takes the user position
    /// from MainDialog._userPosition, fetches the traffic within profile.RadarRange from the
    /// service, puts the flights into MainDialog._aircraftList and sets MainDialog._signal.
    /// RequestStop ends the loop and closes the window; Close may be called from any thread.
    /// </summary>
    public class OnlineClientSC : UnmappedForm
    {
        /// <summary>
        /// Raised (on the main window's thread) when the service refuses the client for good,
        /// e.g. bad credentials; MainDialog then disconnects.
        /// </summary>
        public event EventHandler ShutDownClient;

        protected Definitions profile = Definitions.Instance;

        /// <summary>
        /// The main window the client serves, taken once so that no late access of
        /// MainDialog.Instance builds a new window after the main one closed.
        /// </summary>
        protected MainDialog mainDialog = MainDialog.Instance;

        /// <summary>
        /// Unit conversions for the services that report SI units.
        /// </summary>
        protected const double FeetPerMeter = 3.28084;
        protected const double KnotsPerMeterPerSecond = 1.943844;
        protected const double FpmPerMeterPerSecond = 196.850394;

        private volatile bool _shouldStop = false;
        private Thread loopThread;
        private GeoLocation lastUserPosition = null;

        /// <summary>
        /// The form carries no controls and its window is never shown; it only gives the client
        /// its own message loop.
        /// </summary>
        public OnlineClientSC()
        {
            this.Text = "BellaRia online client";
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(-32000, -32000);
            this.Size = new Size(1, 1);
            this.HandleCreated += new EventHandler(OnlineClientSC_HandleCreated);
        }

        /// <summary>
        /// Asks the fetch loop to end; the window closes when the loop has stopped.
        /// </summary>
        public void RequestStop()
        {
            _shouldStop = true;
        }

        /// <summary>
        /// Stops the loop and closes the window on the thread that owns it, so the UI thread may
        /// call it.
        /// </summary>
        public new void Close()
        {
            _shouldStop = true;
            if (IsDisposed || !IsHandleCreated)
            {
                return;
            }
            if (InvokeRequired)
            {
                try
                {
                    BeginInvoke(new MethodInvoker(base.Close));
                }
                catch (InvalidOperationException)
                {
                    // the window closed in the meantime
                }
            }
            else
            {
                base.Close();
            }
        }

        /// <summary>
        /// Completes the details of one flight and chooses its model (run on a background
        /// worker). The base fills a missing type from the transponder database and matches the
        /// model; clients that offer a flight query override it and call the base last.
        /// </summary>
        public virtual void GetFlightData(AiAircraft ac)
        {
            if (string.IsNullOrEmpty(ac.displayedType) && ac.icao24 != null)
            {
                try
                {
                    ac.displayedType = profile.GetTypeForIcao24(ac.icao24);
                }
                catch (Exception ex)
                {
                    profile.logIt("GetFlightData " + ac.icao24 + ": " + ex.Message);
                }
            }
            // With a type known the model is matched here, by type and airline; a flight left
            // without a title is matched by its airline alone when the worker completes.
            if (!string.IsNullOrEmpty(ac.displayedType) && ac.title == null)
            {
                ac.airline = profile.GetAirlineForFlight(ac.callsign);
                profile.GetModelFromDatabase(ac);
            }
        }

        /// <summary>
        /// A service's JSON answer, read by the framework's reader: objects become
        /// Dictionary&lt;string, object&gt;, arrays object[], numbers int, long or decimal.
        /// </summary>
        protected static object ParseJson(string json)
        {
            return new JavaScriptSerializer() { MaxJsonLength = int.MaxValue }.DeserializeObject(json);
        }

        /// <summary>
        /// A JSON value as a number: numbers, numeric text and booleans; defaultValue otherwise.
        /// </summary>
        protected static double AsDouble(object value, double defaultValue)
        {
            double result;
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            if (value is string)
            {
                return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
            }
            return value is IConvertible ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : defaultValue;
        }

        /// <summary>
        /// A JSON value as text, numbers in invariant form; null stays null.
        /// </summary>
        protected static string AsString(object value)
        {
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A member of a JSON object as text; null when it is missing or null.
        /// </summary>
        protected static string GetString(Dictionary<string, object> obj, string name)
        {
            object value;
            return obj != null && obj.TryGetValue(name, out value) ? AsString(value) : null;
        }

        /// <summary>
        /// A member of a JSON object as a number; defaultValue when it is missing.
        /// </summary>
        protected static double GetDouble(Dictionary<string, object> obj, string name, double defaultValue)
        {
            object value;
            return obj != null && obj.TryGetValue(name, out value) ? AsDouble(value, defaultValue) : defaultValue;
        }

        /// <summary>
        /// Fetches the flights in the box around the user; each client speaks its service's API.
        /// </summary>
        protected virtual List<OnlineAircraft> FetchTraffic(double latMin, double lonMin, double latMax, double lonMax)
        {
            return new List<OnlineAircraft>();
        }

        /// <summary>
        /// Called after each batch that reached the queue.
        /// </summary>
        protected virtual void OnDataReceived(int count)
        {
        }

        private void OnlineClientSC_HandleCreated(object sender, EventArgs e)
        {
            if (_shouldStop)
            {
                BeginInvoke(new MethodInvoker(base.Close));
                return;
            }
            loopThread = new Thread(ClientLoop);
            loopThread.IsBackground = true;
            loopThread.Start();
        }

        /// <summary>
        /// One fetch per MainRefreshClock seconds while a user position is known.
        /// </summary>
        private void ClientLoop()
        {
            while (!_shouldStop)
            {
                DateTime next = DateTime.Now.AddSeconds(Math.Max(1, profile.MainRefreshClock));
                GeoLocation user = TakeUserPosition();
                if (user == null)
                {
                    next = DateTime.Now.AddSeconds(1);
                }
                else
                {
                    try
                    {
                        FetchAround(user);
                    }
                    catch (WebException ex)
                    {
                        profile.logIt(GetType().Name + ": " + ex.Message);
                        HttpWebResponse resp = ex.Response as HttpWebResponse;
                        if (resp != null && (resp.StatusCode == HttpStatusCode.Unauthorized || resp.StatusCode == HttpStatusCode.Forbidden))
                        {
                            RaiseShutDown();
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        profile.logIt(GetType().Name + ": " + ex.Message);
                    }
                }
                while (!_shouldStop && DateTime.Now < next)
                {
                    Thread.Sleep(250);
                }
            }
            Close();
        }

        /// <summary>
        /// Fetches the box that holds the detect range circle and queues the flights inside it.
        /// </summary>
        private void FetchAround(GeoLocation user)
        {
            double rangeNm = profile.RadarRange;
            double dLat = rangeNm / 60.0;
            double dLon = rangeNm / (60.0 * Math.Max(0.01, Math.Cos(GeoCalc.DegreesToRadians(user.Latitude))));
            List<OnlineAircraft> flights = FetchTraffic(user.Latitude - dLat, user.Longitude - dLon, user.Latitude + dLat, user.Longitude + dLon);
            int count = 0;
            foreach (OnlineAircraft ola in flights)
            {
                if (_shouldStop)
                {
                    return;
                }
                if (ola.position != null && GeoCalc.distanceFeet(user, ola.position) <= rangeNm * Definitions.NmInFeet)
                {
                    mainDialog._aircraftList.Enqueue(ola);
                    count++;
                }
            }
            mainDialog._signal.Set();
            OnDataReceived(count);
        }

        /// <summary>
        /// The newest position in MainDialog._userPosition (older ones are dropped); the last
        /// one taken, or MainDialog.userPosition once set, when the queue is empty.
        /// </summary>
        private GeoLocation TakeUserPosition()
        {
            GeoLocation pos;
            while (mainDialog._userPosition.TryDequeue(out pos))
            {
                if (pos != null)
                {
                    lastUserPosition = pos;
                }
            }
            if (lastUserPosition == null)
            {
                GeoLocation current = mainDialog.userPosition;
                if (current != null && (current.Latitude != 0 || current.Longitude != 0))
                {
                    return current;
                }
            }
            return lastUserPosition;
        }

        private void RaiseShutDown()
        {
            EventHandler handler = ShutDownClient;
            if (handler == null)
            {
                return;
            }
            if (mainDialog.IsHandleCreated && mainDialog.InvokeRequired)
            {
                mainDialog.BeginInvoke(new MethodInvoker(() => handler(this, EventArgs.Empty)));
            }
            else
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// GET on the service, the answer as text.
        /// </summary>
        protected string HttpGet(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = 30000;
            request.UserAgent = "BellaRia";
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Base URL of a service without its trailing slash.
        /// </summary>
        protected static string BaseUrl(string url)
        {
            return (url ?? "").TrimEnd('/');
        }

        /// <summary>
        /// A coordinate for a query string.
        /// </summary>
        protected static string Num(double value)
        {
            return value.ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
