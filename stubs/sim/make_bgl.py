#!/usr/bin/env python3
"""Stand-in scenery: writes a small FSX airport BGL file for the stand-in simulator installation.

It is not a simulator file from any product: the records are built here from the documented FSX
BGL record layout (file header, section list, subsection list, airport record with runway,
COM, name, taxiway point/parking/path/name and helipad records, two smaller airports, and a
waypoint section with an airway). Usage: make_bgl.py OUTPUT.bgl [GROUND.txt]; GROUND.txt gets the
airports' parking spots, taxi points and taxi paths for the SimConnect stand-in (SIMCONNECT_STANDIN_GROUND).
"""
import struct
import sys

ICAO = "XBRA"
REGION = "ED"
APT_LAT, APT_LON, APT_ALT_M = 50.0, 8.5, 100.0


def lon_dw(lon):
    return int(round((lon + 180.0) * 805306368.0 / 360.0))


def lat_dw(lat):
    return int(round((90.0 - lat) * 268435456.0 / 90.0))


def ident(s):
    """Base-38 packed ident: ' '=0, '0'-'9'=2..11, 'A'-'Z'=12..37."""
    v = 0
    for c in s:
        if c == ' ':
            d = 0
        elif c.isdigit():
            d = ord(c) - ord('0') + 2
        else:
            d = ord(c.upper()) - ord('A') + 12
        v = v * 38 + d
    return v


def rec(rtype, body):
    """Record: id u16, size u32 (incl. these 6 bytes), body."""
    return struct.pack('<HI', rtype, 6 + len(body)) + body


def runway(lat=APT_LAT, lon=APT_LON, alt_m=APT_ALT_M, number=9, length_m=2500.0):
    body = struct.pack('<HBBBB', 4, number, 0, number + 18, 0)   # surface asphalt, e.g. 09 / 27, no designators
    body += struct.pack('<II', 0, 0)                      # no ILS
    body += struct.pack('<iii', lon_dw(lon), lat_dw(lat), int(alt_m * 1000))
    body += struct.pack('<ffff', length_m, 45.0, number * 10.0, 300.0)   # length, width m, true heading, pattern alt
    body += struct.pack('<HBB', 0, 0, 0)
    # primary offset threshold: surface, length 100 m, width 45 m
    body += rec(0x05, struct.pack('<Hff', 4, 100.0, 45.0))
    return rec(0x04, body)


def com(ctype, freq_mhz, name):
    return rec(0x12, struct.pack('<HI', ctype, int(round(freq_mhz * 1000000))) + name.encode('ascii') + b'\0')


# taxi points: (type, lat, lon); type 1 normal, 2 hold short
POINTS = [
    (1, 50.0000, 8.4830), (1, 50.0000, 8.5000), (1, 50.0000, 8.5170),
    (2, 50.0006, 8.4830), (2, 50.0006, 8.5170),
    (1, 50.0018, 8.4830), (1, 50.0018, 8.5000), (1, 50.0018, 8.5170),
]
NAMES = ["", "A", "B", "T"]
# parkings: (name, number, type, lat, lon, heading, radius, airline codes)
# name 1 PARKING, 12 GATE_A; type 2 RAMP_GA_SMALL, 5 RAMP_CARGO, 8/9/10 GATE_SMALL/MEDIUM/HEAVY
PARKINGS = [
    (12, 1, 9, 50.0030, 8.4980, 180.0, 20.0, ["DLH", "BAW"]),
    (12, 2, 10, 50.0030, 8.5000, 180.0, 35.0, ["DLH"]),
    (12, 3, 8, 50.0030, 8.5020, 180.0, 15.0, []),
    (1, 1, 2, 50.0025, 8.4830, 180.0, 8.0, []),
    (1, 2, 5, 50.0028, 8.5170, 180.0, 30.0, ["FDX"]),
]
# paths: (start, end, type, runway number or name index); type 1 taxi, 2 runway, 3 parking
PATHS = [
    (0, 1, 2, 9), (1, 2, 2, 9),
    (0, 3, 1, 1), (3, 5, 1, 1), (2, 4, 1, 2), (4, 7, 1, 2),
    (5, 6, 1, 3), (6, 7, 1, 3),
    (6, 0, 3, 3), (6, 1, 3, 3), (6, 2, 3, 3), (5, 3, 3, 3), (7, 4, 3, 3),
]


def taxi_points(points=POINTS):
    body = struct.pack('<H', len(points))
    for t, lat, lon in points:
        body += struct.pack('<BBHii', t, 0, 0, lon_dw(lon), lat_dw(lat))
    return rec(0x1a, body)


def parkings(spots=PARKINGS):
    body = struct.pack('<H', len(spots))
    for name, number, ptype, lat, lon, hdg, radius, codes in spots:
        flags = name | (ptype << 8) | (number << 12) | (len(codes) << 24)
        body += struct.pack('<Iffffffii', flags, radius, hdg, 10.0, 15.0, 20.0, 25.0, lon_dw(lon), lat_dw(lat))
        for c in codes:
            body += c.encode('ascii').ljust(4, b'\0')
    return rec(0x3d, body)


def taxi_paths(paths=PATHS):
    body = struct.pack('<H', len(paths))
    for start, end, ptype, num in paths:
        body += struct.pack('<HHBBBBfII', start, end, ptype | 0x60, num, 1, 4, 20.0, 0, 0)
    return rec(0x1c, body)


def taxi_names(names=NAMES):
    body = struct.pack('<H', len(names))
    for n in names:
        body += n.encode('ascii').ljust(8, b'\0')
    return rec(0x1d, body)


def helipad():
    return rec(0x26, struct.pack('<BBIiiifff', 4, 0, 0, lon_dw(8.5050), lat_dw(49.9990), int(APT_ALT_M * 1000), 20.0, 20.0, 0.0))


def airport():
    subs = runway() + com(6, 118.5, "XBRA TOWER") + com(5, 121.8, "XBRA GROUND") \
        + rec(0x19, b"BellaRia Stand-in Field\0") + taxi_points() + parkings() + taxi_paths() + taxi_names() + helipad()
    body = struct.pack('<BBBBBB', 1, 2, 0, 0, 0, 1)
    body += struct.pack('<iii', lon_dw(APT_LON), lat_dw(APT_LAT), int(APT_ALT_M * 1000))
    body += struct.pack('<iii', lon_dw(8.5010), lat_dw(50.0035), int((APT_ALT_M + 30) * 1000))
    body += struct.pack('<fIIIBBH', 1.5, ident(ICAO) << 5, ident(REGION) << 5, 0, 0, 0, 0)
    return struct.pack('<HI', 0x3c, 6 + len(body) + len(subs)) + body + subs


# smaller airports at either end of UN850, so that SimAI flights have an origin and a destination:
# (icao, name, lat, lon, elevation m, runway number, runway length m, tower MHz)
SMALL_AIRPORTS = [
    ("XNOR", "BellaRia Stand-in North", 50.90, 7.40, 90.0, 14, 3000.0, 119.2),
    ("XSUD", "BellaRia Stand-in South", 49.20, 9.80, 220.0, 5, 3000.0, 120.6),
]


def small_spots(lat, lon):
    """Three gates and a GA spot on the apron north of the runway's midpoint."""
    return [
        (12, 1, 9, lat + 0.0030, lon - 0.002, 180.0, 20.0, ["DLH"]),
        (12, 2, 9, lat + 0.0030, lon, 180.0, 20.0, []),
        (12, 3, 8, lat + 0.0030, lon + 0.002, 180.0, 15.0, []),
        (1, 1, 2, lat + 0.0025, lon + 0.003, 180.0, 8.0, []),
    ]


def small_points(lat, lon):
    return [(1, lat, lon), (2, lat + 0.0006, lon), (1, lat + 0.0018, lon - 0.002), (1, lat + 0.0018, lon + 0.002)]


SMALL_PATHS = [(0, 1, 1, 1), (1, 2, 1, 1), (1, 3, 1, 1), (2, 0, 3, 1), (2, 1, 3, 1), (3, 2, 3, 1), (3, 3, 3, 1)]


def small_airport(icao, name, lat, lon, alt_m, number, length_m, tower):
    """A runway, a tower, and an apron north of the runway's midpoint with three gates and a GA spot."""
    points, spots, paths = small_points(lat, lon), small_spots(lat, lon), SMALL_PATHS
    subs = runway(lat, lon, alt_m, number, length_m) + com(6, tower, icao + " TOWER") \
        + rec(0x19, name.encode('ascii') + b"\0") + taxi_points(points) + parkings(spots) + taxi_paths(paths) + taxi_names(["", "A"])
    body = struct.pack('<BBBBBB', 1, 1, 0, 0, 0, 0)
    body += struct.pack('<iii', lon_dw(lon), lat_dw(lat), int(alt_m * 1000))
    body += struct.pack('<iii', lon_dw(lon), lat_dw(lat + 0.003), int((alt_m + 30) * 1000))
    body += struct.pack('<fIIIBBH', 1.5, ident(icao) << 5, ident(REGION) << 5, 0, 0, 0, 0)
    return struct.pack('<HI', 0x3c, 6 + len(body) + len(subs)) + body + subs


# waypoints: ident, type (1 named), lat, lon; airway UN850 (jet) DELTX - ALFAX - BRAVX - ZULUX - ECHOX
WAYPOINTS = [("DELTX", 50.65, 7.75), ("ALFAX", 50.30, 8.20), ("BRAVX", 50.10, 8.70), ("ZULUX", 49.80, 9.00),
             ("ECHOX", 49.45, 9.45)]


def route_wp(name):
    if name is None:
        return struct.pack('<IIf', 0, 0, 0.0)
    return struct.pack('<IIf', (ident(name) << 5) | 1, ident(REGION), 24000.0)


def waypoints():
    recs = []
    for i, (name, lat, lon) in enumerate(WAYPOINTS):
        nxt = WAYPOINTS[i + 1][0] if i + 1 < len(WAYPOINTS) else None
        prv = WAYPOINTS[i - 1][0] if i > 0 else None
        body = struct.pack('<BBiifII', 1, 1, lon_dw(lon), lat_dw(lat), 1.5, ident(name) << 5, ident(REGION))
        body += struct.pack('<B', 2) + b"UN850".ljust(8, b'\0') + route_wp(nxt) + route_wp(prv)
        recs.append(rec(0x22, body))
    return recs


def ground_file(path):
    """The airports' ground layout, a line each: parking spots, taxi points and taxi paths (parking paths left out)."""
    layouts = [(ICAO, PARKINGS, POINTS, PATHS)] + [(a[0], small_spots(a[2], a[3]), small_points(a[2], a[3]), SMALL_PATHS) for a in SMALL_AIRPORTS]
    with open(path, 'w') as f:
        f.write("# stand-in scenery ground layout: PARKING ICAO lat lon heading radius(m) / POINT ICAO index lat lon"
                " / PATH ICAO from to type(1 taxi, 2 runway)\n")
        for icao, spots, points, paths in layouts:
            for _, _, _, lat, lon, hdg, radius, _ in spots:
                f.write("PARKING %s %.6f %.6f %.1f %.1f\n" % (icao, lat, lon, hdg, radius))
            for i, (_, lat, lon) in enumerate(points):
                f.write("POINT %s %d %.6f %.6f\n" % (icao, i, lat, lon))
            for start, end, ptype, _ in paths:
                if ptype != 3:
                    f.write("PATH %s %d %d %d\n" % (icao, start, end, ptype))


def main(path):
    apts = [airport()] + [small_airport(*a) for a in SMALL_AIRPORTS]
    apt = b''.join(apts)
    wps = waypoints()
    wp_data = b''.join(wps)
    header_size, section_size, subsection_size = 56, 20, 16
    sub_apt = header_size + 2 * section_size
    sub_wp = sub_apt + subsection_size
    apt_off = sub_wp + subsection_size
    wp_off = apt_off + len(apt)
    out = struct.pack('<IIIIII', 0x19920201, header_size, 0, 0, 0x08051803, 2) + b'\0' * 32
    out += struct.pack('<IIIII', 0x03, 1, 1, sub_apt, subsection_size)
    out += struct.pack('<IIIII', 0x22, 1, 1, sub_wp, subsection_size)
    out += struct.pack('<IIII', 0, len(apts), apt_off, len(apt))
    out += struct.pack('<IIII', 0, len(wps), wp_off, len(wp_data))
    out += apt + wp_data
    with open(path, 'wb') as f:
        f.write(out)


if __name__ == '__main__':
    main(sys.argv[1])
    if len(sys.argv) > 2:
        ground_file(sys.argv[2])
