#!/usr/bin/env python3
"""Stand-in for the online services BellaRia talks to, for runs and tests on this machine.

It stands in for:
  - the OpenSky Network REST API      GET  /api/states/all?lamin=&lomin=&lamax=&lomax=
                                       GET  /api/routes?callsign=
  - the RealTraffic traffic API        POST /v3/traffic   (form: querytype, top, bottom, left, right)
  - the FlightAware AeroAPI            GET  /aeroapi/flights/search?query=-latlong "minLat minLon maxLat maxLon"
                                       GET  /aeroapi/flights/{fa_flight_id}
  - the aviation weather METAR service GET  /api/data/metar?ids=EDDF,EDDM&format=raw
  - a time server                      GET/HEAD /time  (Date header and ISO body from this server's clock)

Every answer is computed from the request and from the data files the tester writes, read anew
on each request:
  --traffic FILE  JSON list of flights, e.g.
      [{"icao24": "3c6444", "callsign": "DLH123", "lat": 50.03, "lon": 8.55, "alt_ft": 12000,
        "heading": 250, "speed_kt": 280, "vs_fpm": -800, "on_ground": false, "type": "A320",
        "registration": "D-AIPA", "from": "EDDM", "to": "EDDF", "flightnumber": "123"}]
  --metar FILE    METAR reports, one a line.
The program reaches it through its URL settings (OpenSkyUrl, RealTrafficUrl, FlightAwareUrl,
MetarUrl, TimeUrl) pointed at http://127.0.0.1:PORT/... It binds 127.0.0.1 only.

    python3 standin_servers.py --port 8780 --traffic traffic.json --metar metar.txt
"""
import argparse
import datetime
import json
import shlex
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlparse

FT_PER_M = 3.28084
KT_PER_MPS = 1.943844
FPM_PER_MPS = 196.850394

ARGS = None


def load_flights():
    """The flights of the traffic file; none when there is no file yet."""
    try:
        with open(ARGS.traffic, encoding="utf-8") as f:
            return json.load(f)
    except (OSError, ValueError):
        return []


def load_metars():
    try:
        with open(ARGS.metar, encoding="utf-8") as f:
            return [line.strip() for line in f if line.strip()]
    except OSError:
        return []


def in_box(fl, lat_min, lon_min, lat_max, lon_max):
    return lat_min <= fl["lat"] <= lat_max and lon_min <= fl["lon"] <= lon_max


def on_ground(fl):
    return bool(fl.get("on_ground")) or fl.get("alt_ft", 0) <= 0


def fa_id(fl):
    return "%s-%s" % (fl.get("callsign") or fl["icao24"].upper(), fl["icao24"])


def opensky_state(fl, now):
    ground = on_ground(fl)
    alt_m = 0 if ground else fl.get("alt_ft", 0) / FT_PER_M
    return [fl["icao24"], (fl.get("callsign") or "").ljust(8), "", now, now, fl["lon"], fl["lat"],
            alt_m, ground, fl.get("speed_kt", 0) / KT_PER_MPS, fl.get("heading", 0),
            fl.get("vs_fpm", 0) / FPM_PER_MPS, None, alt_m, None, False, 0]


def realtraffic_entry(fl, now):
    ident = str(int(fl["icao24"], 16))
    ground = on_ground(fl)
    return [ident, fl["lat"], fl["lon"], fl.get("heading", 0), 0 if ground else fl.get("alt_ft", 0),
            fl.get("speed_kt", 0), "", "ADSB", fl.get("type", ""), fl.get("registration", ""), now,
            fl.get("from", ""), fl.get("to", ""), fl.get("callsign", ""), 1 if ground else 0,
            fl.get("vs_fpm", 0), fl.get("flightnumber", "")]


def flightaware_flight(fl):
    vs = fl.get("vs_fpm", 0)
    return {
        "ident": fl.get("callsign"), "ident_icao": fl.get("callsign"), "fa_flight_id": fa_id(fl),
        "aircraft_type": fl.get("type"), "registration": fl.get("registration"),
        "flight_number": fl.get("flightnumber"),
        "origin": {"code_icao": fl.get("from")} if fl.get("from") else None,
        "destination": {"code_icao": fl.get("to")} if fl.get("to") else None,
        "last_position": {
            "latitude": fl["lat"], "longitude": fl["lon"],
            "altitude": 0 if on_ground(fl) else round(fl.get("alt_ft", 0) / 100),
            "altitude_change": "C" if vs > 300 else ("D" if vs < -300 else "-"),
            "groundspeed": fl.get("speed_kt", 0), "heading": fl.get("heading", 0),
            "timestamp": datetime.datetime.now(datetime.timezone.utc).strftime("%Y-%m-%dT%H:%M:%SZ"),
        },
    }


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.0"

    def log_message(self, fmt, *args):
        if not ARGS.quiet:
            BaseHTTPRequestHandler.log_message(self, fmt, *args)

    def answer(self, code, body, ctype="application/json"):
        data = body.encode("utf-8") if isinstance(body, str) else body
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(data)

    def answer_json(self, obj, code=200):
        self.answer(code, json.dumps(obj))

    def do_HEAD(self):
        self.do_GET()

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        form = parse_qs(self.rfile.read(length).decode("utf-8")) if length else {}
        self.route(form)

    def do_GET(self):
        self.route({})

    def route(self, form):
        url = urlparse(self.path)
        q = parse_qs(url.query)
        q.update(form)
        path = url.path.rstrip("/")
        now = int(time.time())
        try:
            if path.endswith("/states/all"):
                box = [float(q[k][0]) for k in ("lamin", "lomin", "lamax", "lomax")]
                states = [opensky_state(f, now) for f in load_flights() if in_box(f, *box)]
                self.answer_json({"time": now, "states": states})
            elif path.endswith("/routes"):
                cs = q.get("callsign", [""])[0].strip().upper()
                for f in load_flights():
                    if (f.get("callsign") or "").upper() == cs and f.get("from") and f.get("to"):
                        self.answer_json({"callsign": cs, "route": [f["from"], f["to"]], "updateTime": now})
                        return
                self.answer(404, "")
            elif path.endswith("/traffic"):
                box = [float(q[k][0]) for k in ("bottom", "left", "top", "right")]
                data = {}
                for f in load_flights():
                    if in_box(f, *box):
                        entry = realtraffic_entry(f, now)
                        data[entry[0]] = entry
                self.answer_json({"status": 200, "dataepoch": now, "data": data})
            elif "/flights/" in path:
                if not (self.headers.get("x-apikey") or self.headers.get("Authorization")):
                    self.answer_json({"title": "Unauthorized"}, 401)
                    return
                rest = unquote(path.split("/flights/", 1)[1])
                if rest == "search":
                    words = shlex.split(q.get("query", [""])[0])
                    i = words.index("-latlong")
                    lat_min, lon_min, lat_max, lon_max = [float(v) for v in words[i + 1].split()]
                    flights = [flightaware_flight(f) for f in load_flights()
                               if in_box(f, lat_min, lon_min, lat_max, lon_max)]
                else:
                    flights = [flightaware_flight(f) for f in load_flights()
                               if rest in (fa_id(f), f.get("callsign"))]
                self.answer_json({"flights": flights, "links": None, "num_pages": 1})
            elif path.endswith("/metar"):
                ids = set()
                for v in q.get("ids", []):
                    ids.update(s.strip().upper() for s in v.split(",") if s.strip())
                lines = []
                for line in load_metars():
                    words = [w for w in line.split() if w not in ("METAR", "SPECI")]
                    if words and words[0] in ids:
                        lines.append(line)
                self.answer(200, "\n".join(lines) + ("\n" if lines else ""), "text/plain")
            elif path in ("", "/time"):
                self.answer(200, datetime.datetime.now(datetime.timezone.utc).strftime("%Y-%m-%dT%H:%M:%SZ"), "text/plain")
            else:
                self.answer(404, "")
        except (KeyError, ValueError, IndexError) as e:
            self.answer_json({"error": "bad request: %s" % e}, 400)


def main():
    global ARGS
    p = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    p.add_argument("--port", type=int, required=True)
    p.add_argument("--traffic", default="traffic.json")
    p.add_argument("--metar", default="metar.txt")
    p.add_argument("--quiet", action="store_true")
    ARGS = p.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", ARGS.port), Handler)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
