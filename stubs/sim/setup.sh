#!/bin/bash
# Stand-in simulator installation (FSX:SE layout) for running BellaRia under Mono.
# It is not a simulator: it lays out the folders, cfg files, SimObjects and the registry value
# that SceneryFinder and SimObjectFinder look for, and a small airport BGL made by make_bgl.py
# from the documented FSX BGL record layout (airport XBRA at 50.0 N 8.5 E: runway 09/27, gates,
# taxiways, a helipad, TOWER/GROUND frequencies; two smaller airports XNOR 50.9 N 7.4 E and
# XSUD 49.2 N 9.8 E; waypoints DELTX-ALFAX-BRAVX-ZULUX-ECHOX on airway UN850 between them), and
# OUTDIR/ground.txt, the same airports' parking spots and taxiways for the SimConnect stand-in.
#
# Usage: stubs/sim/setup.sh [OUTDIR]     (default /tmp/bellaria-sim)
# then:  . OUTDIR/env.sh                 (sets XDG_CONFIG_HOME, MONO_REGISTRY_PATH, MONO_IOMAP)
#
# Where Mono puts the Windows folders: %APPDATA% = $XDG_CONFIG_HOME (else ~/.config),
# %PROGRAMDATA% = /usr/share (fixed), HKLM = $MONO_REGISTRY_PATH/LocalMachine (else
# /etc/mono/registry). /usr/share/Microsoft/FSX-SE is therefore made a link to OUTDIR (needs
# write access to /usr/share).
set -e
HERE="$(cd "$(dirname "$0")" && pwd)"
OUT="${1:-/tmp/bellaria-sim}"
mkdir -p "$OUT"
OUT="$(cd "$OUT" && pwd)"
SIM="$OUT/FSX-SE"
APPDATA="$OUT/AppData/Microsoft/FSX-SE"
PROGDATA="$OUT/ProgramData/Microsoft/FSX-SE"
REG="$OUT/registry/LocalMachine/software/dovetailgames/fsx"

mkdir -p "$SIM/Scenery/STUB/scenery" "$APPDATA" "$PROGDATA" "$REG"

# simulator configuration (%APPDATA%) with the SimObjects folders, and the sim's cameras.cfg
cat > "$APPDATA/FSX_SE.cfg" <<'CFG'
[Main]
User Objects=Airplane, Helicopter
SimObjectPaths.0=SimObjects\Airplanes
SimObjectPaths.1=SimObjects\Rotorcraft
CFG
# kept once laid: the program patches it (Enable AI view)
[ -f "$APPDATA/cameras.cfg" ] || cat > "$APPDATA/cameras.cfg" <<'CFG'
[CameraDefinition.001]
Title = Cockpit
Guid = {B1386D92-4782-4682-A137-738E25D1BAB5}
Origin = Virtual Cockpit
ShowPanel = No
Category = Cockpit
ClipMode = Minimum
SnapPbhAdjust = Swivel
SnapPbhReturn = False
PanPbhAdjust = Swivel
PanPbhReturn = False
Track = None
ShowAxis = YES
AllowZoom = TRUE
InitialZoom = 0.70
SmoothZoomTime = 2.0
ShowWeather = Yes
XyzAdjust = TRUE
ShowLensFlare=FALSE
CategoryCameraIndex = 0

[CameraDefinition.002]
Title = Locked Spot
Guid = {EB2D8AE1-D8EE-4A0A-8C3F-0E2F6E5B9E5B}
Origin = Center
SnapPbhAdjust = Swivel
SnapPbhReturn = False
PanPbhAdjust = Swivel
PanPbhReturn = False
Track = FlatChase
ShowAxis = FALSE
AllowZoom = TRUE
InitialZoom = 0.5
SmoothZoomTime = 2.0
ShowWeather = Yes
XyzAdjust = TRUE
Category = Outside
ClipMode = Normal
CategoryCameraIndex = 0
CFG

# scenery library (%PROGRAMDATA%) with one area
cat > "$PROGDATA/scenery.cfg" <<'CFG'
[General]
Title=FS World
Description=FS Scenery Data
Clean_on_Exit=TRUE

[Area.001]
Title=BellaRia Stand-in Airport
Texture_ID=1
Local=Scenery\STUB
Layer=1
Active=TRUE
Required=FALSE
CFG
python3 "$HERE/make_bgl.py" "$SIM/Scenery/STUB/scenery/XBRA_APT.bgl" "$OUT/ground.txt"

# SimObjects: aircraft with [fltsim.N] liveries and texture folders
aircraft() { # category folder, aircraft folder, category, then "title|texture|atc_id" per livery
    local dir="$SIM/SimObjects/$1/$2" cat="$3" i=0; shift 3
    mkdir -p "$dir"
    : > "$dir/aircraft.cfg"
    for l in "$@"; do
        IFS='|' read -r title tex atc <<< "$l"
        printf '[fltsim.%d]\ntitle=%s\nsim=%s\nmodel=\nsound=\ntexture=%s\natc_id=%s\nui_manufacturer=BellaRia\nui_type=%s\nui_variation=%s\n\n' \
            "$i" "$title" "$(basename "$dir")" "$tex" "$atc" "$(basename "$dir")" "$title" >> "$dir/aircraft.cfg"
        mkdir -p "$dir/texture${tex:+.$tex}"
        i=$((i + 1))
    done
    printf '[General]\natc_type=BELLARIA\natc_model=STUB\nperformance=\ncategory=%s\n' "$cat" >> "$dir/aircraft.cfg"
}
aircraft Airplanes Stub_B738 airplane "Stub B738 Lufthansa|DLH|D-ABCD" "Stub B738 British Airways|BAW|G-ABCD"
# its two jet engines: Engine.N = forward, right, up of the engine in feet
printf '\n[GeneralEngineData]\nengine_type=1\nEngine.0=5.0, -16.0, -4.5\nEngine.1=5.0, 16.0, -4.5\n' >> "$SIM/SimObjects/Airplanes/Stub_B738/aircraft.cfg"
aircraft Airplanes Stub_C172 airplane "Stub C172 User||N172SP"
aircraft Rotorcraft Stub_R22 helicopter "Stub R22 Police|POL|D-HPOL"

# the user aircraft (Stub_C172): 2D panel and its own cameras.cfg
USER="$SIM/SimObjects/Airplanes/Stub_C172"
# Windows names are case-insensitive: the program asks for both "panel" and "Panel".
mkdir -p "$USER/Panel"
[ -L "$USER/panel" ] || rm -rf "$USER/panel"
ln -sfn Panel "$USER/panel"
cat > "$USER/Panel/panel.cfg" <<'CFG'
[Window Titles]
Window00=Main Panel
Window01=GPS

[Window00]
file=c172_background.bmp
size_mm=1024
position=7
visible=1
ident=MAIN_PANEL
gauge00=SimIcons1024!Kneeboard Icon, 10,10

[Window01]
size_mm=300,200
position=2
visible=0
ident=GPS_PANEL
gauge00=fs9gps!gps_500, 0,0,300,200

[Default View]
X=0
Y=0
SIZE_X=8192
SIZE_Y=2400

[VCockpit01]
file=c172_vc.bmp
size_mm=512
visible=0
pixel_size=512,512
texture=$c172_vc
CFG
cat > "$USER/cameras.cfg" <<'CFG'
[CameraDefinition.001]
Title = Virtual Cockpit
Guid = {F6BE7A81-A1F9-4FCC-A8C8-CF8F7F6F0D4A}
Origin = Virtual Cockpit
SnapPbhAdjust = Swivel
SnapPbhReturn = False
PanPbhAdjust = Swivel
PanPbhReturn = False
Track = None
ShowAxis = YES
AllowZoom = TRUE
InitialZoom = 0.70
SmoothZoomTime = 2.0
ShowWeather = Yes
XyzAdjust = TRUE
ShowLensFlare = FALSE
Category = Cockpit
ClipMode = Minimum
CategoryCameraIndex = 0
CFG

# registry value HKLM\SOFTWARE\DovetailGames\FSX install_path (Mono's file registry)
cat > "$REG/values.xml" <<XML
<values>
<value name="install_path"
type="string">$SIM</value>
</values>
XML

# %PROGRAMDATA%\Microsoft\FSX-SE under Mono
if [ -L /usr/share/Microsoft/FSX-SE ] || [ ! -e /usr/share/Microsoft/FSX-SE ]; then
    if mkdir -p /usr/share/Microsoft 2>/dev/null && ln -sfn "$PROGDATA" /usr/share/Microsoft/FSX-SE 2>/dev/null; then :; else
        echo "warning: cannot link /usr/share/Microsoft/FSX-SE to $PROGDATA (scenery.cfg not found then)" >&2
    fi
else
    echo "warning: /usr/share/Microsoft/FSX-SE exists and is not a link; left as it is" >&2
fi

cat > "$OUT/env.sh" <<ENV
export XDG_CONFIG_HOME="$OUT/AppData"
export MONO_REGISTRY_PATH="$OUT/registry"
export MONO_IOMAP=all
ENV
echo "stand-in simulator in $SIM; use: . $OUT/env.sh"
