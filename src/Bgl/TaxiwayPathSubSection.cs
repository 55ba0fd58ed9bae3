using System;
using System.Collections.Generic;
using System.IO;

namespace BellaRia.Bgl
{
    /// <summary>
    /// One taxiway path: start and end point index (the end is a parking index for type 3),
    /// type (1 taxi, 2 runway, 3 parking, 4 path, 5 closed, 6 vehicle), the runway number and
    /// designator (type 2) or the index into the taxiway name list (other types), width in metres.
    /// </summary>
    public class TaxiwayPath
    {
        public int startIndex;
        public int endIndex;
        public int type;
        public bool drawSurface;
        public bool drawDetail;
        public int runwayNumber;
        public int runwayDesignator;
        public int nameIndex;
        public int lineFlags;
        public int surface;
        public double width;
        public uint weightLimit;
    }

    /// <summary>
    /// Taxiway path record (0x1c FSX, 0x40 P3D v4, 0xae P3D v5): a count and 20-byte paths
    /// (36 and 40 bytes for the P3D types). Consumes exactly its record size.
    /// </summary>
    public class TaxiwayPathSubSection
    {
        public int numPaths;

        public List<TaxiwayPath> paths = new List<TaxiwayPath>();

        /// <param name="subType">record type, 0x1c, 0x40 or 0xae</param>
        public TaxiwayPathSubSection(FileStream fsSource, short subType)
        {
            byte[] data = new byte[8];
            long start = fsSource.Position;
            fsSource.Read(data, 0, 8);
            uint size = BitConverter.ToUInt32(data, 2);
            numPaths = BitConverter.ToUInt16(data, 6);

            if (size < 8 || size - 8 > fsSource.Length - fsSource.Position)
                throw new InvalidDataException("Invalid taxiway path record size: " + size);
            data = new byte[size - 8];
            fsSource.Read(data, 0, (int)size - 8);

            int pathSize = 20;
            if (subType == 0x40) pathSize = 36;
            if (subType == 0xae) pathSize = 40;
            for (int i = 0, pos = 0; i < numPaths && pos + 20 <= data.Length; ++i, pos += pathSize)
            {
                TaxiwayPath p = new TaxiwayPath();
                p.startIndex = BitConverter.ToUInt16(data, pos) & 0x0fff;
                int end = BitConverter.ToUInt16(data, pos + 2);
                p.endIndex = end & 0x0fff;
                p.runwayDesignator = (end >> 12) & 0x0f;
                p.type = data[pos + 4] & 0x0f;
                p.drawSurface = (data[pos + 4] & 0x20) != 0;
                p.drawDetail = (data[pos + 4] & 0x40) != 0;
                // byte 5 is the runway number for runway paths, else the taxiway name index
                if (p.type == 2) p.runwayNumber = data[pos + 5];
                else p.nameIndex = data[pos + 5];
                p.lineFlags = data[pos + 6];
                p.surface = data[pos + 7];
                p.width = BitConverter.ToSingle(data, pos + 8);
                p.weightLimit = BitConverter.ToUInt32(data, pos + 12);
                paths.Add(p);
            }
            fsSource.Seek(start + size, SeekOrigin.Begin);
        }
    }
}
