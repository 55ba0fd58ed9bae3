using System.Linq;

namespace BellaRia.Database
{
    /// <summary>
    /// One runway end of the airport database. Both ends of a runway share rwid (the label of the
    /// runway, e.g. "09L"); rwnum is the number of this end (e.g. 27), position and heading are
    /// those of this end's threshold, lengths in feet.
    /// </summary>
    public class RunwayInformation
    {
        public string icao;
        public double latitude;
        public double longitude;
        public double altitude;
        public double heading;
        public double length;
        public double width;
        public int rwnum;
        public string rwid;
        /// <summary>
        /// Scratch score of the runway searches.
        /// </summary>
        public double bearingDiff;

        /// <summary>
        /// The label of this end, e.g. "27R" for rwnum 27 of runway "09L": rwid when its number
        /// is rwnum, else rwnum with the designator turned round (L and R swap). Null when the
        /// row has no runway id.
        /// </summary>
        public string RwId
        {
            get
            {
                if (rwid == null || rwid.Length == 0)
                {
                    return null;
                }
                string number = new string(rwid.TakeWhile(c => char.IsDigit(c)).ToArray());
                int idNumber;
                if (!int.TryParse(number, out idNumber) || idNumber == rwnum)
                {
                    return rwid;
                }
                string designator = rwid.Substring(number.Length);
                if (designator.Equals("L"))
                {
                    designator = "R";
                }
                else if (designator.Equals("R"))
                {
                    designator = "L";
                }
                return rwnum.ToString("00") + designator;
            }
        }

        /// <summary>
        /// The threshold as a new location with this end's heading and label.
        /// </summary>
        public GeoLocation MyLocation
        {
            get
            {
                GeoLocation loc = new GeoLocation(latitude, longitude, altitude);
                loc.Heading = heading;
                loc.Description = RwId;
                return loc;
            }
        }
    }
}
