/*
 * Serialized KML line geometry; the tesselate field is written as the element tessellate.
 */
using System.Xml.Serialization;

namespace BellaRia.KML
{
    public class LineString
    {
        public int extrude;
        [XmlElement("tessellate")]
        public int tesselate;
        public string altitudeMode;
        public string coordinates;
    }
}
