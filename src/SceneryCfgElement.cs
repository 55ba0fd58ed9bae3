using System;
using System.IO;
using System.Collections.Generic;


namespace BellaRia
{
    /// <summary>
    /// The order of these values matters: CompareTo uses it to break ties between equal layers.
    /// </summary>
    public enum PARENT { SCENERYCFG, ADDONXML }

    /// <summary>
    /// Entrys in configurations files scenary.cfg aand add-ons.cfg (add-on Manager)
    /// Implements sorting regarding layer values
    /// </summary>
    public class SceneryElement : IComparable<SceneryElement>
    {
        public PARENT parent;
        public string Package;
        public string Title;
        public string Local;
        public string Texture_ID;
        public bool Active;
        public bool Required;
        public int Layer;
        // Calculated for computing traffic elements, irrelevant for MFS configuration files
        public int numFiles;
        public double sizeMbyte;

        public AddonPackage packageRef;
        public AddonComponent componentRef;

        private List<string> body = new List<string>();
        private bool isPathOK;
        public bool pathScanned;
        public string sceneryPath;

        /// <summary>
        /// Layer starts at -1, so entries without a Layer key sort before all entries with a layer
        /// of 0 or more.
        /// </summary>
        public SceneryElement(PARENT parent, string package)
        {
            this.parent = parent;
            Package = package;
            Layer = -1;
        }

        /// <summary>
        /// Init object with next line
        /// </summary>
        /// <returns>false if no more entrys in this section</returns>
        public bool AddLine(string line)
        {
            // A line starting with "[" ends the section unless its trimmed form starts with "//";
            // null (end of file) also ends it.
            if (line == null || !line.Trim().StartsWith("//") && line.StartsWith("[")) return false;

            // Every line is kept in body, including comments and unknown keys.
            body.Add(line);

            // Key matching is a case-insensitive prefix test, so "Title" also matches "TitleX"; a
            // line without "=" throws IndexOutOfRangeException. A title or path keeps any later "=".
            if (line.ToLower().StartsWith("Title".ToLower())) Title = line.Split(new[] { '=' }, 2)[1].Trim();
            if (line.ToLower().StartsWith("Local".ToLower())) Local = line.Split(new[] { '=' }, 2)[1].Trim();
            // Remote is used only while no Local has been read; a later Local line overwrites it.
            if (line.ToLower().StartsWith("Remote".ToLower()) && Local == null) Local = line.Split(new[] { '=' }, 2)[1].Trim();
            if (line.ToLower().StartsWith("Texture_ID".ToLower())) Texture_ID = line.Split('=')[1].Trim();
            if (line.ToLower().StartsWith("Active".ToLower()))
            {
                string val = line.Split('=')[1].Trim();
                // Any value starting with "true" (any case) counts as true; everything else,
                // including empty, is false.
                if (val != null && val.ToLower().StartsWith("true")) Active = true; else Active = false;
            }
            if (line.ToLower().StartsWith("Required".ToLower()))
            {
                string val = line.Split('=')[1].Trim();
                if (val != null && val.ToLower().StartsWith("true")) Required = true; else Required = false;
            }
            // int.Parse throws FormatException on a non-numeric layer, which aborts reading the
            // whole section.
            if (line.ToLower().StartsWith("Layer".ToLower())) Layer = int.Parse(line.Split('=')[1].Trim());

            return true;
        }


        /// <summary>
        /// Verify that this scenery path has bgl files
        /// </summary>
        /// <returns>false if no bgl files in this path (scenery element not added to traffic list)</returns>
        public bool IsSceneryPathOK(string PathToSimulator)
        {
            // Without Local the path is never scanned and pathScanned stays false.
            if (Local == null) return false;
            if (pathScanned) return isPathOK;
            pathScanned = true;
            isPathOK = false;

            try
            {
                sceneryPath = "";
                if (packageRef != null && packageRef.addonXml != null)
                {
                    // An element from an add-on.xml resolves Local against its package folder, not
                    // the simulator folder.
                    if (packageRef.Path != null) sceneryPath = Path.Combine(packageRef.Path, Local);
                }
                else
                {
                    // A relative Local from scenery.cfg is taken relative to the simulator folder;
                    // with no simulator folder sceneryPath stays "".
                    if (!Path.IsPathRooted(Local))
                    {
                        if (PathToSimulator != null) sceneryPath = Path.Combine(PathToSimulator, Local);
                    }
                    else
                        sceneryPath = Local;
                }
                DirectoryInfo di = new DirectoryInfo(sceneryPath);
                if (di.Exists)
                {
                    foreach (DirectoryInfo d in di.GetDirectories())
                    {
                        // A "scenery" subfolder decides the result: with no .bgl files the loop
                        // stops there and only the folder's own .bgl files can still count.
                        if (d.Name.ToLower().Equals("scenery"))
                        {
                            if (d.GetFiles("*.bgl").Length == 0) break;
                            isPathOK = true;
                            break;
                        }
                    }
                    // Falls back to .bgl files lying directly in the element folder.
                    if (!isPathOK && di.GetFiles("*.bgl").Length > 0) isPathOK = true;
                }
            }
            catch { }

            return isPathOK;
        }

        /// <summary>
        /// Implement interface, sorting Layer ascending
        /// </summary>
        int IComparable<SceneryElement>.CompareTo(SceneryElement other)
        {
            if (this.Layer == other.Layer)
            {
                // If include configfiles add-on.xml, sorting is
                // 1: add-ons.cfg mostly fitting in new entries
                // 2: single add-on.xml (no order in scenery.cfg)
                // 3: scenery.cfg, order reversed as in text file
                if (parent == other.parent && parent == PARENT.ADDONXML)
                {
                    // Relies on packageRef and componentRef being set for every ADDONXML element;
                    // a null would throw here.
                    if (packageRef.Equals(other.packageRef)) return componentRef.index.CompareTo(other.componentRef.index);
                    return packageRef.index.CompareTo(other.packageRef.index);
                }
                // for add-ons.cfg packages force sorting to end (-1) if layers are equal
                return -1*parent.CompareTo(other.parent);
            }
            return Layer.CompareTo(other.Layer);
        }

        /// <summary>
        /// Pads to three digits, e.g. 7 -&gt; "007", 42 -&gt; "042"; 1000 stays "1000". Negative
        /// values get "00" in front, e.g. -5 -&gt; "00-5".
        /// </summary>
        public string make3Digits(int val)
        {
            String res = "" + val;
            if (val < 10) res = "00" + res;
            else if (val < 100) res = "0" + res;
            return res;
        }

        /// <summary>
        /// Presentation in ListView for setting active scenerys
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }

}
