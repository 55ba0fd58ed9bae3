using System.Collections.Generic;
using System.IO;
using System;
using System.Runtime;

namespace BellaRia.Bgl
{
    public class AirportSubSection : SubSectionData
    {
        public short type; //ushort
        public uint size;

        public byte numRunways;
        public byte numCom;
        public byte numStart;
        public byte numApproach;
        public byte numAprons;
        public byte numHelipads;

        public List<RunwaySubSection> runways = new List<RunwaySubSection>();

        public List<RunwayStartSubSection> runwayStarts = new List<RunwayStartSubSection>();

        public List<HelipadSubSection> helipads = new List<HelipadSubSection>();

        // geo location
        public double longitude;
        public double latitude;
        public double altitude;
        public double towerLongitude;
        public double towerLatitude;
        public double towerAltitude;
        public float magVar;
        public string icao;
        public string region;
        public uint fuel; // always 0

        // unknown and always observed to be zero
        public byte unknown;
        public byte traffic; // ( WED: BGL Routes tool calls this "Traffic flow recommendation" - no other documentation found)
        // both never observed to be anything but 0.

        public short zero; // always 0, documented due to undocumented data

        public List<ParkingSubSection> parkings = new List<ParkingSubSection>();

        public List<TaxiwayPointSubSection> taxiPoints = new List<TaxiwayPointSubSection>();

        public List<TaxiwayPathSubSection> taxiPaths = new List<TaxiwayPathSubSection>();

        public List<WayPointSubSection> wayPoints = new List<WayPointSubSection>();

        public List<ApproachSubSection> approaches = new List<ApproachSubSection>();

        public List<ComSubSection> comFreqs = new List<ComSubSection>();

        public TaxiwayNameSubSection taxiNames;

        public NameRecord nameRec;

        public AirportSubSection(FileStream fsSource)
            : base()
        {
            byte[] data = new byte[6];


            fsSource.Read(data, 0, 6);
            type = BitConverter.ToInt16(data, 0);
            size = BitConverter.ToUInt32(data, 2);

            // set back to start of subsection
            fsSource.Seek(-6, SeekOrigin.Current);
            // read the data
            if ((type == 0x3) || (type == 0x3c))
            {
                data = new byte[56];
                fsSource.Read(data, 0, 56);
            }
            if (type == 0xab)
            {
                data = new byte[0x3c];
                fsSource.Read(data, 0, 0x3c);
            }

            numRunways = data[6];
            numCom = data[7];
            numStart = data[8];
            numApproach = data[9];
            numAprons = data[10];
            numHelipads = data[11];

            longitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, 12));
            latitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, 16));
            // Altitude is stored in millimetres and converted the same way as the tower altitude.
            altitude = BitConverter.ToInt32(data, 20) / 1000d / Definitions.FeetInMeters;

            towerLongitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, 24));
            towerLatitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, 28));
            towerAltitude = BitConverter.ToInt32(data, 32) / 1000d / Definitions.FeetInMeters;
            magVar = BitConverter.ToSingle(data, 36);
            icao = BglCalc.IcaoFromDword(BitConverter.ToInt32(data, 40), true);
            region = BglCalc.IcaoFromDword(BitConverter.ToInt32(data, 44), true);
            fuel = BitConverter.ToUInt32(data, 48);

            unknown = data[52];
            traffic = data[53];
            zero = BitConverter.ToInt16(data, 54);

            // start reading the reference to subsections, after the header bytes actually read
            uint remainingSize = this.size - (uint)data.Length;
            int taxiPointIndex = 0, parkingIndex = 0;
            short subType;
            uint secSubSize;

            // run through all included subSections
            for (; remainingSize > 0; remainingSize -= secSubSize)
            {
                // read the subsection type and size
                data = new byte[6];
                fsSource.Read(data, 0, 6);
                subType = BitConverter.ToInt16(data, 0);
                secSubSize = BitConverter.ToUInt32(data, 2);

                // some undocumented subsection have sometimes size = 0
                // to be able to process routesSections, that come behind,
                // leave here
                if (secSubSize <= 0) break;

                switch (subType)
                {
                        // pad/null - pad memory to certain size or restart 512 byte sections.
                    case 0x00:
                        // reset pointer back to correct pos
                        fsSource.Seek(-4, SeekOrigin.Current);
                        secSubSize = 2;
                        continue;
                    // primary Runway section (no offsets)
                    case 0x04:
                    case 0x3e:
                        //reset to the start of the subsection
                        fsSource.Seek(-6, SeekOrigin.Current);
                        // Each parser reads the whole record from its header, so the stream is
                        // moved back 6 bytes first and `continue` skips the generic seek below.
                        RunwaySubSection runway = new RunwaySubSection(fsSource);
                        //store subsection in list
                        runways.Add(runway);
                        continue;
                    case 0x12:
                        // reset to the start of the subsection
                        fsSource.Seek(-6, SeekOrigin.Current);
                        ComSubSection comFreq = new ComSubSection(fsSource);
                        comFreqs.Add(comFreq);
                        continue;
                    // TaxiwayPoint (no offsets) - only in default sceneries - replace by TaxiwayParking
                    case 0x1a:
                    case 0xac:
                        //reset to the start of the subsection
                        fsSource.Seek(-6, SeekOrigin.Current);
                        // taxiPointIndex and parkingIndex are passed by value and never advanced
                        // here, so each record starts its numbering at 0.
                        TaxiwayPointSubSection taxiwayPnt = new TaxiwayPointSubSection(fsSource, taxiPointIndex, subType);
                        taxiPoints.Add(taxiwayPnt);
                        continue;
                    case 0x1d:
                        //reset to the start of the subsection
                        fsSource.Seek(-6, SeekOrigin.Current);
                        taxiNames = new TaxiwayNameSubSection(fsSource);
                        continue;
                    case 0x19:
                        //reset to the start of the subsection
                        fsSource.Seek(-6, SeekOrigin.Current);
                        nameRec = new NameRecord(fsSource);
                        continue;
                    case 0x3d:
                    case 0xad:
                        // reset to the start of the subsection
                        fsSource.Seek(-6, SeekOrigin.Current);
                        ParkingSubSection parking = new ParkingSubSection(fsSource, parkingIndex, subType);
                        parkings.Add(parking);
                        continue;
                    // special runway start position (no offsets)
                    case 0x11:
                        // reset to the start of the subsection
                        fsSource.Seek(-6, SeekOrigin.Current);
                        RunwayStartSubSection rwStart = new RunwayStartSubSection(fsSource);
                        runwayStarts.Add(rwStart);
                        continue;

                    // latest documentation missed type 0xac
                    case 0x1c:
                    case 0x40:
                    case 0xae:
                        // reset to the start of the subsection
                        fsSource.Seek(-6, SeekOrigin.Current);
                        TaxiwayPathSubSection taxiwayPath = new TaxiwayPathSubSection(fsSource, subType);
                        taxiPaths.Add(taxiwayPath);
                        continue;
                    case 0x22:
                        // reset to the start of the subsection
                        fsSource.Seek(-6, SeekOrigin.Current);
                        // lat/lon/type but no Ident/Region/AIRPORT
                        WayPointSubSection wayPoint = new WayPointSubSection(fsSource);
                        wayPoints.Add(wayPoint);
                        continue;
                    case 0x24:
                        // reset to the start of the subsection
                        fsSource.Seek(-6, SeekOrigin.Current);
                        ApproachSubSection approach = new ApproachSubSection(fsSource);
                        approaches.Add(approach);
                        continue;
                    case 0x26:
                        // reset to the start of the subsection
                        fsSource.Seek(-6, SeekOrigin.Current);
                        HelipadSubSection heliPad = new HelipadSubSection(fsSource);
                        helipads.Add(heliPad);
                        continue;
                }

                // Unknown types are skipped by their size; the 6 header bytes are already
                // consumed.
                fsSource.Seek((long)(secSubSize - 6), SeekOrigin.Current);
            }
        }

        /// <summary>
        /// Counts the spots inside all parking records, not the records themselves.
        /// </summary>
        public int GetNumberOfParkings()
        {
            int num = 0;
            if (parkings != null)
            {
                foreach (ParkingSubSection parking in parkings)
                {
                    num += parking.numParkings;
                }
            }
            return num;
        }
    }
}
