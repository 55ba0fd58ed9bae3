/*
 * Builds two flying aircraft with short trails, writes the live KML through KmlHandler into the
 * fixture folder, and parses the written file with LINQ to XML. The test checks folder and
 * placemark structure, coordinates and line widths, then checks the loop file that links to the
 * live file. The profile's parameters are swapped for defaults and restored afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BellaRia.KML;
using Xunit;

namespace BellaRia.Tests
{
    [Collection("Profile")]
    public class KmlTests
    {
        /// <summary>
        /// KML 2.2 elements live in this namespace; each element lookup below must be qualified
        /// with it or it finds nothing.
        /// </summary>
        private static readonly XNamespace Kml = "http://www.opengis.net/kml/2.2";
        private readonly ProfileFixture fx;

        public KmlTests(ProfileFixture fx)
        {
            this.fx = fx;
        }

        /// <summary>
        /// Two points are appended to the route and a third position is left as currentLoc, so the
        /// exported trail has three coordinate lines. Each step adds 0.01° to latitude and
        /// longitude and 1000 ft to altitude.
        /// </summary>
        private static AiAircraft Flying(string callsign, uint objectId, double lat, double lon)
        {
            AiAircraft ac = new AiAircraft(callsign, callsign.ToLower(), 0, "Boeing 737-800", new GeoLocation(lat, lon, 5000));
            ac.objectId = objectId;
            ac.trafficState = TRAFFICSTATE.ENROUTE;
            ac.currentLoc = new GeoLocation(lat, lon, 5000);
            ac.AppendCurrentRoute();
            ac.currentLoc = new GeoLocation(lat + 0.01, lon + 0.01, 6000);
            ac.AppendCurrentRoute();
            ac.currentLoc = new GeoLocation(lat + 0.02, lon + 0.02, 7000);
            return ac;
        }

        [Fact]
        public void LiveFileHoldsUserAndEachAircraftWithTrailAndTheLoopLinksToIt()
        {
            Definitions p = fx.Profile;
            Parameters saved = p.parameters;
            try
            {
                p.parameters = new Parameters();
                // Both files are written into the fixture folder rather than a user path.
                p.GeLivePath = fx.Dir;
                p.GeLiveShowAllRoutes = true;
                KmlHandler handler = new KmlHandler();
                GeoLocation user = new GeoLocation(50.0, 8.5, 1000);
                List<GeoLocation> userRoute = new List<GeoLocation> { new GeoLocation(49.99, 8.49, 900) };
                List<AiAircraft> ai = new List<AiAircraft> { Flying("DLH1", 11, 50.1, 8.6), Flying("BAW2", 12, 49.9, 8.4) };

                // The last argument, 11, is the object id of DLH1, whose trail is later expected
                // at width 20.
                handler.KmlExportLive(user, userRoute, ai, new List<AiAircraft>(), 11);
                string loop = handler.KmlExportLiveLoop(user);

                XElement root = XDocument.Load(Path.Combine(fx.Dir, "LLTX_Google_Earth_Live.kml")).Root;
                Assert.Equal(Kml + "kml", root.Name);
                XElement doc = root.Element(Kml + "Document");
                // The document holds its name followed by four folders; the dictionary below keys
                // them by their own name elements, which must therefore be distinct.
                Assert.Equal(new[] { "name", "Folder", "Folder", "Folder", "Folder" }, doc.Elements().Select(e => e.Name.LocalName));
                Dictionary<string, XElement> folders = doc.Elements(Kml + "Folder").ToDictionary(f => f.Element(Kml + "name").Value);
                foreach (XElement pm in root.Descendants(Kml + "Placemark"))
                {
                    Assert.Equal(new[] { "name", "description", "Style" }, pm.Elements().Take(3).Select(e => e.Name.LocalName));
                }

                XElement[] userMarks = folders["User position"].Elements(Kml + "Placemark").ToArray();
                Assert.Equal("User", userMarks[0].Element(Kml + "name").Value);
                // KML order is longitude, latitude, altitude; 1000 ft × 0.3048 = 304.8, written as
                // 305 metres.
                Assert.Equal("8.5000000000,50.0000000000,305", userMarks[0].Element(Kml + "Point").Element(Kml + "coordinates").Value);
                // The one stored user route point plus the current position gives two lines.
                Assert.Equal(2, Lines(userMarks[1]).Length);

                Assert.Equal(new[] { "DLH1", "BAW2" }, folders["Live Traffic"].Elements(Kml + "Placemark").Select(e => e.Element(Kml + "name").Value));
                XElement[] trails = folders["Current Flightplans"].Elements(Kml + "Placemark").ToArray();
                Assert.Equal(2, trails.Length);
                foreach (XElement trail in trails)
                {
                    Assert.Equal(new[] { "extrude", "tessellate", "altitudeMode", "coordinates" }, trail.Element(Kml + "LineString").Elements().Select(e => e.Name.LocalName));
                    Assert.Equal(3, Lines(trail).Length);
                }
                // The last point of DLH1: 50.1 + 0.02 and 8.6 + 0.02, and 7000 ft × 0.3048 =
                // 2133.6, rounded to 2134 metres.
                Assert.Equal("8.6200000000,50.1200000000,2134", Lines(trails[0])[2]);
                // the followed aircraft's trail is drawn wide
                Assert.Equal("20", trails[0].Descendants(Kml + "width").Single().Value);
                Assert.Equal("4", trails[1].Descendants(Kml + "width").Single().Value);

                XElement link = XDocument.Load(loop).Root.Element(Kml + "Document").Element(Kml + "NetworkLink").Element(Kml + "Link");
                Assert.Equal(Path.Combine(fx.Dir, "LLTX_Google_Earth_Live.kml"), link.Element(Kml + "href").Value);
                // The loop file's network link reloads the live file every 5 seconds.
                Assert.Equal("5", link.Element(Kml + "refreshInterval").Value);
            }
            finally
            {
                p.parameters = saved;
            }
        }

        private static string[] Lines(XElement placemark)
        {
            // Coordinates are newline-separated; RemoveEmptyEntries drops the empty pieces around
            // leading or trailing breaks.
            return placemark.Element(Kml + "LineString").Element(Kml + "coordinates").Value.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
