using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace BellaRia
{
    /// <summary>
    /// The IFR flight plan of an AI aircraft: departure, en-route waypoints and destination.
    /// writeIFRPlanToFile writes it as a simulator .PLN file; flightPlanFile is that file's path
    /// without the ".pln" extension, as SimConnect takes it.
    /// </summary>
    public class AiFlightPlan
    {
        private static int planCounter = 0;

        /// <summary>Departure airport ICAO.</summary>
        public string icaoDep;
        /// <summary>Departure latitude.</summary>
        public double dplat;
        /// <summary>Departure longitude.</summary>
        public double dplon;
        /// <summary>Destination airport ICAO.</summary>
        public string icaoArr;
        /// <summary>Destination latitude.</summary>
        public double aplat;
        /// <summary>Destination longitude.</summary>
        public double aplon;
        /// <summary>Cruise altitude in ft.</summary>
        public int cruiseAlt;
        /// <summary>En-route waypoints between departure and destination.</summary>
        public List<GeoLocation> waypoints = new List<GeoLocation>();
        /// <summary>
        /// Position in the whole plan (0 = departure, n = waypoints[n-1], Count+1 = destination,
        /// fractions between); below 0 while not yet placed.
        /// </summary>
        public double fpPos = -1;
        /// <summary>Path of the written plan without ".pln", as given to the simulator.</summary>
        public string flightPlanFile;
        /// <summary>KML line colour (hex, without alpha).</summary>
        public string lineColor;
        /// <summary>KML fill colour (hex, without alpha).</summary>
        public string fillColor;

        private string localFile;

        /// <summary>
        /// A plan from the departure to the destination airport at a cruise altitude (ft), with no
        /// waypoints yet.
        /// </summary>
        public AiFlightPlan(string icaoDep, double dplat, double dplon, string icaoArr, double aplat, double aplon, int cruiseAlt)
        {
            this.icaoDep = icaoDep;
            this.dplat = dplat;
            this.dplon = dplon;
            this.icaoArr = icaoArr;
            this.aplat = aplat;
            this.aplon = aplon;
            this.cruiseAlt = cruiseAlt;
        }

        /// <summary>
        /// The position in the plan (see fpPos) nearest to the given location: the leg whose
        /// closest point is nearest, plus the fraction along that leg.
        /// </summary>
        public double SetLocationOnFlightplan(GeoLocation loc)
        {
            List<GeoLocation> plan = new List<GeoLocation>();
            plan.Add(new GeoLocation(dplat, dplon));
            plan.AddRange(waypoints);
            plan.Add(new GeoLocation(aplat, aplon));

            double best = double.MaxValue;
            double pos = 0;
            double cosLat = Math.Cos(GeoCalc.DegreesToRadians(loc.Latitude));
            for (int i = 0; i < plan.Count - 1; i++)
            {
                // local flat projection around loc, in degrees of latitude
                double ax = (plan[i].Longitude - loc.Longitude) * cosLat;
                double ay = plan[i].Latitude - loc.Latitude;
                double bx = (plan[i + 1].Longitude - loc.Longitude) * cosLat;
                double by = plan[i + 1].Latitude - loc.Latitude;
                double dx = bx - ax;
                double dy = by - ay;
                double len2 = dx * dx + dy * dy;
                double t = len2 > 0 ? -(ax * dx + ay * dy) / len2 : 0;
                t = Math.Max(0, Math.Min(1, t));
                double px = ax + t * dx;
                double py = ay + t * dy;
                double dist = px * px + py * py;
                if (dist < best)
                {
                    best = dist;
                    pos = i + t;
                }
            }
            return pos;
        }

        /// <summary>
        /// Writes the plan as an IFR .PLN file (departure, waypoints up to
        /// Definitions.maxWpsInFlightplan, destination) and sets flightPlanFile. The file lies in the
        /// profile's config folder, or in LltxLocalPath when the simulator runs on another PC, which
        /// then gets the path under LltxRemotePath. A plan keeps its file name on later writes.
        /// </summary>
        public void writeIFRPlanToFile()
        {
            Definitions profile = Definitions.Instance;
            if (localFile == null)
            {
                string name = "BellaRia_AI_" + Interlocked.Increment(ref planCounter);
                if (profile.LltxIsNetworked)
                {
                    localFile = Path.Combine(profile.LltxLocalPath, name + ".pln");
                    flightPlanFile = Path.Combine(profile.LltxRemotePath, name);
                }
                else
                {
                    flightPlanFile = Path.Combine(profile.configPath, name);
                    localFile = flightPlanFile + ".pln";
                }
            }

            string depLla = GetLla(dplat, dplon, 0);
            string arrLla = GetLla(aplat, aplon, 0);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter w = XmlWriter.Create(localFile, settings))
            {
                w.WriteStartDocument();
                w.WriteStartElement("SimBase.Document");
                w.WriteAttributeString("Type", "AceXML");
                w.WriteAttributeString("version", "1,0");
                w.WriteElementString("Descr", "AceXML Document");
                w.WriteStartElement("FlightPlan.FlightPlan");
                w.WriteElementString("Title", icaoDep + " to " + icaoArr);
                w.WriteElementString("FPType", "IFR");
                w.WriteElementString("RouteType", "HighAlt");
                w.WriteElementString("CruisingAlt", cruiseAlt.ToString(CultureInfo.InvariantCulture));
                w.WriteElementString("DepartureID", icaoDep);
                w.WriteElementString("DepartureLLA", depLla);
                w.WriteElementString("DestinationID", icaoArr);
                w.WriteElementString("DestinationLLA", arrLla);
                w.WriteElementString("Descr", icaoDep + ", " + icaoArr);
                w.WriteElementString("DepartureName", icaoDep);
                w.WriteElementString("DestinationName", icaoArr);
                w.WriteStartElement("AppVersion");
                w.WriteElementString("AppVersionMajor", "10");
                w.WriteElementString("AppVersionBuild", "61472");
                w.WriteEndElement();

                WriteWaypoint(w, icaoDep, "Airport", depLla, icaoDep);
                for (int i = 0; i < waypoints.Count && i < Definitions.maxWpsInFlightplan; i++)
                {
                    GeoLocation wp = waypoints[i];
                    string id = wp.Description != null && wp.Description.Trim().Length > 0 ? wp.Description.Trim() : "WP" + (i + 1);
                    WriteWaypoint(w, id, "User", GetLla(wp.Latitude, wp.Longitude, wp.Altitude), null);
                }
                WriteWaypoint(w, icaoArr, "Airport", arrLla, icaoArr);

                w.WriteEndElement();
                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }

        private static void WriteWaypoint(XmlWriter w, string id, string type, string lla, string icao)
        {
            w.WriteStartElement("ATCWaypoint");
            w.WriteAttributeString("id", id);
            w.WriteElementString("ATCWaypointType", type);
            w.WriteElementString("WorldPosition", lla);
            if (icao != null)
            {
                w.WriteStartElement("ICAO");
                w.WriteElementString("ICAOIdent", icao);
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// Position in .PLN notation, e.g. N50° 2' 0.00",E8° 34' 0.00",+000364.00 (altitude in ft).
        /// </summary>
        private static string GetLla(double lat, double lon, double alt)
        {
            Definitions profile = Definitions.Instance;
            return profile.GetLatStr(lat) + "," + profile.GetLonStr(lon) + "," +
                (alt < 0 ? "-" : "+") + Math.Abs(alt).ToString("000000.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Deletes the written .PLN file, if any.
        /// </summary>
        public void DeleteFile()
        {
            if (localFile == null)
                return;
            try
            {
                File.Delete(localFile);
            }
            catch (Exception e)
            {
                Definitions.Instance.logIt("Flight plan not deleted: " + localFile + " " + e.Message);
            }
        }
    }
}
