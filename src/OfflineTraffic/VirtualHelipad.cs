using System.Xml.Serialization;
using BellaRia.Database;

namespace BellaRia.OfflineTraffic
{
    /// <summary>
    /// A helipad that exists in no scenery (e.g. an oil rig), placed by the program; saved in the
    /// offline model database.
    /// </summary>
    public class VirtualHelipad
    {
        /// <summary>Pseudo ICAO id of the pad.</summary>
        public string icao;
        /// <summary>Latitude in degrees.</summary>
        public double latitude;
        /// <summary>Longitude in degrees.</summary>
        public double longitude;
        /// <summary>Altitude in ft MSL.</summary>
        public double altitude;
        /// <summary>Heading of the pad in degrees true.</summary>
        public double headingDegrees;
        /// <summary>True for a military pad.</summary>
        public bool isMilitary;
        /// <summary>Pad object placed in the simulator: "small" or "none".</summary>
        public string padObjectType;
        /// <summary>True once the pad object was created in the simulator.</summary>
        [XmlIgnore]
        public bool padObjectCreated;
        /// <summary>Simulator object id of the pad object.</summary>
        [XmlIgnore]
        public uint objectId;

        private Node node;

        /// <summary>
        /// The pad as a map node, built once and kept (its Occupied flag holds state).
        /// </summary>
        [XmlIgnore]
        public Node Node
        {
            get
            {
                if (node == null)
                {
                    node = new Node(null)
                    {
                        StrId = icao,
                        Point = new GeoLocation(latitude, longitude, altitude) { Heading = headingDegrees },
                        isVirtualHelipad = true,
                        isMilitary = isMilitary,
                        showsPadObject = padObjectType != null && !padObjectType.Equals("none")
                    };
                }
                return node;
            }
        }
    }
}
