using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BellaRia.ConfigFiles
{
    /// <summary>
    /// The aircraft.cfg of an aircraft, read into its sections (e.g. [fltsim.0], [General] and
    /// the aircraft's own [CameraDefinition.N] views).
    /// </summary>
    public class AircraftCfg
    {
        /// <summary>Full path of the file.</summary>
        public string fileName;
        /// <summary>All sections in file order.</summary>
        public List<CfgSection> sections;

        /// <summary>
        /// Reads the file (system code page, as the simulator writes it).
        /// </summary>
        public AircraftCfg(string fileName)
        {
            this.fileName = fileName;
            using (StreamReader reader = new StreamReader(fileName, Encoding.Default))
            {
                sections = CfgSection.ReadSections(reader);
            }
        }
    }
}
