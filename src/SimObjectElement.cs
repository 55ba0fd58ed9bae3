/*
 * Holds one entry of a SimObjects configuration section: AddLine fills it from the lines after a
 * header, CompareTo orders entries by Package, and WriteToSimObjectsCfg writes it back under a
 * given entry index.
 */
using System;
using System.Collections.Generic;

namespace BellaRia
{
    public class SimObjectElement : IComparable<SimObjectElement>
    {
        public string Package;
        public string Title;
        public string Path;
        public bool Active;
        public bool Required;

        public AddonPackage packageRef;
        public AddonComponent componentRef;

        private List<string> body = new List<string>();


        public SimObjectElement(string package)
        {
            Package = package;
        }


        /// <summary>
        /// Init object with next line
        /// </summary>
        /// <returns>false if no more entrys in this section</returns>
        public bool AddLine(string line)
        {
            // A header counts only when "[" is the very first character, so an indented header is
            // read as a key line.
            if (line == null || !line.Trim().StartsWith("//") && line.StartsWith("[")) return false;

            body.Add(line);

            // Keys match by case-insensitive prefix, and Split('=')[1] keeps only the text up to a
            // second "=", so "Title=A=B" yields "A"; a line without "=" throws
            // IndexOutOfRangeException.
            if (line.ToLower().StartsWith("Title".ToLower())) Title = line.Split('=')[1].Trim();
            if (line.ToLower().StartsWith("Path".ToLower())) Path = line.Split('=')[1].Trim();
            if (line.ToLower().StartsWith("Active".ToLower()))
            {
                string val = line.Split('=')[1].Trim();
                // Any value starting with "true", in any case, sets the flag; every other value
                // clears it.
                if (val != null && val.ToLower().StartsWith("true")) Active = true; else Active = false;
            }
            if (line.ToLower().StartsWith("Required".ToLower()))
            {
                string val = line.Split('=')[1].Trim();
                if (val != null && val.ToLower().StartsWith("true")) Required = true; else Required = false;
            }
            return true;
        }

        #region IComparable<SimObjectElement> Member

        /// <summary>
        /// Implement interface, sorting by package ascending
        /// </summary>
        int IComparable<SimObjectElement>.CompareTo(SimObjectElement other)
        {
            // Culture-sensitive string comparison; a null Package on this element throws
            // NullReferenceException.
            return Package.CompareTo(other.Package);
        }

        #endregion

        /// <summary>
        /// Write SimObjectElement into SimObjects configuration file
        /// </summary>
        /// <param name="writer">text output stream already opened</param>
        /// <param name="index">index in entry list</param>
        public void WriteToSimObjectsCfg(System.IO.StreamWriter writer, int index)
        {
            // [Entry.119]
            // Active=TRUE
            // Required=FALSE
            writer.WriteLine("[Entry." + index + "]");
            writer.WriteLine("Title=" + Title);
            writer.WriteLine("Path=" + Path);
            // Flags are written upper-case, which AddLine reads back as the same values.
            writer.WriteLine("Active=" + (Active ? "TRUE" : "FALSE"));
            writer.WriteLine("Required=" + (Required ? "TRUE" : "FALSE"));
        }
    }

}
