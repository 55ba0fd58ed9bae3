using System;
using System.Collections.Generic;
using System.IO;

namespace BellaRia.Bgl
{
    /// <summary>
    /// One 20-byte entry of the BGL section list: type, subsection entry size, the number of
    /// subsections and where their entries lie in the file.
    /// </summary>
    public class Section
    {
        /// <summary>
        /// Section type, e.g. 0x03 airports, 0x22 waypoints.
        /// </summary>
        public uint type;
        /// <summary>
        /// Size of one subsection entry, 16 or 20 bytes.
        /// </summary>
        public uint subsectionSize;
        public uint numSubsections;
        public uint firstSubsectionOffset;
        public uint totalSubsectionSize;

        /// <summary>
        /// The records read by AddSubSections: AirportSubSection or WayPointSubSection.
        /// </summary>
        public List<SubSectionData> subSections = new List<SubSectionData>();

        /// <summary>
        /// Reads the section entry at the current position of the stream.
        /// </summary>
        public Section(FileStream fsSource)
        {
            byte[] data = new byte[20];
            fsSource.Read(data, 0, 20);
            type = BitConverter.ToUInt32(data, 0);
            // the flag gives 16 bytes per subsection entry when bit 16 is clear, else 20
            subsectionSize = ((BitConverter.ToUInt32(data, 4) & 0x10000) | 0x40000) >> 14;
            numSubsections = BitConverter.ToUInt32(data, 8);
            firstSubsectionOffset = BitConverter.ToUInt32(data, 12);
            totalSubsectionSize = BitConverter.ToUInt32(data, 16);
        }

        /// <summary>
        /// Reads the subsection entries of this section and the records they point to.
        /// Airport records (section 0x03) and waypoint records (section 0x22) are kept.
        /// </summary>
        public void AddSubSections(FileStream fsSource)
        {
            byte[] data = new byte[subsectionSize];
            for (uint i = 0; i < numSubsections; ++i)
            {
                fsSource.Seek(firstSubsectionOffset + i * subsectionSize, SeekOrigin.Begin);
                fsSource.Read(data, 0, (int)subsectionSize);
                // a 20-byte entry holds a second QMID dword before the counts
                int pos = subsectionSize == 20 ? 8 : 4;
                uint numRecords = BitConverter.ToUInt32(data, pos);
                uint dataOffset = BitConverter.ToUInt32(data, pos + 4);
                uint dataSize = BitConverter.ToUInt32(data, pos + 8);

                long recordStart = dataOffset;
                long dataEnd = (long)dataOffset + dataSize;
                for (uint r = 0; r < numRecords && recordStart + 6 <= dataEnd; ++r)
                {
                    byte[] recHeader = new byte[6];
                    fsSource.Seek(recordStart, SeekOrigin.Begin);
                    fsSource.Read(recHeader, 0, 6);
                    ushort recType = BitConverter.ToUInt16(recHeader, 0);
                    uint recSize = BitConverter.ToUInt32(recHeader, 2);
                    if (recSize < 6) break;
                    fsSource.Seek(recordStart, SeekOrigin.Begin);

                    if (type == 0x03 && (recType == 0x03 || recType == 0x3c || recType == 0xab))
                        subSections.Add(new AirportSubSection(fsSource));
                    else if (type == 0x22 && recType == 0x22)
                        subSections.Add(new WayPointSubSection(fsSource));

                    // the next record starts after this one, whatever its parser consumed
                    recordStart += recSize;
                }
            }
        }
    }
}
