/*
 * Decodes one airport parking record: a count followed by that many parking entries. Each entry
 * becomes a TaxiwayParking with a running index and any airline codes. The record type passed in
 * decides whether each entry carries an extra altitude. Reading starts at the record header and
 * ends at its last byte, leaving the stream where the airport parser expects the next record.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System;
using System.Runtime;

namespace BellaRia.Bgl
{
    public class ParkingSubSection
    {
        public short numParkings;

        public List<TaxiwayParking> parkings = new List<TaxiwayParking>();                

        public ParkingSubSection(FileStream fsSource, int parkingIndex, short sType)
        {
            byte[] data = new byte[6];

            // read the type and size
            int readBytes = fsSource.Read(data, 0, 6);
            UInt16 type = BitConverter.ToUInt16(data, 0);
            UInt32 size = BitConverter.ToUInt32(data, 2);

            // read the data
            if (size < 8 || size - 6 > fsSource.Length - fsSource.Position)
                throw new InvalidDataException("Invalid parking record size: " + size);
            data = new byte[size - 6];
            readBytes = fsSource.Read(data, 0, (int)size - 6);

            numParkings = BitConverter.ToInt16(data, 0);
            int pos = 2;
            try
            {
                // Entries vary in length, so pos must be advanced exactly. A malformed entry makes
                // a read go out of range, and the catch below ends parsing while keeping the
                // parkings added so far.
                for (int i = 0; i < numParkings; ++i)
                {
                    int dword = BitConverter.ToInt32(data, pos);
                    // Name bits 0-5, type bits 8-11, number bits 12-23, airline code
                    // count in the top byte.
                    int parkingName = dword & 0x3f;
                    // For example, dword 0x0200A305 gives name 5, type 3, number 10 and 2 airline
                    // codes.
                    int parkingNumber = (dword >> 12) & 0xfff;
                    int parkingType = (dword >> 8) & 0xf;
                    int numAirlineCodes = dword >> 24;
                    float radius = BitConverter.ToSingle(data, pos + 4);
                    float heading = BitConverter.ToSingle(data, pos + 8); //first byte might already be part of the trigon!
                    float tee1 = BitConverter.ToSingle(data, pos + 12);
                    float tee2 = BitConverter.ToSingle(data, pos + 16);
                    float tee3 = BitConverter.ToSingle(data, pos + 20);
                    float tee4 = BitConverter.ToSingle(data, pos + 24);
                    double lon = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, pos + 28));
                    double lat = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, pos + 32));

                    // parkingIndex is a copy of the caller's counter, so numbering for each record
                    // starts from the value passed in.
                    TaxiwayParking parking = new TaxiwayParking(parkingIndex++, parkingName, parkingNumber, parkingType, 
                       lat, lon, Convert.ToDouble(heading), Convert.ToDouble(radius), 
                       Convert.ToDouble(tee1), Convert.ToDouble(tee2), Convert.ToDouble(tee3), Convert.ToDouble(tee4));

                    // type 173 has additional altitude information
                    if (sType == (short)0xad)
                    {
                        parking.altitude = BitConverter.ToInt32(data, pos + 36) / 1000d / Definitions.FeetInMeters;
                        // Entries of type 0xad are 40 bytes and others 36, not counting the 4-byte
                        // airline codes after them. A 0xad entry with two codes therefore takes 48
                        // bytes.
                        pos += 40;
                    } 
                    else
                    {
                        pos += 36;
                    }

                    // read sub records for icaoCode
                    if (numAirlineCodes > 0)
                    {
                        for (int subItem = 0; subItem < numAirlineCodes; ++subItem)
                        {                            
                            string icaoCode = Encoding.ASCII.GetString(data, pos, 4).TrimEnd('\0');
                            parking.icaoCodes.Add(icaoCode);
                            pos += 4;
                        }
                    }
                    parkings.Add(parking);
                }
            }
            catch { }
        }
    }
}
