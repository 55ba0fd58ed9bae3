using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BellaRia.Bgl
{
    /// <summary>
    /// Waypoint record 0x22 (waypoint section, or terminal waypoint inside an airport): type,
    /// position, magnetic variation, ident, region and airport, followed by its airway route
    /// entries. Consumes exactly its record size.
    /// </summary>
    public class WayPointSubSection : SubSectionData
    {
        public short type;
        public uint size;
        /// <summary>
        /// 1 named, 2 unnamed, 3 VOR, 4 NDB, 5 off route, 6 IAF, 7 FAF.
        /// </summary>
        public int waypointType;
        public int numRoutes;
        public double longitude;
        public double latitude;
        public float magVar;
        public string ident;
        public string region;
        public string airportIcao;

        public List<RouteSection> routes = new List<RouteSection>();

        public WayPointSubSection(FileStream fsSource)
            : base()
        {
            byte[] data = new byte[6];
            long start = fsSource.Position;
            fsSource.Read(data, 0, 6);
            type = BitConverter.ToInt16(data, 0);
            size = BitConverter.ToUInt32(data, 2);

            if (size < 28 || size - 6 > fsSource.Length - fsSource.Position)
                throw new InvalidDataException("Invalid waypoint record size: " + size);
            data = new byte[size];
            fsSource.Seek(start, SeekOrigin.Begin);
            fsSource.Read(data, 0, (int)size);

            waypointType = data[6];
            numRoutes = data[7];
            longitude = BglCalc.LongitudeFromDword(BitConverter.ToInt32(data, 8));
            latitude = BglCalc.LatitudeFromDword(BitConverter.ToInt32(data, 12));
            magVar = BitConverter.ToSingle(data, 16);
            ident = BglCalc.IcaoFromDword((int)(BitConverter.ToUInt32(data, 20) >> 5), false);
            uint regionAirport = BitConverter.ToUInt32(data, 24);
            region = BglCalc.IcaoFromDword((int)(regionAirport & 0x7ff), false);
            airportIcao = BglCalc.IcaoFromDword((int)(regionAirport >> 11), false);

            // route entry: type u8, name 8 chars, next and previous waypoint
            // (type/ident u32, region/airport u32, minimum altitude f32 each)
            int pos = 28;
            for (int i = 0; i < numRoutes && pos + 33 <= size; ++i, pos += 33)
            {
                RouteSection route = new RouteSection();
                route.routeType = data[pos];
                route.routeIdent = Encoding.ASCII.GetString(data, pos + 1, 8).TrimEnd('\0', ' ');
                route.nextIdent = BglCalc.IcaoFromDword((int)(BitConverter.ToUInt32(data, pos + 9) >> 5), false);
                route.previousIdent = BglCalc.IcaoFromDword((int)(BitConverter.ToUInt32(data, pos + 21) >> 5), false);
                routes.Add(route);
            }
            fsSource.Seek(start + size, SeekOrigin.Begin);
        }
    }
}
