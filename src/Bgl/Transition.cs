/*
 * Decodes one approach transition from the approach record's buffer: a 20-byte header with fix,
 * airport and altitude, then an optional leg block tagged 0x2f. The caller moves on by the size
 * field read here, not by the bytes this constructor visits.
 */
using System.Collections.Generic;
using System;
using System.Runtime;

namespace BellaRia.Bgl
{
    public class Transition
    {
        public int size;
        public byte transType;
        public byte numLegs;
        public int fixType;
        public string fixIdent;
        public int fixRegion;
        public string apIcao;
        public double altitude;

        public List<ApproachLeg> transLegs = new List<ApproachLeg>();

        public Transition(byte[] dataStream, int offset)
        {
            short type = BitConverter.ToInt16(dataStream, offset);

            size = BitConverter.ToInt16(dataStream, offset + 2);
            transType = dataStream[offset + 6];
            numLegs = dataStream[offset + 7];
            // As in ApproachLeg, the low four bits are the fix type and the ident starts at bit 5.
            int val = BitConverter.ToInt32(dataStream, offset + 8);
            fixType = val & 0xf;
            val = val >> 5;
            fixIdent = BglCalc.IcaoFromDword(val, false);

            val = BitConverter.ToInt32(dataStream, offset + 12);
            fixRegion = val & 0x3ff;
            val = val >> 11;
            apIcao = BglCalc.IcaoFromDword(val, false);

            altitude = Convert.ToDouble(BitConverter.ToSingle(dataStream, offset + 16)) / Definitions.FeetInMeters;

            offset += 20;

            // When the leg tag does not follow the header directly, a 16-byte gap is skipped and
            // the tag is checked again. If it is still absent, no legs are read.
            if (BitConverter.ToInt16(dataStream, offset) != 0x2f)
            {
                offset = offset + 16;
            };

            // leg info available?
            if (BitConverter.ToInt16(dataStream, offset) == 0x2f)
            {
                // read leg info from dataStream

                // skip type and size
                long length = (long)BitConverter.ToInt32(dataStream, offset + 2);
                // number of legs
                short numOfLegs = BitConverter.ToInt16(dataStream, offset + 6);
                offset = offset + 8;

                // read the legs
                for (int leg = 0; leg < numOfLegs; leg++)
                {
                    ApproachLeg legparam = new ApproachLeg(dataStream, offset);
                    transLegs.Add(legparam);

                    // Each leg is 44 bytes, matching ApproachLeg's layout.
                    offset = offset + 44;
                }

            }
        }
    }
}
