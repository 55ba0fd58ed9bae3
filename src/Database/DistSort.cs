using System;

namespace BellaRia.Database
{
    /// <summary>
    /// An item with its distance, sorted nearest first.
    /// </summary>
    public class DistSort : IComparable<DistSort>
    {
        public object item;
        public double distance;

        /// <summary>
        /// Orders by distance.
        /// </summary>
        public int CompareTo(DistSort other)
        {
            return distance.CompareTo(other.distance);
        }
    }
}
