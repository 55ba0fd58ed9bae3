/*
 * Reads a list of taxiway names stored as fixed 8-byte ASCII slots, with trailing NULs trimmed.
 * The 8-byte header holds the type, the size and the name count.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System;

namespace BellaRia.Bgl
{
    public class TaxiwayNameSubSection
    {
        public int numTaxiNames;

        public List<string> names = new List<string>();

        public TaxiwayNameSubSection(FileStream fsSource)
        {
            byte[] data = new byte[8];

            fsSource.Read(data, 0, 8);

            UInt16 type = BitConverter.ToUInt16(data, 0);
            UInt32 size = BitConverter.ToUInt32(data, 2);

            numTaxiNames = BitConverter.ToInt16(data, 6); // = size of names array

            if (size < 8 || size - 8 > fsSource.Length - fsSource.Position)
                throw new InvalidDataException("Invalid taxiway name record size: " + size);
            data = new byte[size - 8];
            fsSource.Read(data, 0, (int)size - 8);
            int pos = 0;
            try
            {
                // A size of 32 leaves 24 bytes, room for three names. A larger count makes a read
                // go out of range, and the catch keeps the names read so far.
                for (int i = 0; i < numTaxiNames; ++i)
                {
                    names.Add(Encoding.ASCII.GetString(data, pos, 8).TrimEnd('\0'));
                    pos += 8;
                }
            }
            catch { }
        }
    }

}
