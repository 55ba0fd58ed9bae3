/*
 * Decodes one 44-byte approach or transition leg from a buffer its caller has already loaded, at a
 * given offset. It reads only the fix, airport and two altitude fields. ApproachSubSection and
 * Transition create one leg at a time and add 44 to their offsets themselves.
 */
using System;
using System.Runtime;

namespace BellaRia.Bgl
{
    public class ApproachLeg
    {
        public byte legId;
        public byte altDescr;
        public short flags;
        public int fixType;
        public string fixIdent;
        public int fixRegion;
        public string apIcao;
        public double altitude1;
        public double altitude2;

        public ApproachLeg(byte[] dataStream, int offset)
        {
            legId = dataStream[offset];
            altDescr = dataStream[offset + 1];
            flags = BitConverter.ToInt16(dataStream, offset + 2);
            // The low four bits give the fix type, and the ident is decoded from the bits above
            // bit 5.
            int val = BitConverter.ToInt32(dataStream, offset + 4);
            fixType = val & 0xf;
            val = val >> 5;

            fixIdent = BglCalc.IcaoFromDword(val, false);

            val = BitConverter.ToInt32(dataStream, offset + 8);
            fixRegion = val & 0x3ff;
            val = val >> 11;

            apIcao = BglCalc.IcaoFromDword(val, false);

            altitude1 = Convert.ToDouble(BitConverter.ToSingle(dataStream, offset + 36)) / Definitions.FeetInMeters;
            altitude2 = Convert.ToDouble(BitConverter.ToSingle(dataStream, offset + 40)) / Definitions.FeetInMeters;
        }
    }
}
