using System.IO;

namespace BellaRia
{
    public class DiscoveryPath
    {
        public string Title;
        public string Path;
        public string Type;
        public string Active;

        /// <summary>
        /// Init object with next line
        /// </summary>
        /// <returns>false if no more entrys in this section</returns>
        public bool AddLine(string line)
        {
            // A section ends at the next line starting with "[" unless it is commented out with
            // "//"; a null line (end of file) also ends it.
            if (line == null || !line.Trim().StartsWith("//") && line.StartsWith("[")) return false;

            // Keys are matched by prefix without case, so "PathX=..." also sets Path; a line
            // without "=" throws IndexOutOfRangeException. A path or title keeps any later "=".
            if (line.ToLower().StartsWith("Path".ToLower())) Path = line.Split(new[] { '=' }, 2)[1].Trim();
            if (line.ToLower().StartsWith("Active".ToLower())) Active = line.Split('=')[1].Trim();
            if (line.ToLower().StartsWith("Title".ToLower())) Title = line.Split(new[] { '=' }, 2)[1].Trim();
            if (line.ToLower().StartsWith("Type".ToLower())) Type = line.Split('=')[1].Trim();

            return true;
        }


        /// <summary>
        /// Write Discovery Path into addons.cfg
        /// </summary>
        /// <param name="writer">text output stream already opened</param>
        /// <param name="index">index in discovery path list</param>
        public void WriteToAddonsCfg(StreamWriter writer, int index)
        {
            // [DiscoveryPath.0]
            // Title=??
            // Type=??
            writer.WriteLine("[DiscoveryPath." + index + "]");
            // Path is always written, even when null, giving "Path=".
            writer.WriteLine("Path=" + Path);
            if (Title != null && Title.Length > 0) writer.WriteLine("Title=" + Title);
            if (Type != null && Type.Length > 0) writer.WriteLine("Type=" + Type);
            // Active is written whenever it was read, even when empty.
            if (Active != null) writer.WriteLine("Active=" + Active);
        }

    }
}
