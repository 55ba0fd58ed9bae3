using System;
using System.IO;

namespace BellaRia.Bgl
{
    /// <summary>
    /// Runway record of an airport (0x04 FSX, 0x3e P3D v4+): both ends, the centre position,
    /// size and heading, followed by sub-records for offset thresholds, blast pads, overruns,
    /// VASI and approach lights. Consumes exactly its record size.
    /// </summary>
    public class RunwaySubSection
    {
        public short type;
        public uint size;
        public int surface;
        public int primaryNumber;
        public int primaryDesignator;
        public int secondaryNumber;
        public int secondaryDesignator;
        public string primaryIls;
        public string secondaryIls;
        /// <summary>
        /// Centre of the runway; altitude in feet.
        /// </summary>
        public double longitude;
        public double latitude;
        public double altitude;
        /// <summary>
        /// Length and width in metres, true heading of the primary end in degrees.
        /// </summary>
        public double length;
        public double width;
        public double heading;
        public double patternAltitude;
        public int markings;
        public int lights;
        public int patternFlags;
        /// <summary>
        /// Lengths in metres of the optional offset thresholds (0x05, 0x06), blast pads (0x07, 0x08)
        /// and overruns (0x09, 0x0a) of the primary and secondary end.
        /// </summary>
        public double primaryOffsetThreshold;
        public double secondaryOffsetThreshold;
        public double primaryBlastPad;
        public double secondaryBlastPad;
        public double primaryOverrun;
        public double secondaryOverrun;

        public RunwaySubSection(FileStream fsSource)
        {
            byte[] data = new byte[6];
            long start = fsSource.Position;
            fsSource.Read(data, 0, 6);
            type = BitConverter.ToInt16(data, 0);
            size = BitConverter.ToUInt32(data, 2);

            if (size < 52 || size - 6 > fsSource.Length - fsSource.Position)
                throw new InvalidDataException("Invalid runway record size: " + size);
            data = new byte[size];
            fsSource.Seek(start, SeekOrigin.Begin);
            fsSource.Read(data, 0, (int)size);

            surface = BitConverter.ToUInt16(data, 6);
            primaryNumber = data[8];
            primaryDesignator = data[9] & 0x0f;
            secondaryNumber = data[10];
            secondaryDesignator = data[11] & 0x0f;
            primaryIls = BglCalc.IcaoFromDword((int)(BitConverter.ToUInt32(data, 12) >> 5), false);
            secondaryIls = BglCalc.IcaoFromDword((int)(BitConverter.ToUInt32(data, 16) >> 5), false);
            longitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, 20));
            latitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, 24));
            altitude = BitConverter.ToInt32(data, 28) / 1000d / Definitions.FeetInMeters;
            length = BitConverter.ToSingle(data, 32);
            width = BitConverter.ToSingle(data, 36);
            heading = BitConverter.ToSingle(data, 40);
            patternAltitude = BitConverter.ToSingle(data, 44);
            markings = BitConverter.ToUInt16(data, 48);
            lights = data[50];
            patternFlags = data[51];

            // the P3D v4+ record carries further fixed data before its sub-records
            int pos = (type == 0x3e) ? 52 + 16 : 52;
            while (pos + 6 <= size)
            {
                int subType = BitConverter.ToUInt16(data, pos);
                int subSize = BitConverter.ToInt32(data, pos + 2);
                if (subSize < 6 || pos + subSize > size) break;
                if (subSize >= 16)
                {
                    // surface u16, length f32, width f32
                    double subLength = BitConverter.ToSingle(data, pos + 8);
                    switch (subType)
                    {
                        case 0x05: primaryOffsetThreshold = subLength; break;
                        case 0x06: secondaryOffsetThreshold = subLength; break;
                        case 0x07: primaryBlastPad = subLength; break;
                        case 0x08: secondaryBlastPad = subLength; break;
                        case 0x09: primaryOverrun = subLength; break;
                        case 0x0a: secondaryOverrun = subLength; break;
                    }
                }
                pos += subSize;
            }

            fsSource.Seek(start + size, SeekOrigin.Begin);
        }

        /// <summary>
        /// Label of the primary end, e.g. "09L"; both ends of the runway share it.
        /// </summary>
        public string PrimaryLabel { get { return Label(primaryNumber, primaryDesignator); } }

        /// <summary>
        /// Label of the secondary end, e.g. "27R".
        /// </summary>
        public string SecondaryLabel { get { return Label(secondaryNumber, secondaryDesignator); } }

        /// <summary>
        /// Heading of the secondary end (opposite of the primary end).
        /// </summary>
        public double SecondaryHeading { get { return (heading + 180) % 360; } }

        /// <summary>
        /// Primary end of the runway: half the length behind the centre. Altitude in feet, Heading
        /// the primary heading.
        /// </summary>
        public GeoLocation PrimaryEnd
        {
            get { return EndPoint(SecondaryHeading, length / 2, heading); }
        }

        /// <summary>
        /// Secondary end of the runway, Heading the secondary heading.
        /// </summary>
        public GeoLocation SecondaryEnd
        {
            get { return EndPoint(heading, length / 2, SecondaryHeading); }
        }

        private GeoLocation EndPoint(double bearing, double meters, double endHeading)
        {
            GeoLocation center = new GeoLocation(latitude, longitude, altitude);
            GeoLocation end = GeoCalc.FindPointAtDistanceFrom(center, bearing, meters * Definitions.MetersInFeet / Definitions.NmInFeet);
            end.Altitude = altitude;
            end.Heading = endHeading;
            return end;
        }

        /// <summary>
        /// Runway label from number and designator: 1-36 two digits (01-36), 37-44 compass
        /// directions (N, NE, E, SE, S, SW, W, NW); designators L, R, C, W (water), A, B.
        /// </summary>
        public static string Label(int number, int designator)
        {
            string[] compass = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };
            string[] designators = { "", "L", "R", "C", "W", "A", "B" };
            string label;
            if (number >= 37 && number <= 44) label = compass[number - 37];
            else label = number.ToString("00");
            if (designator > 0 && designator < designators.Length) label += designators[designator];
            return label;
        }
    }
}
