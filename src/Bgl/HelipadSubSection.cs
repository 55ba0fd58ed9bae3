/*
 * Reads a 36-byte helipad record, header included, and turns its position, length, width and
 * heading into fields. It reads exactly 36 bytes whatever the size field says, and the airport
 * parser continues from that point.
 */
using System.IO;
using System;

namespace BellaRia.Bgl
{
    public class HelipadSubSection
    {
        public GeoLocation location;
        public double length;
        public double width;
        public double heading;


        public HelipadSubSection(FileStream fsSource)
        {
            byte[] data = new byte[36];

            // read entire secion
            fsSource.Read(data, 0, 36);

            uint type = BitConverter.ToUInt16(data, 0);
            long size = BitConverter.ToInt32(data, 2);

            double lon = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, 12));
            double lat = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, 16));
            // Altitude is stored as an integer in thousandths; it is divided by 1000 before the
            // FeetInMeters conversion.
            double alt = BitConverter.ToInt32(data, 20) / 1000d / Definitions.FeetInMeters;

            location = new GeoLocation(lat, lon, alt);

            length = Convert.ToDouble(BitConverter.ToSingle(data, 24));
            width = Convert.ToDouble(BitConverter.ToSingle(data, 28));
            heading = Convert.ToDouble(BitConverter.ToSingle(data, 32));
        }
    }
}
