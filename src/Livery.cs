using System;
using System.Collections.Generic;
using System.IO;

namespace BellaRia
{
    /// <summary>
    /// One [fltsim.N] entry of an aircraft.cfg: title, texture, panel, thumbnail, variation and
    /// ATC id, with all lines of the entry.
    /// </summary>
    public class Livery : IComparable<Livery>
    {
        public DirectoryInfo aircraftdir;
        /// <summary>
        /// Name of the SimObjects category folder holding the aircraft, e.g. "Airplanes".
        /// </summary>
        public string categoryDir;
        public List<string> acdata = new List<string>();
        public string title;
        public string textureName;
        public string panelName;
        public string thumbnailName;
        public string uiVariation;
        public string atcid;
        public bool hasPanel;

        public Livery(DirectoryInfo aircraftDir)
        {
            aircraftdir = aircraftDir;
            categoryDir = aircraftDir.Parent != null ? aircraftDir.Parent.Name : "";
        }

        /// <summary>
        /// True for a null or empty filter, else when title, variation or folder name contain it
        /// (case ignored).
        /// </summary>
        public bool ApplyFilter(string filter)
        {
            if (filter == null || filter.Length == 0) return true;
            string f = filter.ToLower();
            return (title != null && title.ToLower().Contains(f)) || (uiVariation != null && uiVariation.ToLower().Contains(f))
                || aircraftdir.Name.ToLower().Contains(f);
        }

        /// <summary>
        /// Sorted by category folder, aircraft folder and title.
        /// </summary>
        public int CompareTo(Livery other)
        {
            int res = string.Compare(categoryDir, other.categoryDir, StringComparison.OrdinalIgnoreCase);
            if (res == 0) res = string.Compare(aircraftdir.Name, other.aircraftdir.Name, StringComparison.OrdinalIgnoreCase);
            if (res == 0) res = string.Compare(title, other.title, StringComparison.OrdinalIgnoreCase);
            return res;
        }
    }
}
