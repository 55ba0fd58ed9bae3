using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BellaRia
{
    /// <summary>
    /// The simulators the program tells apart.
    /// </summary>
    public enum SIMULATOR { FSX, FSX_SE, P3D_V1, P3D_V2, P3D_V3, P3D_V4, P3D_V5 }

    /// <summary>
    /// An installed simulator: its kind, installation folder and main configuration file
    /// (FSX.cfg / FSX_SE.cfg).
    /// </summary>
    public class Simulator
    {
        public SIMULATOR sim;
        public string SimDirectory;
        public string SimCfgFile;

        public Simulator(SIMULATOR sim, string simDirectory, string simCfgFile)
        {
            this.sim = sim;
            SimDirectory = simDirectory;
            SimCfgFile = simCfgFile;
        }

        /// <summary>
        /// Adds the SimObjects folders of the [Main] section of the simulator configuration
        /// (SimObjectPaths.N=SimObjects\Airplanes ...), relative ones taken from the simulator
        /// folder, and only those that exist.
        /// </summary>
        public void GetSimObjectsPaths(List<string> paths)
        {
            if (SimCfgFile == null || !File.Exists(SimCfgFile)) return;
            using (StreamReader reader = new StreamReader(SimCfgFile, Encoding.Default, true))
            {
                string line;
                bool inMain = false;
                while ((line = reader.ReadLine()) != null)
                {
                    string l = line.Trim();
                    if (l.StartsWith("["))
                    {
                        inMain = l.ToLower().StartsWith("[main]");
                        continue;
                    }
                    if (inMain && l.ToLower().StartsWith("simobjectpaths.") && l.Contains("="))
                    {
                        string path = l.Substring(l.IndexOf('=') + 1).Trim();
                        if (!Path.IsPathRooted(path)) path = Path.Combine(SimDirectory, path);
                        if (Directory.Exists(path) && !paths.Contains(path)) paths.Add(path);
                    }
                }
            }
        }
    }
}
