using System;
using System.Collections.Generic;
using System.IO;

namespace BellaRia.ConfigFiles
{
    /// <summary>
    /// One "[Header]" section of a simulator .cfg file: the header line and the lines below it,
    /// blank and comment lines included, kept as read so the section is written back unchanged.
    /// </summary>
    public class CfgSection
    {
        /// <summary>The header line, e.g. "[Vcockpit01]"; null for sections that write their own.</summary>
        protected string title;
        /// <summary>The lines after the header.</summary>
        protected List<string> body = new List<string>();

        public CfgSection(string headerLine)
        {
            title = headerLine;
        }

        /// <summary>The header line as read.</summary>
        public string Title
        {
            get { return title; }
        }

        /// <summary>
        /// Appends the line to the body. Returns false, adding nothing, at the end of the file
        /// (null) or at the next section header (a line with '[' that is not a comment).
        /// </summary>
        public bool AddLine(string line)
        {
            if (line == null || (!line.Trim().StartsWith("//") && !line.Trim().StartsWith(";") && line.Contains("[")))
            {
                return false;
            }
            body.Add(line);
            return true;
        }

        /// <summary>
        /// Value of the first "key = value" line whose key matches (case-insensitive), trimmed and
        /// without quotes; null if there is none.
        /// </summary>
        public string GetValue(string key)
        {
            foreach (string line in body)
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && line.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Trim().Trim('"');
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the value of every "key = value" line with the key, or appends one if there is
        /// none.
        /// </summary>
        public void SetValue(string key, string value)
        {
            bool found = false;
            for (int i = 0; i < body.Count; i++)
            {
                int eq = body[i].IndexOf('=');
                if (eq > 0 && body[i].Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    string rest = body[i].Substring(eq + 1);
                    body[i] = body[i].Substring(0, eq + 1) + rest.Substring(0, rest.Length - rest.TrimStart().Length) + value;
                    found = true;
                }
            }
            if (!found)
            {
                // before the trailing blank lines, so the section stays together
                int pos = body.Count;
                while (pos > 0 && body[pos - 1].Trim().Length == 0)
                {
                    pos--;
                }
                body.Insert(pos, key + "=" + value);
            }
        }

        /// <summary>
        /// Reads a whole .cfg file into its sections, in file order; lines before the first header
        /// go into a section without a header.
        /// </summary>
        public static List<CfgSection> ReadSections(StreamReader reader)
        {
            List<CfgSection> sections = new List<CfgSection>();
            CfgSection section = new CfgSection(null);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (!section.AddLine(line))
                {
                    if (section.title != null || section.body.Count > 0)
                    {
                        sections.Add(section);
                    }
                    section = new CfgSection(line);
                }
            }
            if (section.title != null || section.body.Count > 0)
            {
                sections.Add(section);
            }
            return sections;
        }

        /// <summary>
        /// Writes the header and the body as read; the blank lines between sections are part of
        /// the body.
        /// </summary>
        public void WriteData(StreamWriter writer)
        {
            if (title != null)
            {
                writer.WriteLine(title);
            }
            foreach (string line in body)
            {
                writer.WriteLine(line);
            }
        }
    }
}
