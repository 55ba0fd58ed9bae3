/*
 * Parses one approach record into its header fields, its approach legs and its transitions. The
 * constructor reads the whole record, header included, into one buffer so that offsets match the
 * record layout. It then walks the optional appended blocks in a fixed order: approach legs, then
 * missed approach legs, then transitions, each starting where the previous one ended. Missed
 * approach legs are stepped over but not kept. The stream is left at the record's end, which the
 * enclosing airport loop relies on.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime;
using System;

namespace BellaRia.Bgl
{
    public class ApproachSubSection : SubSectionData
    {
        //many ushort/uint in original definition
        public short type;
        public int size;
        public byte suffix;
        public byte runwayNumber;
        public byte apptype;
        public byte rwDesignator;
        public byte gpsOverlay;
        public byte numTransitions;
        public byte numApprLegs;
        public byte numMissedApprLegs;

        public int fixType;
        public string fixIdent;
        public int fixRegion;
        public string apIcao;
        public double altitude;
        public double heading;
        public double missedAltitude;

        public List<ApproachLeg> appLegs = new List<ApproachLeg>();

        public List<Transition> transitions = new List<Transition>();

        public ApproachSubSection(FileStream fsSource)
            : base()
        {
            byte[] data = new byte[6];
            // read type and size
            fsSource.Read(data, 0, 6);
            type = BitConverter.ToInt16(data, 0);
            size = BitConverter.ToInt32(data, 2);
            // and restet pointer
            fsSource.Seek(-6, SeekOrigin.Current);

            // read the data                  
            if (size < 32 || size > fsSource.Length - fsSource.Position)
                throw new InvalidDataException("Invalid approach record size: " + size);
            data = new byte[size];
            fsSource.Read(data, 0, size);

            suffix = data[6];
            runwayNumber = data[7];
            // Byte 8 packs three fields: the low nibble is the approach type, bits 4-6 the runway
            // designator and bit 7 the GPS overlay. For example, 0xA5 gives type 5, designator 2
            // and overlay 1.
            apptype = Convert.ToByte(data[8] & 0x0f);
            rwDesignator = Convert.ToByte((data[8] >> 4) & 0x07);
            gpsOverlay = Convert.ToByte((data[8] >> 7));
            numTransitions = data[9];
            numApprLegs = data[10];
            numMissedApprLegs = data[11];

            // In the fix dword, the low five bits are the fix type and the ident comes from the
            // remaining bits.
            int iVal = BitConverter.ToInt32(data, 12);
            fixType = iVal & 0x1f;
            iVal = iVal >> 5;
            fixIdent = BglCalc.IcaoFromDword(iVal, false);

            iVal = BitConverter.ToInt32(data, 16);
            fixRegion = iVal & 0x3ff;
            iVal = iVal >> 11;
            apIcao = BglCalc.IcaoFromDword(iVal, false);

            altitude = Convert.ToDouble(BitConverter.ToSingle(data, 20)) / Definitions.FeetInMeters;
            heading = Convert.ToDouble(BitConverter.ToSingle(data, 24));
            missedAltitude = Convert.ToDouble(BitConverter.ToSingle(data, 28)) / Definitions.FeetInMeters;

            // added part for approach leg details
            int offset = 32;

            // Legs are read only when the header announces some and the block at offset 32 carries
            // the 0x2d tag. The block's own count, not numApprLegs, drives the loop. With 3 legs
            // the block spans 8 + 3 * 44 = 140 bytes, so offset ends at 172.
            if (numApprLegs > 0)
            {
                // appended leg info available?
                if (BitConverter.ToInt16(data, offset) == 0x2d)
                {
                    // read size
                    long length = (long)BitConverter.ToInt32(data, offset + 2);
                    // number of legs
                    short numOfLegs = BitConverter.ToInt16(data, offset + 6);

                    offset = offset + 8;

                    // read the legs
                    for (int legNr = 0; legNr < numOfLegs; legNr++)
                    {
                        ApproachLeg approachLeg = new ApproachLeg(data, offset);

                        appLegs.Add(approachLeg);

                        offset = offset + 44;
                    }
                }
            }

            // skip over the missed approach legs
            if (numMissedApprLegs > 0)
            {
                // appended leg info available?
                if (BitConverter.ToInt16(data, offset) == 0x2e)
                {
                    // skip type and size
                    long length = BitConverter.ToInt32(data, offset + 2);
                    // number of legs
                    int nrLegs = BitConverter.ToInt16(data, offset + 6);

                    offset = offset + 8;

                    // read the legs
                    for (int leg = 0; leg < nrLegs; leg++)
                    {
                        // Adding 44 bytes per missed approach leg keeps the offset right for the
                        // transitions that follow.
                        offset = offset + 44;
                    }
                }
            }

            // transitions?
            if (numTransitions > 0)
            {
                // read transitions
                for (int i = 0; i < numTransitions; i++)
                {
                    Transition transition = new Transition(data, offset);
                    transitions.Add(transition);
                    // Each transition moves the offset by its own size field, so transitions may
                    // differ in length.
                    offset = offset + transition.size;
                }
            }
        }
    }
}
