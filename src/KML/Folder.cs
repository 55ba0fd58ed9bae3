using System.Collections.Generic;
using System.Xml.Serialization;

namespace BellaRia.KML
{
    /// <summary>
    /// A named group of placemarks, written without a wrapper element.
    /// </summary>
    public class Folder
    {
        public string name;
        [XmlElement("Placemark")]
        public List<Placemark> Placemarks;
    }
}
