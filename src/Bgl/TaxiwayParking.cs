using System.Collections.Generic;

namespace BellaRia.Bgl
{
    /// <summary>
    /// One parking spot of a parking record: index (target of parking taxi paths), name, number,
    /// type, position, heading, radius and tee offsets (metres), altitude (feet, P3D v5 only)
    /// and the airline codes.
    /// </summary>
    public class TaxiwayParking
    {
        private static readonly string[] names = { "NONE", "PARKING", "N_PARKING", "NE_PARKING", "E_PARKING", "SE_PARKING",
            "S_PARKING", "SW_PARKING", "W_PARKING", "NW_PARKING", "GATE", "DOCK" };
        private static readonly string[] types = { "NONE", "RAMP_GA", "RAMP_GA_SMALL", "RAMP_GA_MEDIUM", "RAMP_GA_LARGE",
            "RAMP_CARGO", "RAMP_MIL_CARGO", "RAMP_MIL_COMBAT", "GATE_SMALL", "GATE_MEDIUM", "GATE_HEAVY", "DOCK_GA",
            "FUEL", "VEHICLES", "RAMP_GA_EXTRA", "GATE_EXTRA" };

        public int index;
        public int name;
        public int number;
        public int type;
        public double latitude;
        public double longitude;
        public double altitude;
        public double heading;
        public double radius;
        public double teeOffset1;
        public double teeOffset2;
        public double teeOffset3;
        public double teeOffset4;
        public List<string> icaoCodes = new List<string>();

        public TaxiwayParking(int index, int name, int number, int type, double latitude, double longitude,
            double heading, double radius, double tee1, double tee2, double tee3, double tee4)
        {
            this.index = index;
            this.name = name;
            this.number = number;
            this.type = type;
            this.latitude = latitude;
            this.longitude = longitude;
            this.heading = heading;
            this.radius = radius;
            teeOffset1 = tee1;
            teeOffset2 = tee2;
            teeOffset3 = tee3;
            teeOffset4 = tee4;
        }

        /// <summary>
        /// Name of the spot, e.g. "GATE_B", "PARKING", "N_PARKING".
        /// </summary>
        public string NameStr
        {
            get
            {
                if (name >= 12 && name <= 37) return "GATE_" + (char)('A' + name - 12);
                return name >= 0 && name < names.Length ? names[name] : "NONE";
            }
        }

        /// <summary>
        /// Type of the spot, e.g. "GATE_MEDIUM", "RAMP_CARGO".
        /// </summary>
        public string TypeStr
        {
            get { return type >= 0 && type < types.Length ? types[type] : "NONE"; }
        }

        /// <summary>
        /// True for RAMP_MIL_CARGO and RAMP_MIL_COMBAT spots.
        /// </summary>
        public bool IsMilitary
        {
            get { return type == 6 || type == 7; }
        }

        /// <summary>
        /// Name, number and type, e.g. "GATE_B 12 GATE_MEDIUM" or "PARKING 3 RAMP_CARGO".
        /// </summary>
        public string Descriptor
        {
            get { return NameStr + " " + number + " " + TypeStr; }
        }

        /// <summary>
        /// Airline codes joined with '|', e.g. "DLH|BAW".
        /// </summary>
        public string AirlineCodes
        {
            get { return string.Join("|", icaoCodes); }
        }
    }
}
