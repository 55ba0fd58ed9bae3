/*
 * Holds two plain record types: a parking gate at an airport, with its position, heading, radius,
 * four tee offsets, airline codes and parking type, and a radio frequency entry. Both use public
 * fields that are set and read directly, with no checks. The radio record adds a read-only
 * property that turns its numeric type code into a text label.
 */
using System.Data.SQLite;


namespace BellaRia.Database
{
    public class GateInformation
    {
        public string icao;
        public string description;
        public double latitude;
        public double longitude;
        public double altitude;
        public double heading;
        public double radius;
        public double teeOffset_1;
        public double teeOffset_2;
        public double teeOffset_3;
        public double teeOffset_4;
        public string airlineCodes;
        public string parkingType;
        public int index;

    }

    public class ComRadioInformation
    {
        public string icao;
        public double frequency;
        /// <summary>
        /// Numeric code that TypeStr maps to a label; only 1 through 15 have names.
        /// </summary>
        public int type;
        public string name;

        public string TypeStr
        {
            get
            {
                // The label is worked out on each read, so it follows any change to type; for
                // example, 6 gives "TOWER".
                switch (type)
                {
                    case 1:
                        return "ATIS";
                    case 2:
                        return "MULTICOM";
                    case 3:
                        return "UNICOM";
                    case 4:
                        return "CTAF";
                    case 5:
                        return "GROUND";
                    case 6:
                        return "TOWER";
                    case 7:
                        return "CLEARANCE";
                    case 8:
                        return "APPROACH";
                    case 9:
                        return "DEPARTURE";
                    case 10:
                        return "CENTER";
                    case 11:
                        return "FSS";
                    case 12:
                        return "AWOS";
                    case 13:
                        return "ASOS";
                    case 14:
                        return "CLEARANCE_PRE_TAXI";
                    case 15:
                        return "REMOTE_CLEARANCE_DELIVERY";
                    // Any code outside 1 to 15, such as 0 or 16, yields an empty string rather
                    // than an error.
                    default:
                        return ""; 
                }
            }
        
        }
    }
}
