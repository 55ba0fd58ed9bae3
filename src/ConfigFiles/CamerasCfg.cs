using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BellaRia.ConfigFiles
{
    /// <summary>
    /// The camera definitions of a cfg file: the simulator's cameras.cfg, or an aircraft.cfg,
    /// which holds the aircraft's own views in the same [CameraDefinition.N] sections. Keeps every
    /// section so the file can be written back with only the changed keys differing.
    /// </summary>
    public class CamerasCfg
    {
        /// <summary>Full path of the file.</summary>
        public string fileName;
        /// <summary>All sections in file order.</summary>
        public List<CfgSection> sections;
        /// <summary>The [CameraDefinition.N] sections, in file order.</summary>
        public List<CfgSection> cameraDefinitions = new List<CfgSection>();
        /// <summary>The view categories in the order of their first camera.</summary>
        public List<Category> categories = new List<Category>();
        /// <summary>True when a camera is a virtual cockpit view (Origin "Virtual Cockpit").</summary>
        public bool vcfound;

        /// <summary>
        /// Reads the file (system code page, as the simulator writes it).
        /// </summary>
        public CamerasCfg(string fileName)
        {
            this.fileName = fileName;
            using (StreamReader reader = new StreamReader(fileName, Encoding.Default))
            {
                sections = CfgSection.ReadSections(reader);
            }
            foreach (CfgSection section in sections)
            {
                if (section.Title != null && section.Title.Trim().ToLower().StartsWith("[cameradefinition"))
                {
                    cameraDefinitions.Add(section);
                }
            }
            FillCategories();
        }

        /// <summary>
        /// Rebuilds vcfound and categories from the camera definitions. A category is hidden from
        /// view cycling only when every one of its cameras has "CycleHidden" set (Yes/True/1).
        /// </summary>
        private void FillCategories()
        {
            vcfound = false;
            categories.Clear();
            foreach (CfgSection cam in cameraDefinitions)
            {
                string origin = cam.GetValue("Origin");
                if (origin != null && origin.Equals("Virtual Cockpit", StringComparison.OrdinalIgnoreCase))
                {
                    vcfound = true;
                }
                string catName = cam.GetValue("Category");
                if (catName == null)
                {
                    continue;
                }
                bool hidden = IsTrue(cam.GetValue("CycleHidden"));
                Category cat = GetCategory(catName);
                if (cat == null)
                {
                    categories.Add(new Category(catName, hidden));
                }
                else if (!hidden)
                {
                    cat.cycleHidden = false;
                }
            }
        }

        private static bool IsTrue(string value)
        {
            return value != null && (value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("1"));
        }

        /// <summary>
        /// The category with that name (case-insensitive), or null.
        /// </summary>
        public Category GetCategory(string catName)
        {
            foreach (Category cat in categories)
            {
                if (cat.catName.Equals(catName, StringComparison.OrdinalIgnoreCase))
                {
                    return cat;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets "CycleHidden" on every camera of the category; false if it has no camera.
        /// </summary>
        public bool SetCycleHidden(string catName, bool hidden)
        {
            bool found = false;
            foreach (CfgSection cam in cameraDefinitions)
            {
                string cat = cam.GetValue("Category");
                if (cat != null && cat.Equals(catName, StringComparison.OrdinalIgnoreCase))
                {
                    cam.SetValue("CycleHidden", hidden ? "Yes" : "No");
                    found = true;
                }
            }
            FillCategories();
            return found;
        }

        /// <summary>
        /// Adds a camera definition with the next free number, made of "key=value" lines.
        /// </summary>
        public void AddCameraDefinition(List<string> lines)
        {
            int max = -1;
            foreach (CfgSection cam in cameraDefinitions)
            {
                int num;
                string title = cam.Title.Trim();
                int dot = title.IndexOf('.');
                if (dot > 0 && int.TryParse(title.Substring(dot + 1).TrimEnd(']'), out num) && num > max)
                {
                    max = num;
                }
            }
            CfgSection section = new CfgSection("[CameraDefinition." + (max + 1).ToString("000") + "]");
            foreach (string line in lines)
            {
                section.AddLine(line);
            }
            section.AddLine("");
            sections.Add(section);
            cameraDefinitions.Add(section);
            FillCategories();
        }

        /// <summary>
        /// Writes every section back, in file order, to fileName.
        /// </summary>
        public void Write()
        {
            using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.Default))
            {
                foreach (CfgSection section in sections)
                {
                    section.WriteData(writer);
                }
            }
        }
    }
}
