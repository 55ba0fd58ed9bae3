using System;

namespace BellaRia.Database
{
    /// <summary>
    /// A runway of an airport map: its label (rwid shared by both ends, e.g. "09L"), the
    /// thresholds of both ends with their own labels, and its width in feet.
    /// </summary>
    public class Runway
    {
        public string Label;
        public GeoLocation start;
        public GeoLocation end;
        public string startLabel;
        public string endLabel;
        public double widthFeet;

        /// <summary>
        /// A runway from its two ends (rows sharing rwid); a runway known by one end only has
        /// start and end at the same place.
        /// </summary>
        public Runway(RunwayInformation first, RunwayInformation second)
        {
            if (second == null)
            {
                second = first;
            }
            Label = first.rwid;
            start = first.MyLocation;
            end = second.MyLocation;
            startLabel = first.RwId;
            endLabel = second.RwId;
            widthFeet = Math.Max(first.width, second.width);
        }

        /// <summary>
        /// True when loc lies on the runway surface: at most half the width off the centre line
        /// and between the two ends (half the width of slack at each end).
        /// </summary>
        public bool IsLocationOnRunway(GeoLocation loc)
        {
            double halfWidth = (widthFeet > 0 ? widthFeet : 100.0) / 2.0;
            double length = GeoCalc.distanceFeet(start, end);
            double dist = GeoCalc.distanceFeet(start, loc);
            if (dist <= halfWidth)
            {
                return true;
            }
            if (length <= 0)
            {
                return false;
            }
            double angle = GeoCalc.DegreesToRadians(GeoCalc.GetAngleBetween(GeoCalc.degreeBearing(start, end), GeoCalc.degreeBearing(start, loc)));
            double along = dist * Math.Cos(angle);
            double across = Math.Abs(dist * Math.Sin(angle));
            return across <= halfWidth && along >= -halfWidth && along <= length + halfWidth;
        }

        /// <summary>
        /// The label of the runway end nearest to loc, e.g. "27R" near the threshold of 27R.
        /// </summary>
        public string GetLabel(GeoLocation loc)
        {
            if (GeoCalc.distanceFeet(loc, start) <= GeoCalc.distanceFeet(loc, end))
            {
                return startLabel;
            }
            return endLabel;
        }
    }
}
