using System.Collections.Generic;
using System.Xml.Serialization;

namespace BellaRia.KML
{
    /// <summary>
    /// Fields follow the KML order: name, the view, then the features (link and folders).
    /// </summary>
    public class Document
    {
        public string name;
        public LookAt LookAt;
        public NetworkLink NetworkLink;
        [XmlElement("Folder")]
        public List<Folder> folders;
    }
}
