/*
 * Builds KML documents from simulator state and writes them as files under the configured live
 * path using XmlSerializer. KmlExportLive writes the live snapshot. It holds an optional user
 * marker and route, the virtual helipads, and moving traffic with their route lines.
 * AddPlaneToFolder handles each aircraft, and two placemark builders turn position lists into
 * coordinate strings. KmlExportLiveLoop writes a separate file whose network link reloads that
 * live file on an interval, so both methods must use the same live file name. ExportTaxiMaps
 * writes airport taxi graphs as line segments, and route colors are stored on flight plans so they
 * persist between exports.
 */
using BellaRia.Database;
using BellaRia.OfflineTraffic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace BellaRia.KML
{
    //getting image from http://maps.google.com/mapfiles/kml/shapes/airports.png

    public class KmlHandler 
    {
        /// <summary>
        /// One instance is shared by every non-selected traffic placemark, and it is set once in
        /// the constructor.
        /// </summary>
        LabelStyle labelStyle;
        /// <summary>
        /// One instance is shared by the user marker, the helipad markers and the selected
        /// aircraft, so all of them show the same label style.
        /// </summary>
        LabelStyle userLabelStyle;
        /// <summary>
        /// Settings singleton that supplies output paths, display switches and the culture used for
        /// number formatting.
        /// </summary>
        private Definitions profile = Definitions.Instance;
        DateTime lastLoopUpdate = DateTime.Now;
        /// <summary>
        /// Single generator behind both color helpers; colors are drawn only when a flight plan has
        /// none yet.
        /// </summary>
        Random rnd = new Random();
        /// <summary>
        /// Holds the user route's colors and is kept across calls, so the user route keeps its
        /// color from one export to the next.
        /// </summary>
        AiFlightPlan aifp;

        public KmlHandler()
            {
            labelStyle = new LabelStyle();
            // KML colors are eight hex digits with the alpha byte first; ff here means fully
            // opaque.
            labelStyle.color = "ff1478fa";
            labelStyle.colorMode = "normal";
            labelStyle.scale = 1;

            userLabelStyle = new LabelStyle();
            userLabelStyle.color = "ff99FF99";
            userLabelStyle.colorMode = "normal";
            userLabelStyle.scale = 1;
        }

        /// <summary>
        /// Overwrites the live file on each call. Folders are written in this order: user position
        /// (only when GeLiveShowUser is set), virtual helipads, live traffic, then current flight
        /// plans. Online and offline aircraft are handled alike, and selectedAircraft is matched
        /// against each aircraft's objectId to highlight it.
        /// </summary>
        public void KmlExportLive(GeoLocation userPosition, List<GeoLocation> userRoute, List<AiAircraft> aiAircraft, List<AiAircraft> offlineAircraft, uint selectedAircraft)
            {
            string filename = Path.Combine(profile.GeLivePath, "LLTX_Google_Earth_Live.kml");

            kml kmlFile = new kml();
            kmlFile.Document = new Document();
            kmlFile.Document.name = "BellaRia live view";
            kmlFile.Document.folders = new List<Folder>();

            // When GeLiveShowUser is off, this folder is replaced below without ever being added
            // to the document.
            Folder folder = new Folder();

            //Add user postion
            if (profile.GeLiveShowUser)
            {
                folder.name = "User position";
                folder.Placemarks = new List<Placemark>();

                Placemark pm1 = new Placemark();
                pm1.name = "User";
                pm1.description = "";
                pm1.Point = new Point();
                pm1.Point.altitudeMode = "absolute";
                // KML coordinates put longitude first. Rounding to 10 places and formatting with
                // F10 turns 12.34567890123 into 12.3456789012. Altitude is multiplied by
                // Definitions.FeetInMeters and rounded to a whole number. Passing profile.culture
                // keeps the separators independent of the machine locale.
                pm1.Point.coordinates = Math.Round(userPosition.Longitude, 10).ToString("F10", profile.culture) + "," + Math.Round(userPosition.Latitude, 10).ToString("F10", profile.culture) + "," + (Math.Round(userPosition.Altitude * Definitions.FeetInMeters, 0)).ToString("F0", profile.culture);
                pm1.Style = new Style();
                pm1.Style.LabelStyle = userLabelStyle;
                pm1.Style.IconStyle = new IconStyle();
                pm1.Style.IconStyle.color = "ff99FF99";
                pm1.Style.IconStyle.colorMode = "normal";
                pm1.Style.IconStyle.scale = 1;
                pm1.Style.IconStyle.hotSpot = new hotSpot();
                // A hotspot of 0.5,0.5 centers the icon on the position, so the heading rotation
                // turns it in place.
                pm1.Style.IconStyle.hotSpot.x = 0.5;
                pm1.Style.IconStyle.hotSpot.y = 0.5;
                pm1.Style.IconStyle.hotSpot.xunits = "fraction";
                pm1.Style.IconStyle.hotSpot.yunits = "fraction";
                pm1.Style.IconStyle.heading = userPosition.Heading;
                pm1.Style.IconStyle.Icon = new Icon();
                pm1.Style.IconStyle.Icon.href = "http://maps.google.com/mapfiles/kml/shapes/airports.png";
                folder.Placemarks.Add(pm1);

                if (profile.GeShowUserRoute)
                {
                    // The plan is created on first use and here only carries the route colors.
                    if (aifp == null)
                    {
                        aifp = new AiFlightPlan("", 0, 0, "", 0, 0, 0);
                    }
                    // Colors are picked only while lineColor is null, so later exports reuse them.
                    if (aifp.lineColor == null)
                    {
                        // getUserColor varies only the middle byte, so 200 gives 00c800. Line and
                        // fill are drawn separately, so they can differ.
                        aifp.lineColor = getUserColor();
                        aifp.fillColor = getUserColor();
                    }
                    // Passing true selects the 20-pixel line width. The route ends at the current
                    // user position.
                    folder.Placemarks.Add(GetPlaceMarkRoute(userRoute, userPosition, aifp.lineColor, aifp.fillColor, true));
                }

                // add folder to document
                kmlFile.Document.folders.Add(folder);
            }

            //Add virtual helipads
            folder = new Folder();
            folder.name = "Virtual helipads";
            folder.Placemarks = new List<Placemark>();

            // Adds one marker per virtual helipad in the offline database. The name is empty, so
            // only the description carries the icao text.
            foreach (VirtualHelipad p in profile.offlineDB.virtualHelipads)
            {
                Placemark pm1 = new Placemark();
                pm1.name = "";
                pm1.description = p.icao;
                pm1.Point = new Point();
                pm1.Point.altitudeMode = "clampToGround";
                // The altitude is fixed at 1.0 and the point is clamped to ground, so terrain
                // decides the drawn height.
                pm1.Point.coordinates = Math.Round(p.longitude, 10).ToString("F10", profile.culture) + "," + Math.Round((p.latitude), 10).ToString("F10", profile.culture) + ",1.0";
                pm1.Style = new Style();
                pm1.Style.LabelStyle = userLabelStyle;
                pm1.Style.IconStyle = new IconStyle();
                pm1.Style.IconStyle.color = "99999900";
                pm1.Style.IconStyle.colorMode = "normal";
                pm1.Style.IconStyle.scale = 1;
                pm1.Style.IconStyle.hotSpot = new hotSpot();
                // In fraction units, a hotspot of 0,0 anchors the icon's lower-left corner at the
                // position, unlike the centered aircraft icons.
                pm1.Style.IconStyle.hotSpot.x = 0;
                pm1.Style.IconStyle.hotSpot.y = 0;
                pm1.Style.IconStyle.hotSpot.xunits = "fraction";
                pm1.Style.IconStyle.hotSpot.yunits = "fraction";
                pm1.Style.IconStyle.heading = p.headingDegrees;
                pm1.Style.IconStyle.Icon = new Icon();
                pm1.Style.IconStyle.Icon.href = "http://maps.google.com/mapfiles/kml/shapes/hospitals.png";
                folder.Placemarks.Add(pm1);
            }

            // add folder to document
            kmlFile.Document.folders.Add(folder);

            // add live traffic folder

            //Add AI
            folder = new Folder();
            folder.name = "Live Traffic";
            folder.Placemarks = new List<Placemark>();

            // Route lines go in their own folder, written after the traffic folder, so the viewer
            // can toggle them separately.
            Folder folderFp = new Folder();
            folderFp.name = "Current Flightplans";
            folderFp.Placemarks = new List<Placemark>();

            //Add each plane to the root
            foreach (AiAircraft i in aiAircraft)
            {
                AddPlaneToFolder(i, folder, folderFp, selectedAircraft);
            }

            //Add each offline plane to the root
            foreach (AiAircraft i in offlineAircraft)
            {
                // Offline aircraft go into the same two folders, so the output does not separate
                // them from live traffic.
                AddPlaneToFolder(i, folder, folderFp, selectedAircraft);
            }
            

            // add folder to document
            kmlFile.Document.folders.Add(folder);
            kmlFile.Document.folders.Add(folderFp);


            // XmlSerializer writes public fields as elements named after the fields, so renaming a
            // field in a KML class changes the output. The whole file is rewritten on each call.
            XmlSerializer serializer = new XmlSerializer(typeof(kml));
            StreamWriter file = new StreamWriter(filename);
            serializer.Serialize(file, kmlFile);
            file.Close();
        }



        /// <summary>
        /// Adds one aircraft's marker to folder and, depending on the route settings, its lines to
        /// Fpfolder. Aircraft with no current location or in the PARKED state are skipped entirely,
        /// routes included.
        /// </summary>
        private void AddPlaneToFolder(AiAircraft acft, Folder folder, Folder Fpfolder, uint selectedId)
        {
            if (acft.currentLoc != null && acft.trafficState != TRAFFICSTATE.PARKED)
            {
                Placemark pmark = new Placemark();
                pmark.name = acft.callsign;
                // From and to codes are cut to their first four characters, and left empty when
                // null or shorter than four, so ABCDXY becomes ABCD. The text shows the altitude
                // in feet, while the coordinates below use the scaled value.
                pmark.description = (acft.airline != null ? acft.airline.Name : "") + " " + acft.DisplayedType() + "<BR>" +
                    (acft.fromICAO != null && acft.fromICAO.Length >= 4 ? acft.fromICAO.Substring(0, 4) : "") + " - " + (acft.toICAO != null && acft.toICAO.Length >= 4 ? acft.toICAO.Substring(0, 4) : "") + " <BR>Alt: " + (acft.currentLoc != null ? Math.Round(acft.currentLoc.Altitude, 0) : 0) + "ft";
                pmark.Point = new Point();
                pmark.Point.altitudeMode = "absolute";
                pmark.Point.coordinates = Math.Round(acft.currentLoc.Longitude, 10).ToString("F10", profile.culture) + "," + Math.Round(acft.currentLoc.Latitude, 10).ToString("F10", profile.culture) + "," + (Math.Round(acft.currentLoc.Altitude * Definitions.FeetInMeters, 0)).ToString("F0", profile.culture);
                pmark.Style = new Style();
                pmark.Style.IconStyle = new IconStyle();

                // The selected aircraft reuses the user's label style and icon color. All others
                // share labelStyle and a white icon.
                if (acft.objectId == selectedId)
                {
                    pmark.Style.LabelStyle = userLabelStyle;
                    pmark.Style.IconStyle.color = "ff99FF99";
                } else {
                    pmark.Style.LabelStyle = labelStyle;
                    pmark.Style.IconStyle.color = "ffffffff";
                }

                pmark.Style.IconStyle.colorMode = "normal";
                pmark.Style.IconStyle.scale = 1;
                pmark.Style.IconStyle.hotSpot = new hotSpot();
                pmark.Style.IconStyle.hotSpot.x = 0.5;
                pmark.Style.IconStyle.hotSpot.y = 0.5;
                pmark.Style.IconStyle.hotSpot.xunits = "fraction";
                pmark.Style.IconStyle.hotSpot.yunits = "fraction";
                pmark.Style.IconStyle.heading = acft.currentLoc.Heading;
                pmark.Style.IconStyle.Icon = new Icon();
                pmark.Style.IconStyle.Icon.href = "http://maps.google.com/mapfiles/kml/shapes/airports.png";
                folder.Placemarks.Add(pmark);

                if (profile.GeLiveShowRoutes)
                {
                    // With GeLiveShowAllRoutes off, only the aircraft currently followed in
                    // MainDialog gets route lines.
                    if (profile.GeLiveShowAllRoutes || acft == MainDialog.Instance.followedAi)
                    {
                        // Missing plans are created and colors are assigned only once, so each
                        // aircraft keeps its route colors across refreshes. This writes to the
                        // aircraft object itself.
                        if (acft.aifp == null)
                        {
                            acft.aifp = new AiFlightPlan("", 0, 0, "", 0, 0, 0);
                        }
                        if (acft.aifp.lineColor == null)
                        {
                            acft.aifp.lineColor = getRandomColor();
                            acft.aifp.fillColor = getRandomColor();
                        }

                        if (Definitions.kmlRealRoute)
                        {
                            // The real-route line needs kmlRealRoute, HYBRID mode and the followed
                            // aircraft all at once.
                            if (profile.mode == OPERATION_MODE.HYBRID && acft == MainDialog.Instance.followedAi)
                            {
                                // the route with the real waypoints and routings
                                Fpfolder.Placemarks.Add(GetPlaceMarkLine(acft.GetRealWorldRoute(), acft.aifp.cruiseAlt, acft.aifp.lineColor, acft.aifp.fillColor, false));
                                // Added only when plan logging is on and the aircraft is in SIMAI
                                // mode. The line runs from the departure point through the plan's
                                // waypoints to the arrival point, and it shares the real route's
                                // colors.
                                if (Definitions.logAiPlans && acft.mode == OPERATION_MODE.SIMAI)
                                {
                                    // the route as calculated
                                    List<GeoLocation> rl = new List<GeoLocation>();
                                    rl.Add(new GeoLocation(acft.aifp.dplat, acft.aifp.dplon));
                                    rl.AddRange(acft.aifp.waypoints);
                                    rl.Add(new GeoLocation(acft.aifp.aplat, acft.aifp.aplon));
                                    Fpfolder.Placemarks.Add(GetPlaceMarkLine(rl, acft.aifp.cruiseAlt, acft.aifp.lineColor, acft.aifp.fillColor, false));
                                }
                            }
                        }

                        // Added for every aircraft whose routes are drawn: the flown route ending
                        // at the current position, drawn wide when this aircraft is the selected
                        // one.
                        Fpfolder.Placemarks.Add(GetPlaceMarkRoute(acft.currentRoute, acft.currentLoc, acft.aifp.lineColor, acft.aifp.fillColor, acft.objectId == selectedId));
                    }
                }
            }
        }

        /// <summary>
        /// Writes a wrapper file whose camera looks at userPosition and whose network link reloads
        /// the live file every GeLiveInterval. Returns the wrapper's path. The link's file name
        /// must match the one KmlExportLive writes.
        /// </summary>
        public string KmlExportLiveLoop(GeoLocation userPosition)
        {
            string filename = Path.Combine(profile.GeLivePath, "LLTX_Google_Earth_Loop.kml");

            kml kmlFile = new kml();
            kmlFile.Document = new Document();
            kmlFile.Document.name = "BellaRia live loop";
            kmlFile.Document.LookAt = new LookAt();
            kmlFile.Document.LookAt.latitude = userPosition.Latitude;
            kmlFile.Document.LookAt.longitude = userPosition.Longitude;
            // The setting is scaled by 1000, so a value of 5 gives 5000 above ground.
            kmlFile.Document.LookAt.altitude = profile.GeFollowAltitude*1000;
            kmlFile.Document.LookAt.altitudeMode = "relativeToGround";
            kmlFile.Document.NetworkLink = new NetworkLink();
            kmlFile.Document.NetworkLink.Link = new Link();
            string liveLinkPath = Path.Combine(profile.GeLivePath, "LLTX_Google_Earth_Live.kml");
            if (profile.GeIsNetworked)
            {
                // When networked, the link points under GeRemotePath, while KmlExportLive still
                // writes under GeLivePath.
                liveLinkPath = Path.Combine(profile.GeRemotePath, "LLTX_Google_Earth_Live.kml");
            }
            kmlFile.Document.NetworkLink.Link.href = liveLinkPath;
            kmlFile.Document.NetworkLink.Link.refreshMode = "onInterval";
            // The interval is written as text, so 10 becomes "10".
            kmlFile.Document.NetworkLink.Link.refreshInterval = "" + profile.GeLiveInterval;


            XmlSerializer serializer = new XmlSerializer(typeof(kml));
            StreamWriter file = new StreamWriter(filename);
            serializer.Serialize(file, kmlFile);
            file.Close();

            return filename;
        }
        /// <summary>
        /// Writes one folder per airport map, holding a two-point line for every edge of every
        /// node, and returns the file path.
        /// </summary>
        public string ExportTaxiMaps(List<Map> airportMaps)
        {
            string filename = Path.Combine(profile.GeLivePath, "LLTX_Google_Earth_TaxiMaps.kml");

            kml kmlFile = new kml();
            kmlFile.Document = new Document();
            kmlFile.Document.name = "BellaRia taxi maps";
            kmlFile.Document.folders = new List<Folder>();

            foreach (Map currMap in airportMaps)
            {
                Folder folderMap = new Folder();
                folderMap.name = "Taxi map for " + currMap.icao;
                folderMap.Placemarks = new List<Placemark>();

                foreach (Node node in currMap.Nodes)
                {
                    foreach (Edge edge in node.Connections)
                    {
                        Placemark pmark = new Placemark();
                        pmark.Style = new Style();
                        pmark.Style.LineStyle = new LineStyle();
                        // Edge type 2 is drawn as runway and type 3 as a named segment. Any other
                        // value is drawn as taxiway.
                        if (edge.Type == 2)
                        {
                            pmark.Style.LineStyle.color = "7f0000FF";
                            pmark.name = "runway point";
                            pmark.description = "";
                        }
                        else if (edge.Type == 3)
                        {
                            // Type 3 takes its name from the connected node when that node has a
                            // non-empty StrId, and otherwise from this node. The name is never
                            // null in any branch, which the sort below relies on.
                            if (edge.ConnectedNode.StrId != null && edge.ConnectedNode.StrId.Length > 0)
                            {
                                pmark.name = edge.ConnectedNode.StrId ?? "";
                                pmark.description = edge.ConnectedNode.IcaoCodes ?? "";
                            }
                            else
                            {
                                pmark.name = node.StrId != null ? node.StrId : "";
                                pmark.description = node.IcaoCodes != null ? node.IcaoCodes : "";
                            }
                            pmark.Style.LineStyle.color = "7f00FF00";
                        }
                        else
                        {
                            pmark.Style.LineStyle.color = "7f00ffff";
                            pmark.name = "taxi point";
                            // For example, taxiway A from node 3 to node 7 gives "A from 3 to 7".
                            pmark.description = edge.TaxiWayName != null ? edge.TaxiWayName : "";
                            if (edge.SourceNode != null)
                                pmark.description += " from " + edge.SourceNode.Index;
                            if (edge.ConnectedNode != null)
                                pmark.description += " to " + edge.ConnectedNode.Index;
                        }
                        // Width and fill are the same for all edge types; only the line color
                        // differs.
                        pmark.Style.LineStyle.width = 4;
                        pmark.Style.PolyStyle = new PolyStyle();
                        pmark.Style.PolyStyle.color = "7f00ff00";
                        pmark.LineString = new LineString();
                        pmark.LineString.altitudeMode = "absolute";
                        pmark.LineString.tesselate = 1;
                        pmark.LineString.extrude = 1;
                        // Both ends use the map's altitude plus 50 after scaling, not per-node
                        // heights, so every segment of one map sits at a single absolute height.
                        pmark.LineString.coordinates = Math.Round(node.Point.Longitude, 10).ToString("F10", profile.culture) + "," + Math.Round(node.Point.Latitude, 10).ToString("F10", profile.culture) + "," + (Math.Round(currMap.Location.Altitude * Definitions.FeetInMeters + 50, 0)).ToString("F0", profile.culture) + "\n";
                        pmark.LineString.coordinates += Math.Round(edge.ConnectedNode.Point.Longitude, 10).ToString("F10", profile.culture) + "," + Math.Round(edge.ConnectedNode.Point.Latitude, 10).ToString("F10", profile.culture) + "," + (Math.Round(currMap.Location.Altitude * Definitions.FeetInMeters + 50, 0)).ToString("F0", profile.culture) + "\n";

                        folderMap.Placemarks.Add(pmark);
                    }
                    // Sorting runs after each node's edges are added, so the folder ends sorted by
                    // name. string.CompareTo compares culture-sensitively.
                    folderMap.Placemarks.Sort(delegate (Placemark pair1, Placemark pair2)
                    {
                        return pair1.name.CompareTo(pair2.name);
                    });
                }
                kmlFile.Document.folders.Add(folderMap);
            }

            XmlSerializer serializer = new XmlSerializer(typeof(kml));
            StreamWriter file = new StreamWriter(filename);
            serializer.Serialize(file, kmlFile);
            file.Close();

            return filename;
        }

        /// <summary>
        /// Builds a line through wpList in list order, with alpha af on the line and 7f on the fill
        /// prepended to the six-digit colors. Extrude is always on here. Both callers pass false,
        /// so the altitudes are read as heights above terrain.
        /// </summary>
        private Placemark GetPlaceMarkLine(List<GeoLocation> wpList, double cruiseAlt, string lineColor, string polyColor , bool absoluteAlt)
        {
            Placemark pmark = new Placemark();

            pmark.name = "";
            pmark.description = "";
            pmark.Style = new Style();
            pmark.Style.LineStyle = new LineStyle();
            pmark.Style.LineStyle.color = "af" + lineColor ;
            pmark.Style.LineStyle.width = 4;
            pmark.Style.PolyStyle = new PolyStyle();
            pmark.Style.PolyStyle.color = "7f" + polyColor ;
            pmark.LineString = new LineString();
            if (absoluteAlt)
            {
                pmark.LineString.altitudeMode = "absolute";
            } else
            {
                pmark.LineString.altitudeMode = "relativeToGround";
            }
            pmark.LineString.tesselate = 1;
            pmark.LineString.extrude = 1;
            string coordinates = "";

            foreach (GeoLocation loc in wpList)
            {
                // Each point becomes one "lon,lat,alt" entry followed by a newline.
                coordinates += Math.Round(loc.Longitude, 10).ToString("F10", profile.culture) + "," + Math.Round(loc.Latitude, 10).ToString("F10", profile.culture) + "," + (Math.Round(loc.Altitude * Definitions.FeetInMeters, 0)).ToString("F0", profile.culture) + "\n";
            }
            pmark.LineString.coordinates = coordinates;

            return pmark;
        }
        /**
         * Create a Linestring element for a KML placemark 
         */
        private Placemark GetPlaceMarkRoute(List<GeoLocation> wpList, GeoLocation currentLoc, string lineColor, string polyColor, bool isSelected)
        {
            // Appends currentLoc after all of wpList, so the line always ends at the present
            // position. An empty list yields a single coordinate.
            Placemark pmark = new Placemark();

            pmark.name = "";
            pmark.description = "";
            pmark.Style = new Style();
            pmark.Style.LineStyle = new LineStyle();
            pmark.Style.LineStyle.color = "af" + lineColor;
            pmark.Style.LineStyle.width = 4;
            if (isSelected)
            {
                // A selected route is drawn at width 20 instead of 4.
                pmark.Style.LineStyle.width = 20;
            }
            pmark.LineString = new LineString();
            pmark.LineString.altitudeMode = "absolute";
            pmark.LineString.tesselate = 1;
            // Without GeRouteExtrude there is no PolyStyle and no extrusion, so polyColor has no
            // effect.
            if (profile.GeRouteExtrude) {
                pmark.LineString.extrude = 1;
                pmark.Style.PolyStyle = new PolyStyle();
                pmark.Style.PolyStyle.color = "7f" + polyColor;
            }
            string coordinates = "";
            for (int i = 0; i < wpList.Count; i++)
            {
                GeoLocation loc = wpList[i];
                coordinates += Math.Round(loc.Longitude, 10).ToString("F10", profile.culture) + "," + Math.Round(loc.Latitude, 10).ToString("F10", profile.culture) + "," + (Math.Round(loc.Altitude * Definitions.FeetInMeters, 0)).ToString("F0", profile.culture) + "\n";
            }
            coordinates += Math.Round(currentLoc.Longitude, 10).ToString("F10", profile.culture) + "," + Math.Round(currentLoc.Latitude, 10).ToString("F10", profile.culture) + "," + (Math.Round(currentLoc.Altitude * Definitions.FeetInMeters, 0)).ToString("F0", profile.culture) + "\n";
            
            pmark.LineString.coordinates = coordinates;

            return pmark;
        }

        /// <summary>
        /// Returns three random bytes as six lowercase hex digits, so 255, 16 and 0 give ff1000.
        /// Callers prepend the alpha byte.
        /// </summary>
        private string getRandomColor()
        {
            int rn = rnd.Next(0, 256);
            int gn = rnd.Next(0, 256);
            int bn = rnd.Next(0, 256);
            return rn.ToString("x2") + gn.ToString("x2") + bn.ToString("x2"); 
        }

        /// <summary>
        /// Only the middle byte varies, and the outer two are always 00.
        /// </summary>
        private string getUserColor()
        {
            int rn = 0;
            int gn = rnd.Next(0, 256);
            int bn = 0;
            return rn.ToString("x2") + gn.ToString("x2") + bn.ToString("x2");
        }
    }
}
