using System.Xml.Serialization;

namespace BellaRia.KML
{
    /// <summary>
    /// Root of every exported file; puts the whole tree in the KML 2.2 namespace.
    /// </summary>
    [XmlRoot("kml", Namespace = "http://www.opengis.net/kml/2.2")]
    public class kml
    {
        public Document Document;
    }
}
