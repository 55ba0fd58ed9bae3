using System.Xml.Serialization;

namespace BellaRia.KML
{
    /// <summary>
    /// Anchor point of an icon; KML takes all four values as attributes.
    /// </summary>
    public class hotSpot
    {
        [XmlAttribute]
        public double x;
        [XmlAttribute]
        public double y;
        [XmlAttribute]
        public string xunits;
        [XmlAttribute]
        public string yunits;
    }
}
