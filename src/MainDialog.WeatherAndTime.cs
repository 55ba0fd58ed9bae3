using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

using Microsoft.FlightSimulator.SimConnect;

using BellaRia.Database;

namespace BellaRia
{
    public partial class MainDialog : Form
    {
        /// <summary>
        /// Airports of the database within this many nautical miles of the user are the METAR
        /// stations asked for; the nearest ones first, at most MetarStations of them.
        /// </summary>
        private const double MetarRangeNm = 50;
        private const int MetarStations = 25;

        /// <summary>
        /// The last time the simulator's clock was set by auto time, so it is not set again
        /// before the simulator reports the new time.
        /// </summary>
        private DateTime lastTimeSet = DateTime.MinValue;

        /// <summary>
        /// Shows the METAR of the station nearest the user and sets QNH from it.
        /// </summary>
        private void bMetar_Click(object sender, EventArgs e)
        {
            string error = RefreshMetars();
            if (error != null)
            {
                MessageBox.Show(error, "METAR", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            AirportInformation station = profile.rwDB.GetAirport(closestMetar.station);
            string distance = station == null ? "" : " (" + (GeoCalc.distanceFeet(userPosition, station.MyLocation) / Definitions.NmInFeet).ToString("F1", CultureInfo.InvariantCulture) + " nm)";
            MessageBox.Show(closestMetar.station + distance + "\n\n" + closestMetar.raw
                + (closestMetar.qnh == null ? "" : "\n\nQNH " + closestMetar.qnh.Value.ToString("F1", CultureInfo.InvariantCulture) + " hPa"),
                "METAR", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Gives the METAR reports around the user to the simulator, fetched anew when they are
        /// 10 minutes old.
        /// </summary>
        private void bSetWeather_Click(object sender, EventArgs e)
        {
            string error = SetWeather(allMetars.Count == 0 || (DateTime.Now - lastMetar).TotalMinutes >= 10);
            if (error != null)
            {
                MessageBox.Show(error, "Set weather", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Sets the simulator's clock to the time server's UTC.
        /// </summary>
        private void bSetTime_Click(object sender, EventArgs e)
        {
            GetCurrentTime();
            SetSimTime();
            if (!googleTimeClient.FromServer)
            {
                MessageBox.Show("The time server did not answer; the simulator was set to this computer's clock.", "Set time",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Fetches the reports of the database airports nearest the user into allMetars and the
        /// nearest station's one into closestMetar, and sets QNH from it. The error shown to the
        /// user when there is no report, else null.
        /// </summary>
        private string RefreshMetars()
        {
            lastMetar = DateTime.Now;
            List<string> stations = new List<string>();
            foreach (string icao in profile.rwDB.GetAirportsInRange(userPosition, MetarRangeNm))
            {
                if (icao != null && icao.Length == 4 && !stations.Contains(icao) && stations.Count < MetarStations)
                {
                    stations.Add(icao);
                }
            }
            if (stations.Count == 0)
            {
                return "No airport within " + MetarRangeNm + " nm of your aircraft is in the airport database.";
            }
            Dictionary<string, Metar> metars = noaaClient.GetMetars(stations);
            if (noaaClient.LastError != null)
            {
                return "The METAR server did not answer: " + noaaClient.LastError;
            }
            allMetars = metars;
            closestMetar = null;
            foreach (string icao in stations)
            {
                if (allMetars.TryGetValue(icao, out closestMetar))
                {
                    break;
                }
            }
            if (closestMetar == null)
            {
                return "No METAR report for " + string.Join(", ", stations) + ".";
            }
            if (closestMetar.qnh != null)
            {
                decimal qnh = Math.Min(nudQnH.Maximum, Math.Max(nudQnH.Minimum, (decimal)closestMetar.qnh.Value));
                nudQnH.Value = qnh;
                profile.QNH = (double)qnh;
            }
            profile.logIt("METAR " + closestMetar.raw);
            return null;
        }

        /// <summary>
        /// Gives allMetars to the simulator as custom weather, each report as its station's
        /// observation; refetches them first when asked. The error, else null.
        /// </summary>
        private string SetWeather(bool refresh)
        {
            string error = refresh ? RefreshMetars() : null;
            if (error != null)
            {
                return error;
            }
            if (simconnect == null)
            {
                return "Not connected to the simulator.";
            }
            simconnect.WeatherSetModeCustom();
            foreach (Metar metar in allMetars.Values)
            {
                simconnect.WeatherSetObservation(0, metar.raw);
            }
            return null;
        }

        /// <summary>
        /// Sets the simulator's zulu year, day, hours and minutes to the current UTC.
        /// </summary>
        private void SetSimTime()
        {
            if (simconnect == null)
            {
                return;
            }
            DateTime utc = dateTimeUtc.AddSeconds(utcOffsetSeconds);
            simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.ZULU_YEAR_SET, (uint)utc.Year, NOTIFICATION_GROUPS.GROUP_TIME, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.ZULU_DAY_SET, (uint)utc.DayOfYear, NOTIFICATION_GROUPS.GROUP_TIME, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.ZULU_HOURS_SET, (uint)utc.Hour, NOTIFICATION_GROUPS.GROUP_TIME, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.ZULU_MINUTES_SET, (uint)utc.Minute, NOTIFICATION_GROUPS.GROUP_TIME, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            lastTimeSet = DateTime.Now;
            profile.logIt("Sim time set to " + utc.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " UTC");
        }

        /// <summary>
        /// Per second: auto weather refreshes the weather when the last METAR is 10 minutes old;
        /// auto time sets the simulator's clock when it is a minute or more off UTC (checked once
        /// the simulator has reported its time, and not again within a minute of a set).
        /// </summary>
        private void WeatherTimeLoop()
        {
            if (profile.AutoRefreshWeather && (DateTime.Now - lastMetar).TotalMinutes >= 10)
            {
                string error = SetWeather(true);
                if (error != null)
                {
                    profile.logIt("Auto weather: " + error);
                }
            }
            if (profile.AutoRefreshTime && simTime.year > 0 && (DateTime.Now - lastTimeSet).TotalSeconds >= 60)
            {
                DateTime sim = new DateTime(simTime.year, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddDays(simTime.dayOfYear - 1).AddSeconds(simTime.time);
                if (Math.Abs((dateTimeUtc.AddSeconds(utcOffsetSeconds) - sim).TotalSeconds) >= 60)
                {
                    SetSimTime();
                }
            }
        }
    }
}
