#!/bin/bash
# Starts BellaRia against the stand-ins on this machine: lays the stand-in simulator installation
# (stubs/sim), starts the stand-in traffic/METAR/time server (stubs/servers) on 127.0.0.1, points the
# profile's service URLs at it and runs the program under Mono (Xvfb when there is no display).
# The SimConnect stand-in (stubs/SimConnect) is the assembly beside the exe; it reads the user
# aircraft state from $OUT/user.txt and the tester's commands from $OUT/control.txt, and logs to
# $OUT/sim.log. Traffic and METAR data: $OUT/traffic.json and $OUT/metar.txt.
#
# Usage: stubs/start.sh [OUTDIR]   (default /tmp/bellaria-sim; build first with dotnet build BellaRia.sln)
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
OUT="${1:-/tmp/bellaria-sim}"
PORT="${BELLARIA_STANDIN_PORT:-8780}"
bash "$ROOT/stubs/sim/setup.sh" "$OUT" > /dev/null
OUT="$(cd "$OUT" && pwd)"
. "$OUT/env.sh"
export XDG_DATA_HOME="$OUT/LocalAppData"
[ -f "$OUT/user.txt" ] || cat > "$OUT/user.txt" <<USER
# user aircraft of the stand-in simulator: on the ground at the stand-in airport XBRA
latitude=50.0
longitude=8.49
altitude=328
GROUND ALTITUDE=328
heading=90
onground=1
title=Stub C172 User
aircraft=$OUT/FSX-SE/SimObjects/Airplanes/Stub_C172/aircraft.cfg
airports=XBRA
USER
[ -f "$OUT/traffic.json" ] || echo "[]" > "$OUT/traffic.json"
[ -f "$OUT/metar.txt" ] || : > "$OUT/metar.txt"
: >> "$OUT/control.txt"
export SIMCONNECT_STANDIN_BUILD="${SIMCONNECT_STANDIN_BUILD:-62615}"
export SIMCONNECT_STANDIN_USER="$OUT/user.txt" SIMCONNECT_STANDIN_CONTROL="$OUT/control.txt" SIMCONNECT_STANDIN_LOG="$OUT/sim.log"
export SIMCONNECT_STANDIN_SIMOBJECTS="$OUT/FSX-SE/SimObjects" SIMCONNECT_STANDIN_GROUND="$OUT/ground.txt"

python3 "$ROOT/stubs/servers/standin_servers.py" --port "$PORT" --traffic "$OUT/traffic.json" --metar "$OUT/metar.txt" > "$OUT/servers.log" 2>&1 &
SERVERS=$!
trap 'kill $SERVERS 2>/dev/null' EXIT

python3 - "$XDG_DATA_HOME/MELBETRA_SI/BellaRia_SE/BellaRia_DefaultProfile.xml" "http://127.0.0.1:$PORT" <<'PY'
import os, sys, xml.etree.ElementTree as ET
path, base = sys.argv[1], sys.argv[2]
urls = {"openSkyUrl": "/api/states/all", "realTrafficUrl": "/v3/traffic", "flightAwareUrl": "/aeroapi",
        "metarUrl": "/api/data/metar", "timeUrl": "/time"}
os.makedirs(os.path.dirname(path), exist_ok=True)
root = ET.parse(path).getroot() if os.path.exists(path) else ET.Element("Parameters")
for name, suffix in urls.items():
    e = root.find(name)
    if e is None:
        e = ET.SubElement(root, name)
    e.text = base + suffix
ET.ElementTree(root).write(path, encoding="utf-8", xml_declaration=True)
PY

cd "${BELLARIA_BIN:-$ROOT/src/bin/Debug/net48}"
if [ -n "$DISPLAY" ]; then mono BellaRia.exe; else xvfb-run -a -s "-screen 0 1400x1000x24" mono BellaRia.exe; fi
