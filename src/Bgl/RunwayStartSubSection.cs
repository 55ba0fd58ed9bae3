/*
 * Parses a runway start record into runway number, designator, start type, position, elevation and
 * heading. Only the bytes after the 6-byte header go into the buffer, so the offsets below count
 * from the end of the header, and the stream ends at the record's end.
 */
using System.IO;
using System;

namespace BellaRia.Bgl
{
    public class RunwayStartSubSection
    {
        public int runwayNumber;
        public int runwayDesignator;
        public int startType;
        public double latitude;
        public double longitude;
        public double elevation;
        public double heading;
        public bool handled = false;

        public RunwayStartSubSection(FileStream fsSource)
        {
            byte[] data = new byte[6];

            fsSource.Read(data, 0, 6);
            short type = BitConverter.ToInt16(data, 0);
            long size = BitConverter.ToInt32(data, 2);

            // A size of 24 is the minimum that covers the heading float ending at byte 18 of the
            // body.
            if (size < 24 || size - 6 > fsSource.Length - fsSource.Position)
                throw new InvalidDataException("Invalid runway start record size: " + size);
            data = new byte[size - 6];
            fsSource.Read(data, 0, (int)size - 6);

            //read runways and heights
            runwayNumber = Convert.ToInt32(data[0]);
            // Byte 1 splits into two nibbles: 0x21 gives designator 1 and start type 2.
            runwayDesignator = data[1] & 0x0f;
            startType = data[1] >> 4;
            longitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, 2));
            latitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, 6));
            elevation = BitConverter.ToInt32(data, 10) / 1000d / Definitions.FeetInMeters;
            heading = BitConverter.ToSingle(data, 14); // already given in degrees
        }
    }

}
