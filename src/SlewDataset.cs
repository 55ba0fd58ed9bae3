using System.Collections.Generic;

namespace BellaRia
{
    /// <summary>
    /// Slew rates of an aircraft and the sample buffers that smooth them (moving average).
    /// </summary>
    public class SlewDataset
    {
        public int bankrate;
        public int pitchrate;
        public int altrate;
        public int headingrate;
        public int forwardrate;
        public int sidewaysrate;

        /// <summary>Last vertical rate samples.</summary>
        public List<int> dampenVertical = new List<int>();
        /// <summary>Last forward rate samples.</summary>
        public List<int> dampenForward = new List<int>();
        /// <summary>Last sideways rate samples.</summary>
        public List<int> dampenSideways = new List<int>();

        /// <summary>
        /// Adds the value to the buffer, keeps the last maxSamples values and returns their mean.
        /// </summary>
        public int AverageValue(List<int> buf, int value, int maxSamples)
        {
            buf.Add(value);
            while (buf.Count > maxSamples && buf.Count > 1)
            {
                buf.RemoveAt(0);
            }
            long sum = 0;
            foreach (int v in buf)
            {
                sum += v;
            }
            return (int)(sum / buf.Count);
        }

        /// <summary>
        /// Resets the buffer to the single value.
        /// </summary>
        public void ClearAverage(List<int> buf, int value)
        {
            buf.Clear();
            buf.Add(value);
        }
    }
}
