using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace BellaRia.Bgl
{
    public class Header
    {
        /** Constant magic number. always 0x19920201. */
        public uint magicNumber;
        /** Header size. Header size. Usually 56 */
        public uint headerSize;
        /** DateTime of last compilation of File. */
        public uint lowDateTime;
        public uint highDateTime;
        /** Marks the number of BGL-Files to gather in a public/scenery folder. */
        public uint magicNumber2;
        /** Number of following BGL sections. */
        public uint numSections;
        /** BGL reserved. */
        public uint[] qmids = new uint[8];
        /** List of imbedded subsections with data. */
        public List<Section> sections = new List<Section>();

        public Header(FileStream fsSource)
        {
            byte[] data = new byte[56];

            // read binary header info
            fsSource.Read(data, 0, 56);
            magicNumber = BitConverter.ToUInt32(data, 0);
            headerSize = BitConverter.ToUInt32(data, 4);

            // ignore headers that are apparently of an incompatible type
            if (headerSize == 56)
            {
                lowDateTime = BitConverter.ToUInt32(data, 8);
                highDateTime = BitConverter.ToUInt32(data, 12);
                magicNumber2 = BitConverter.ToUInt32(data, 16);
                numSections = BitConverter.ToUInt32(data, 20);

                /* break on corrupt data instead of trying to evaluate millions of sections... */
                if (numSections < 1000)
                {
                    for (int i = 0; i < 8; ++i)
                        qmids[i] = BitConverter.ToUInt32(data, 24 + 4 * i);

                    // All section entries are read before any subsection, since the section list
                    // precedes the data in the file.
                    AddSections(fsSource);

                    foreach (Section section in sections)
                    { section.AddSubSections(fsSource); }
                }
            }
        }

        public void AddSections(FileStream fsSource)
        {
            // read every subsection
            for (int i = 0; i < numSections; ++i)
            {
                Section section = new Section(fsSource);

                //only APT and WAYPOINT sections are stored
                if (section.type == 0x03)
                    sections.Add(section);
                if (section.type == 0x22)
                    sections.Add(section);
            }
        }
    }

    public class ComSubSection
    {
        public short type;
        public double frequency;
        public string name;

        public ComSubSection(FileStream fsSource)
            : base()
        {
            byte[] data = new byte[6];
            // read type and size
            fsSource.Read(data, 0, 6);
            short type = BitConverter.ToInt16(data, 0);
            int size = BitConverter.ToInt32(data, 2);

            // read the data
            if (size < 12 || size - 6 > fsSource.Length - fsSource.Position)
                throw new InvalidDataException("Invalid com record size: " + size);
            data = new byte[size - 6];
            fsSource.Read(data, 0, size - 6);

            //read the data
            this.type = BitConverter.ToInt16(data, 0);
            // The frequency is stored in hertz, divided to megahertz, e.g. 118500000 gives 118.5.
            frequency = Convert.ToDouble(BitConverter.ToInt32(data, 2)) / 1000000d;
            // The name fills the rest of the record after 12 bytes, minus trailing NULs.
            name = Encoding.ASCII.GetString(data, 6, (size - 12)).TrimEnd('\0');
        }
    }

    public class NameRecord
    {
        public string name;

        public NameRecord(FileStream fsSource)
        {
            byte[] data = new byte[6];
            // read typ and size
            fsSource.Read(data, 0, 6);
            short type = BitConverter.ToInt16(data, 0);
            int size = BitConverter.ToInt32(data, 2);

            // read the data
            if (size < 6 || size - 6 > fsSource.Length - fsSource.Position)
                throw new InvalidDataException("Invalid name record size: " + size);
            data = new byte[size - 6];
            fsSource.Read(data, 0, size - 6);

            // The whole body is the name, NUL-padded at the end.
            name = Encoding.ASCII.GetString(data, 0, size - 6).TrimEnd('\0');
        }
    }
}
