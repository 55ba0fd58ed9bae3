using System;
using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// The traffic grid of the main window. Rows are keyed by the sim object id in column 0; the
    /// bearing, distance and altitude cells hold the value classes below, so a click on a column
    /// header sorts by the number and not by the displayed text.
    /// </summary>
    public class AmxDataGridView : DataGridView
    {
        /// <summary>
        /// Double buffered, so the frequent row refreshes of the traffic list do not flicker.
        /// </summary>
        public AmxDataGridView()
        {
            DoubleBuffered = true;
        }
    }

    /// <summary>
    /// Grid cell value: bearing from the user to the AI and the AI's own heading, both in degrees.
    /// Sorted by bearing.
    /// </summary>
    public class BearingHeading : IComparable
    {
        public double bearing;
        public double heading;

        public BearingHeading(double bearing, double heading)
        {
            this.bearing = bearing;
            this.heading = heading;
        }

        public int CompareTo(object obj)
        {
            BearingHeading other = obj as BearingHeading;
            return other == null ? 1 : bearing.CompareTo(other.bearing);
        }

        /// <summary>
        /// For example "045° / 270°".
        /// </summary>
        public override string ToString()
        {
            return Convert.ToInt32(bearing).ToString("D3") + "° / " + Convert.ToInt32(heading).ToString("D3") + "°";
        }
    }

    /// <summary>
    /// Grid cell value: distance in feet, shown in nautical miles.
    /// </summary>
    public class Distance : IComparable
    {
        public double feet;

        public Distance(double feet)
        {
            this.feet = feet;
        }

        public int CompareTo(object obj)
        {
            Distance other = obj as Distance;
            return other == null ? 1 : feet.CompareTo(other.feet);
        }

        /// <summary>
        /// For example "12.3 nm".
        /// </summary>
        public override string ToString()
        {
            return (feet / Definitions.NmInFeet).ToString("F1", Definitions.Instance.culture) + " nm";
        }
    }

    /// <summary>
    /// Grid cell value: altitude in feet.
    /// </summary>
    public class Altitude : IComparable
    {
        public double feet;

        public Altitude(double feet)
        {
            this.feet = feet;
        }

        public int CompareTo(object obj)
        {
            Altitude other = obj as Altitude;
            return other == null ? 1 : feet.CompareTo(other.feet);
        }

        /// <summary>
        /// For example "35000 ft".
        /// </summary>
        public override string ToString()
        {
            return Convert.ToInt32(feet) + " ft";
        }
    }
}
