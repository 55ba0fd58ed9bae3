using System;
using System.Collections.Generic;
using System.IO;

namespace BellaRia.Bgl
{
    /// <summary>
    /// One taxiway point: index in the airport's point list, type (1 normal, 2 hold short,
    /// 3 ILS hold short, 4 hold short no draw, 5 ILS hold short no draw), orientation flag and position.
    /// </summary>
    public class TaxiwayPoint
    {
        public int index;
        public int type;
        public int flag;
        public double latitude;
        public double longitude;
    }

    /// <summary>
    /// Taxiway point record (0x1a FSX, 0xac P3D v5): a count and 12-byte points (16 bytes for
    /// 0xac). Consumes exactly its record size.
    /// </summary>
    public class TaxiwayPointSubSection
    {
        public int numPoints;

        public List<TaxiwayPoint> points = new List<TaxiwayPoint>();

        /// <param name="firstIndex">index given to the first point of this record</param>
        /// <param name="subType">record type, 0x1a or 0xac</param>
        public TaxiwayPointSubSection(FileStream fsSource, int firstIndex, short subType)
        {
            byte[] data = new byte[8];
            long start = fsSource.Position;
            fsSource.Read(data, 0, 8);
            uint size = BitConverter.ToUInt32(data, 2);
            numPoints = BitConverter.ToUInt16(data, 6);

            if (size < 8 || size - 8 > fsSource.Length - fsSource.Position)
                throw new InvalidDataException("Invalid taxiway point record size: " + size);
            data = new byte[size - 8];
            fsSource.Read(data, 0, (int)size - 8);

            int pointSize = (subType == 0xac) ? 16 : 12;
            for (int i = 0, pos = 0; i < numPoints && pos + 12 <= data.Length; ++i, pos += pointSize)
            {
                TaxiwayPoint p = new TaxiwayPoint();
                p.index = firstIndex + i;
                p.type = data[pos];
                p.flag = data[pos + 1];
                p.longitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, pos + 4));
                p.latitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, pos + 8));
                points.Add(p);
            }
            fsSource.Seek(start + size, SeekOrigin.Begin);
        }
    }
}
