using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace BellaRia
{
    /// <summary>
    /// One add-ons.cfg (or scenery.cfg) file: its name, text encoding, the packages and the
    /// discovery paths read from it.
    /// </summary>
    public class AddOnConfig
    {
        public string filename;
        public Encoding fileEncoding;
        public List<AddonPackage> packages = new List<AddonPackage>();
        public List<DiscoveryPath> discoveryPaths = new List<DiscoveryPath>();

        public AddOnConfig(string filename, Encoding fileEncoding)
        {
            this.filename = filename;
            this.fileEncoding = fileEncoding;
        }
    }

    /// <summary>
    /// A [Package.N] entry of add-ons.cfg: the package folder (holding add-on.xml), title,
    /// required flag and the add-on.xml read from it.
    /// </summary>
    public class AddonPackage
    {
        public string name;
        public string Path;
        public string Title;
        public bool Required;
        /// <summary>
        /// Compared when scenery elements of equal layer from different packages are sorted
        /// (SceneryElement.CompareTo).
        /// </summary>
        public int index;
        public AddOnXml addonXml;

        public AddonPackage(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Init object with next line
        /// </summary>
        /// <returns>false if no more entrys in this section</returns>
        public bool AddLine(string line)
        {
            if (line == null || !line.Trim().StartsWith("//") && line.StartsWith("[")) return false;
            if (!line.Contains("=")) return true;

            string key = line.Substring(0, line.IndexOf('=')).Trim().ToLower();
            string val = line.Substring(line.IndexOf('=') + 1).Trim();
            if (key.Equals("path")) Path = val;
            if (key.Equals("title")) Title = val;
            if (key.Equals("required")) Required = val.ToLower().StartsWith("true");
            return true;
        }
    }

    /// <summary>
    /// The add-on.xml of a package: &lt;SimBase.Document Type="AddOnXml"&gt; with &lt;AddOn.Name&gt; and
    /// one &lt;AddOn.Component&gt; per component.
    /// </summary>
    [XmlRoot("SimBase.Document")]
    public class AddOnXml
    {
        [XmlElement("AddOn.Name")]
        public string addonName;

        [XmlElement("AddOn.Component")]
        public List<AddonComponent> components;

        [XmlIgnore]
        public AddonPackage package;

        /// <summary>
        /// Full name of the add-on.xml file.
        /// </summary>
        [XmlIgnore]
        public string path;
    }

    /// <summary>
    /// One &lt;AddOn.Component&gt; of add-on.xml: category (e.g. Scenery, SimObjects), path
    /// (relative to the package folder or absolute), name and optional layer.
    /// </summary>
    public class AddonComponent
    {
        public string Category;
        public string Path;
        public string Name;
        public string Layer;

        [XmlIgnore]
        public AddonPackage package;
        /// <summary>
        /// Position of the component in its add-on.xml, from 1.
        /// </summary>
        [XmlIgnore]
        public int index;
        /// <summary>
        /// 0 for the roaming add-ons.cfg, 1 for the ProgramData one.
        /// </summary>
        [XmlIgnore]
        public int configIndex;
        [XmlIgnore]
        public bool active;
        /// <summary>
        /// The scenery element made from this component, null for other categories.
        /// </summary>
        [XmlIgnore]
        public SceneryElement eleRef;
    }
}
