/*
 * Tracks one traffic aircraft that mirrors a real-world flight report in the simulator, holding
 * its identity, airports, route points, traffic state and the SimConnect object id bound to it.
 * AddWaypoint is called for each new OnlineAircraft report and does one of three things: it
 * ignores the report; it decides how the aircraft is first created (parked, pushed back from a
 * gate along a searched taxi route, or rolling from a runway); or it turns the report into a
 * SimConnect waypoint appended to realWorldRoute through AppendRealWorldRoute. Along the way it
 * moves trafficState through states such as TAXI_LIVE, TAKEOFF, ENROUTE and LANDING, and it picks
 * a runway endpoint that AddTouchDown later uses for a touchdown waypoint. addToView and
 * removeFromView mirror the aircraft into a grid row keyed by the object id, and the attachment
 * and engine-effect methods add or remove related SimConnect objects. Setting objectId clears
 * every freeze flag, and equality and hashing use icao24 alone.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.FlightSimulator.SimConnect;
using BellaRia.Database;
using System;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using BellaRia.UserAdjustment;

namespace BellaRia
{
    public class AiAircraft
    {
        /// <summary>
        /// Shared settings object; its mode, refresh clock, live taxi/takeoff switches and the
        /// runway, airport, airline and model lookups drive most decisions below.
        /// </summary>
        private Definitions profile = BellaRia.Definitions.Instance;

        /// <summary>
        /// Waypoints queued for the simulator object, filled by AppendRealWorldRoute and, for a
        /// direct takeoff, directly by AddWaypoint.
        /// </summary>
        public List<SIMCONNECT_DATA_WAYPOINT> realWorldRoute = new List<SIMCONNECT_DATA_WAYPOINT>();
        /// <summary>
        /// Backing field for objectId. The grid rows in addToView and removeFromView are matched
        /// against this value, so the row key changes whenever objectId is reassigned.
        /// </summary>
        private uint _objectId;

        public string callsign;
        public string icao24;
        public string tailnumber;
        public string title;

        public string atcAirline;
        public AirlineCode airline;
        public String flightnumber;
        public int createCounter = 0;
        public int refreshCounter = 0;
        public bool melbetraFDE = false;
        public bool isSimpleObject = false;
        public bool departureSloped = false;
        public bool arrivalSloped = false;
        public bool isCargoPlane = false;
        public bool isHelicopter = false;
        public bool gearDown = false;
        public bool isMilitary = false;
        public bool replaceObject = false;
        public string aiTrafficState;
        public TRAFFICSTATE trafficState;
        public bool lightsOn = false;
        public bool requestCreate = false;
        public int stuckCounter = 0;
        public string displayedType;
        public int flightMode;

        public DateTime lastUpdate;
        public GeoLocation startLoc;
        public GeoLocation currentLoc;
        public GeoLocation realWorldLoc;

        /// <summary>
        /// Offset added to baseDataRequest in boundDataRequest; -1 means no data request is bound.
        /// </summary>
        public int dataRequestOffset = -1;

        /// <summary>
        /// Latest reported position as a GeoLocation, set from each report in AddWaypoint; not the
        /// same as the SimConnect struct nextWaypoint below, which holds the waypoint last built
        /// for the simulator.
        /// </summary>
        public GeoLocation NextWaypoint = null;
        public SIMCONNECT_DATA_INITPOSITION startLocation;
        /// <summary>
        /// Copy of the previous nextWaypoint, refreshed at the start of the waypoint step in
        /// AddWaypoint and read back through the LastWaypoint property.
        /// </summary>
        public SIMCONNECT_DATA_WAYPOINT lastWaypoint;
        /// <summary>
        /// Struct holding the last waypoint sent; while the aircraft sits below 100 ft before
        /// creation, its latitude and longitude also hold the previous ground report for the parked
        /// check.
        /// </summary>
        public SIMCONNECT_DATA_WAYPOINT nextWaypoint;
        public DateTime nextWaypointSet;
        public int currentRoutePointIdx = 0;
        public int lastRoutePointIdx = 0;
        public SIMCONNECT_DATA_WAYPOINT lastRoutePoint;

        // phase: startup
        public bool switchedToLive = false;
        public bool createModel = false;
        public bool newData = false;
        public bool highFrequency = false;
        public int parkTimeout = -1;
        public bool liveryRequested = false;
        public int obsoleteCount = 0;
        /// <summary>
        /// Together with baseDataRequest and dataRequestOffset this ties the aircraft to SimConnect
        /// definition and request ids handed out elsewhere.
        /// </summary>
        public MainDialog.DEFINITIONS boundDefinition;
        public MainDialog.DATA_REQUESTS baseDataRequest;

        public DateTime CreateTimestamp;

        public int bearing;
        public int heading;
        public double distance;
        public double latitude;
        public double longitude;
        public double altitude;
        public double staticCgToGround = 0.0;
        public double staticPitch = 0.0;
        public double verticalSpeed;

        public int runwayLength;
        public int range;
        public int landingCounter = 0;

        public string fromICAO;
        public string toICAO;
        public string fromDescription;
        public string toDescription;

        public AiFlightPlan aifp = null;
        public int createErrorCounter = 0;
        public bool modelNotFound = false;
        public bool isDefaultModel = false;

        public DateTime parkTimestamp;
        public SlewDataset slewSet;

        public MainDialog.acHeadingStruct headingStruct;
        /// <summary>
        /// Taxi legs from gate towards the runway; points from the last hold-short onward are moved
        /// into takeoffRoute when the route is built.
        /// </summary>
        public List<GeoLocation> taxiRoute = new List<GeoLocation>();
        public List<GeoLocation> takeoffRoute = new List<GeoLocation>();
        /// <summary>
        /// Rolling history of recent positions, capped by AppendCurrentRoute.
        /// </summary>
        public List<GeoLocation> currentRoute = new List<GeoLocation>();
        public double pushbackTimeSeconds = 10;
        public double turnAfterSeconds = 10;
        public string landOnIcao = null;
        public RunwayInformation runwayPoint = null;
        public DateTime lastRwpCheck;

        public Node departureGate;
        public Node arrivalGate;
        /// <summary>
        /// Reset to 0 whenever a new runwayPoint is chosen; the landing search only replaces
        /// runwayPoint while this is below 2.
        /// </summary>
        public int runwayConfidence = 0;
        /// <summary>
        /// Best distance and heading difference seen so far for the runway search in AddWaypoint;
        /// -1 means no candidate has been recorded yet.
        /// </summary>
        private double minRwpDist = -1;
        private double minHedDiff = -1;
        public double waypointHeading = 0;
        public int waypointIndex = 0;
        public int lastHoldShortIndex = 0;
        /// <summary>
        /// Starts at Definitions.createId, the same value assigned to objectId when creation of
        /// this aircraft is set up.
        /// </summary>
        public uint chaserObjectId = Definitions.createId;
        public uint pushbackDir = (uint)PushbackAttachType.STRAIGHT;
        public uint holdForPartnerId = 0;
        public TaxiRouteConflict holdForConflict = null;
        public TRAFFICSTATE previousTrafficState = TRAFFICSTATE.NONE;
        public List<TaxiRouteConflict> routesTaken = new List<TaxiRouteConflict>();
        public List<TaxiRouteConflict> conflicts = new List<TaxiRouteConflict>();
        public DateTime AppendRouteCounter;

        public bool overrideAirports = false;
        public bool prepareFreeze = false;
        public bool isFrozen = false;
        public bool isLatLonFrozen = false;
        public bool isAltFrozen = false;
        public bool isAttFrozen = false;
        public DateTime freezeTimestamp;

        public GeoLocation helipadLoc = null;
        public double hoverDistance = 0.0;

        public DateTime chaserTimer;
        public GeoLocation chaserPosition = null;
        public MainDialog.DATA_REQUESTS chaserCreateRequest;
        public MainDialog.DATA_REQUESTS chaserLoopRequest;

        public int currentWaypointIndex = 0;
        public DateTime lastWaypointChange;
        public double horizontalVelocity = 0;
        public double verticalVelocity = 0;
        public double turnVelocity = 0;
        public double pitchVelocity = 0;
        public double bankVelocity = 0;
        public DateTime lastViewUpdate;
        /// <summary>
        /// Per-instance random source used only to spread grid refreshes in addToView.
        /// </summary>
        private Random rnd = new Random();
        public GeoLocation targetLoc = null;
        public double fullTargetDist = 0.0;
        public double initialSpeed = 0.0;
        public double targetSpeed = 0.0;
        public long lastTargetUpdate = 0;
        public string assignedRunway = "";

        public List<uint> groundObjects = new List<uint>();
        /// <summary>
        /// Current minimum gap, in milliseconds, between two grid updates; re-rolled after each
        /// update.
        /// </summary>
        private double updateMS;

        public string originalFrom;
        public string originalTo;

        public double takeOffHeading = -1;
        public AiAircraft trafficConflict;
        public double velocityZ = 0.0;

        public List<GeoLocation> tugRoute = new List<GeoLocation>();
        public long onGroundCount = 0;
        public OPERATION_MODE mode;
        public AirportInformation departure = null;
        public AirportInformation arrival = null;
        public double comFrequency = 123.850;

        public bool attachRotor = false;
        public double shiftX = 0;
        public double shiftY = 0;
        public double shiftZ = 0;
        public double shiftPitch = 0;
        public double shiftHeading = 0;
        public uint attachedObjectId = 0;
        public int takeOffPoint = 0;
        public bool createOnGround = false;
        public DateTime lastTugUpdate;
        public double actualHeading = -1;
        public bool tugTurning = false;
        public bool tugStopping = false;
        public DateTime lastHeadingUpdate;
        public MainDialog.accelStruct marshallerStr;
        public GeoLocation avatarPoint = null;
        public int marshallerReplace = 0;

        public long LastFrameTicks = 0;
        public GeoLocation teeLoc = null;
        public EngineEffectAdjustment effectsAdjust = null;
        /// <summary>
        /// Ids of engine-effect objects; the value 99999 is a marker placed by AttachEngineEffects
        /// so that attachment runs only once until RemoveEngineEffects clears the list.
        /// </summary>
        public List<uint> engineEffects = new List<uint>();
        public long engineType = 0;
        public long numberOfEngines = 0;
        public bool engineEffectsEdit = false;
        public string aiAssignedParking = null;
        public bool assignGroundTrackingObs = false;

        public AiAircraft(String callsign, String icao24, int flightMode, String planeModel,
            GeoLocation startLoc)
        {
            // The mode is captured from the settings at construction and later decides which state
            // text addToView shows.
            mode = profile.mode;
            this.callsign = callsign;
            this.icao24 = icao24;
            this.flightMode = flightMode;
            this.title = planeModel;
            this.displayedType = null;
            this.startLoc = startLoc.clone();
            this.realWorldLoc = startLoc.clone();
            this.requestCreate = false;
            this.highFrequency = false;
            this.trafficState = TRAFFICSTATE.NONE;
            this.liveryRequested = false;
            this.refreshCounter = 0;
            this.createCounter = 0;
            // A heading of -1 marks it as not yet known; AddWaypoint sets it from the first usable
            // bearing.
            this.heading = -1;
            this.slewSet = new SlewDataset();
            // CreateTimestamp, AppendRouteCounter and lastRwpCheck all start at construction time,
            // so elapsed-time checks against them count from here.
            this.CreateTimestamp = DateTime.Now;
            this.AppendRouteCounter = DateTime.Now;
            this.lastRwpCheck = DateTime.Now;
        }

        /// <summary>
        /// Returns the override type text when it has any non-whitespace content, otherwise the
        /// model title; for example "  " falls back to title.
        /// </summary>
        public string DisplayedType()
        {
            if (displayedType == null || displayedType.Trim().Length == 0)
            {
                return title;
            }
            else
            {
                return displayedType;
            }
        }

        public int RefreshData(OnlineAircraft ola)
        {
            // Returns 0 when nothing changed, 1 when both airports were replaced, and 2 when the
            // callsign was replaced; if both happen, 2 wins because the callsign check runs last.
            var result = 0;
            // When overrideAirports is set, reports never change airports or callsign here.
            if (!overrideAirports)
            {
                // Airports are refreshed only when a previous destination is known and no longer
                // starts with the reported one; departure and arrival info are cleared so they can
                // be resolved again for the new pair.
                if (ola.to != null && originalTo != null && !originalTo.StartsWith(ola.to))
                {
                    this.fromICAO = ola.from;
                    this.fromDescription = profile.GetAirportDescriptionForIcao(this.fromICAO);
                    this.originalFrom = ola.from;
                    this.toICAO = ola.to;
                    this.toDescription = profile.GetAirportDescriptionForIcao(this.toICAO);
                    this.originalTo = ola.to;
                    result = 1;
                    departure = null;
                    arrival = null;
                }
                if (ola.callsign != null)
                {
                    // An existing callsign is replaced only if it differs and contains a hyphen,
                    // so a known flight callsign without a hyphen is kept; the airline is looked
                    // up again from the new callsign.
                    if (this.callsign == null || (!this.callsign.Equals(ola.callsign) && this.callsign.Contains("-")))
                    {
                        this.callsign = ola.callsign;
                        this.airline = profile.GetAirlineForFlight(callsign);
                        result = 2;
                    }
                }
            }
            return result;
        }

        public void InitFlightData(OnlineAircraft ola)
        {
            // Airport codes are cut out of the raw report strings before their descriptions are
            // looked up; the callsign and airline are taken as reported.
            this.fromICAO = Definitions.CutIcaoFromString(ola.from);
            this.fromDescription = profile.GetAirportDescriptionForIcao(this.fromICAO);
            this.toICAO = Definitions.CutIcaoFromString(ola.to);
            this.toDescription = profile.GetAirportDescriptionForIcao(this.toICAO);
            this.callsign = ola.callsign;
            this.airline = profile.GetAirlineForFlight(this.callsign);
            // An exact altitude of 0 in the first report marks the aircraft as one that should be
            // created on the ground.
            if (ola.position.Altitude == 0)
            {
                createOnGround = true;
            }
        }

        // aircraft is created AI (non live)
        public bool AddWaypoint(OnlineAircraft ola, Map airportMap)
        {
            // Returns true when a waypoint was queued or the aircraft was set up for creation
            // (parked, gate pushback or direct takeoff), and false when the report is skipped.
            // obsoleteCount and lastUpdate are reset first, so even a skipped report counts as a
            // sign of life.
            obsoleteCount = 0;
            lastUpdate = DateTime.Now;
            // In these ground and holding states the aircraft is driven locally, so reports are
            // ignored.
            if (trafficState == TRAFFICSTATE.TAXI_IN || trafficState == TRAFFICSTATE.PARKED ||
                trafficState == TRAFFICSTATE.HOLD_FOR_AI || trafficState == TRAFFICSTATE.HOLD_FOR_USER)
            {
                return false;
            }
            // In live mode the airports and callsign follow the report; StartsWith compares the
            // stored, cut code with the raw reported value so an unchanged airport is not looked
            // up again.
            if (profile.mode == OPERATION_MODE.LIVE)
            {
                // update flight information
                if (ola.from != null && (fromICAO == null || (fromICAO != null && !fromICAO.StartsWith(ola.from))))
                {
                    this.fromICAO = Definitions.CutIcaoFromString(ola.from);
                    this.fromDescription = profile.GetAirportDescriptionForIcao(this.fromICAO);
                }
                if (ola.to != null && (toICAO == null || (toICAO != null && !toICAO.StartsWith(ola.to))))
                {
                    this.toICAO = Definitions.CutIcaoFromString(ola.to);
                    this.toDescription = profile.GetAirportDescriptionForIcao(this.toICAO);
                }
                if (callsign == null || !callsign.Equals(ola.callsign))
                {
                    this.callsign = ola.callsign;
                    this.airline = profile.GetAirlineForFlight(callsign);
                }
            }
            // If the report has no height above ground, it is estimated from the last known one
            // plus a quarter of the vertical speed; for example 1000 ft AGL and -800 fpm give 800
            // ft.
            NextWaypoint = ola.position.clone();
            if (NextWaypoint.AltAGL == 0 && currentLoc != null)
            {
                NextWaypoint.AltAGL = currentLoc.AltAGL + ola.position.VerticalSpeed * 0.25;
            }
            // Minimum spacing between waypoints: 40 % of the distance flown in one refresh period,
            // with speed reduced by 2 % per 1000 ft. Example: 300 kt at 10000 ft gives 300/1.2 =
            // 250 kt; with a 10 s clock that is 250/3600*10 = 0.694 nm, times 0.4 = 0.278 nm,
            // converted to feet.
            var calcAdjust = 1 + 0.02 * (NextWaypoint.Altitude / 1000d);
            var minWayPointDistance = NextWaypoint.AirSpeed / calcAdjust / 60 / 60 * Convert.ToDouble(profile.MainRefreshClock) * Definitions.NmInFeet * 0.4;
            if (currentLoc != null)
            {
                var dist = GeoCalc.distanceFeet(currentLoc, NextWaypoint);
                var hdg = GeoCalc.degreeBearing(currentLoc, NextWaypoint);
                // Reports closer than that spacing are dropped only above 200 ft AGL; near the
                // ground every report is used.
                if (dist < minWayPointDistance && currentLoc.AltAGL > 200)
                {
                    return false;
                }
            }
            // Once a real simulator object exists (a positive id other than Definitions.createId),
            // reports below 100 ft are dropped and newData is cleared.
            if (objectId > 0 && objectId != Definitions.createId && ola.position.Altitude < 100)
            {
                newData = false;
                return false;
            }
            actualHeading = ola.position.Heading;
            // The creation branch runs only for an aircraft with no object yet and no pending
            // create request, in live mode or with live taxi-out enabled.
            if ((profile.mode == OPERATION_MODE.LIVE || profile.LiveTaxiOut) && !requestCreate && objectId == 0)
            {
                // check query for takeoff:
                currentLoc = ola.position.clone();
                // Reports below 100 ft never produce a waypoint; they either detect a parked
                // aircraft or just record the ground position and return false.
                if (ola.position.Altitude < 100)
                {
                    if (createOnGround)
                    {
                        // nextWaypoint holds the previous ground report (kept below). If the new
                        // position matches it exactly, the aircraft has not moved and is treated
                        // as parked at its current spot.
                        if (nextWaypoint.Latitude == NextWaypoint.Latitude && nextWaypoint.Longitude == NextWaypoint.Longitude)
                        {
                            // aircraft parked on ground
                            // always make it a ground parking / handing
                            if (Definitions.logCreates)
                            {
                                profile.logIt(callsign + " parked");
                            }
                            startLoc = ola.position.clone();
                            trafficState = TRAFFICSTATE.PARKED;
                            return true;
                        }
                    }
                    // The first ground report with live taxi-out enabled puts the aircraft into
                    // TAXI_LIVE, which in turn keeps createOnGround set.
                    if (trafficState == TRAFFICSTATE.NONE && profile.LiveTaxiOut)
                    {
                        trafficState = TRAFFICSTATE.TAXI_LIVE;
                    }
                    if (trafficState == TRAFFICSTATE.TAXI_LIVE)
                    {
                        createOnGround = true;
                    }
                    // Stores this ground report so the next one can be compared with it for the
                    // parked check above.
                    nextWaypoint.Latitude = NextWaypoint.Latitude;
                    nextWaypoint.Longitude = NextWaypoint.Longitude;
                    return false;
                }
                // From here the aircraft is airborne. Whether it counts as just departed is
                // decided in order: above 15000 ft no; with a known origin, yes only within 5 nm
                // of it and below 15000 ft; with no origin, a directional runway lookup (arguments
                // 10 and 60) may supply one.
                if (ola.position.Altitude > 15000)
                {
                    createOnGround = false;
                }
                if (fromICAO != null)
                {
                    var airportInfo = profile.rwDB.GetAirport(fromICAO);
                    if (airportInfo != null)
                    {
                        var dist = GeoCalc.distanceFeet(ola.position, airportInfo.MyLocation) / Definitions.NmInFeet;
                        if (dist <= 5 && ola.position.Altitude < 15000)
                        {
                            createOnGround = true;
                        }
                        else
                        {
                            createOnGround = false;
                        }
                    }
                }
                else if (createOnGround)
                {
                    var rwInfo = profile.rwDB.GetClosestRunwayEndpointDirectional(NextWaypoint, actualHeading, 10, 60);
                    if (rwInfo != null)
                    {
                        fromICAO = rwInfo.icao;
                        fromDescription = profile.GetAirportDescriptionForIcao(fromICAO);
                    }
                }
                // More than 15 nm from the user always cancels ground creation, whatever was
                // decided above.
                var userDistance = GeoCalc.distanceFeet(ola.position, MainDialog.Instance.userPosition) / Definitions.NmInFeet;
                if (userDistance > 15)
                {
                    createOnGround = false;
                }

                if (createOnGround)
                {
                    // The flag is consumed here so this runway setup runs once per qualifying
                    // report.
                    createOnGround = false;
                    RunwayInformation oppositeRunwayEnd = null;
                    if (fromICAO != null)
                    {
                        // Picks the nearest runway endpoint of the origin whose heading lies
                        // within 60 degrees of the aircraft heading, then looks for the other end
                        // of the same runway id, recognised by a different heading.
                        var closest = profile.rwDB.GetRunwayPoints(fromICAO);
                        RunwayInformation info = null;
                        var minimumDistance = -1.0;
                        foreach (RunwayInformation endpoint in closest)
                        {
                            var td = GeoCalc.distanceFeet(endpoint.MyLocation, currentLoc);
                            if (minimumDistance < 0 || td < minimumDistance)
                            {
                                if (Math.Abs(GeoCalc.GetAngleBetween(actualHeading, endpoint.heading)) < 60)
                                {
                                    minimumDistance = td;
                                    info = endpoint;
                                }
                            }
                        }
                        if (info != null)
                        {
                            foreach (RunwayInformation endpoint in closest)
                            {
                                if (endpoint.rwid.Equals(info.rwid) && endpoint.heading != info.heading)
                                {
                                    oppositeRunwayEnd = endpoint;
                                    break;
                                }
                            }
                            var brg = GeoCalc.degreeBearing(info.MyLocation, currentLoc);
                            var diff = Math.Abs(GeoCalc.GetAngleBetween(info.heading, ola.position.Heading));
                            if (Definitions.logWaypoints)
                            {
                                profile.logIt(callsign + " closest " + info.RwId + " hdg " + ola.position.Heading + " hbr " + brg + " a " + diff);
                            }
                            // A heading more than 90 degrees away from the chosen end means the
                            // aircraft is using the runway the other way, so the two ends swap
                            // roles.
                            if (diff > 90)
                            {
                                // flipped
                                runwayPoint = oppositeRunwayEnd;
                                oppositeRunwayEnd = info;
                                if (Definitions.logWaypoints)
                                {
                                    profile.logIt(callsign + " flipped " + info.RwId);
                                }
                            }
                            else
                            {
                                runwayPoint = info;
                            }
                        }
                    }
                    if (runwayPoint == null)
                    {
                        if (Definitions.logWaypoints)
                        {
                            profile.logIt(callsign + " no rwp");
                        }
                    }
                    else
                    {
                        // A new runwayPoint always starts with zero confidence.
                        runwayConfidence = 0;
                        // check for the opposite runway end
                        if (oppositeRunwayEnd == null)
                        {
                            // any other runway point
                            var closest = profile.rwDB.GetRunwayPoints(runwayPoint.icao);
                            foreach (RunwayInformation endpoint in closest)
                            {
                                if (endpoint.rwid.Equals(runwayPoint.rwid) && endpoint.heading != runwayPoint.heading)
                                {
                                    oppositeRunwayEnd = endpoint;
                                    break;
                                }
                            }
                        }

                        // Bearing along the runway from the chosen end to the opposite end; it is
                        // only written to the log.
                        var rwpHeading = GeoCalc.degreeBearing(runwayPoint.MyLocation, oppositeRunwayEnd.MyLocation);
                        if (Definitions.logWaypoints)
                        {
                            profile.logIt(callsign + " took off from " + runwayPoint.RwId + " rwph " + rwpHeading + " state " + trafficState);
                        }
                        assignedRunway = runwayPoint.RwId;

                        // The 15 nm limit is checked again, now from the runway end rather than
                        // the aircraft.
                        userDistance = GeoCalc.distanceFeet(runwayPoint.MyLocation, MainDialog.Instance.userPosition) / Definitions.NmInFeet;
                        // The full gate-to-runway taxi is only built in live mode with live
                        // takeoff enabled, and only when the runway is within 15 nm of the user.
                        if (profile.mode == OPERATION_MODE.LIVE && profile.LiveTakeOff && userDistance < 15)
                        {
                            switchedToLive = true;
                            if (profile.LiveTaxiOut && airportMap != null)
                            {
                                // The map is reset before a new search; start and end nodes are
                                // set below.
                                airportMap.Reset(true);
                                // A gate already holding this aircraft is preferred; otherwise the
                                // closest gate to the runway point that fits the model's wingspan
                                // (aircraft.cfg feet, converted to metres) is used, away from the user and
                                // filtered by airline and cargo.
                                departureGate = MainDialog.Instance.GetGateWithAircraft(this);
                                if (departureGate == null)
                                {
                                    AiModel model = profile.aiDB != null ? profile.GetModelFromDatabase(title) : null;
                                    departureGate = airportMap.GetClosestGate(
                                        runwayPoint.MyLocation,
                                        MainDialog.Instance.userPosition,
                                        model != null ? model.wingSpan * Definitions.FeetInMeters : 0,
                                        this.airline.ICAO,
                                        true,
                                        false,
                                        this.isCargoPlane
                                    );
                                }
                                if (Definitions.logWaypoints)
                                {
                                    if (departureGate != null)
                                    {
                                        profile.logIt(callsign + " departure gate " + departureGate.StrId);
                                    }
                                    if (departureGate == null)
                                    {
                                        profile.logIt(callsign + " no departure gate found");
                                    }
                                }
                                airportMap.EndNode = departureGate;
                                Node runwayNode = airportMap.GetClosestRunwayPointOnRunway(runwayPoint.MyLocation, runwayPoint.rwid);

                                // The search runs from the runway node to the gate and the result
                                // is reversed afterwards, so taxiRoute ends up running gate to
                                // runway. The gate is marked occupied before the search and freed
                                // again if no usable route comes back.
                                if (airportMap.EndNode != null && runwayNode != null)
                                {
                                    departureGate.Occupied = true;
                                    // find runway taxiway intersect
                                    while (runwayNode.Connections.Count == 1)
                                    {
                                        runwayNode = runwayNode.Connections[0].ConnectedNode;
                                    }
                                    var brg = GeoCalc.degreeBearing(runwayNode.Point, airportMap.EndNode.Point);
                                    foreach (Edge edge in runwayNode.Connections)
                                    {
                                        if (edge.Type == (int)EdgeTypeEnum.RUNWAY)
                                        {
                                            var brg2 = GeoCalc.degreeBearing(edge.ConnectedNode.Point, airportMap.EndNode.Point);
                                            var diff = Math.Abs(GeoCalc.GetAngleBetween(brg, brg2));
                                            if (diff < 90)
                                            {
                                                runwayNode = edge.ConnectedNode;
                                                break;
                                            }
                                        }
                                    }

                                    airportMap.StartNode = runwayNode;
                                    var finder = new TaxiRouteSearcher();
                                    taxiRoute.Clear();
                                    takeoffRoute.Clear();
                                    taxiRoute = finder.GetShortestPath(airportMap);
                                    // A route needs at least two points; a single point or an
                                    // empty result frees the gate and falls back to the direct
                                    // takeoff below.
                                    if (taxiRoute.Count > 1)
                                    {
                                        taxiRoute.Reverse();
                                        // The aircraft will be created at the gate with the gate's
                                        // heading, zero speed and on ground; takeOffHeading is
                                        // kept in radians for later use.
                                        trafficState = TRAFFICSTATE.PUSHBACK_START;
                                        parkTimestamp = DateTime.Now;
                                        takeOffHeading = GeoCalc.DegreesToRadians(runwayPoint.heading);
                                        startLoc.Latitude = airportMap.EndNode.Point.Latitude;
                                        startLoc.Longitude = airportMap.EndNode.Point.Longitude;
                                        startLoc.Heading = airportMap.EndNode.Point.Heading;
                                        startLoc.Altitude = 20000;
                                        startLoc.AirSpeed = 0;
                                        startLoc.GroundSpeed = 0;
                                        startLoc.OnGround = 1;
                                        nextWaypoint = new SIMCONNECT_DATA_WAYPOINT();
                                        nextWaypoint.Latitude = startLoc.Latitude;
                                        nextWaypoint.Longitude = startLoc.Longitude;
                                        nextWaypoint.Altitude = 15000;

                                        // Every taxi point gets altitude 0 and 20 kt. Points from
                                        // the last hold-short onward (a hold-short at index 0 is
                                        // ignored) are also copied into takeoffRoute at 7 kt; the
                                        // copy is taken before the speed is raised to 20. Example:
                                        // 10 points with hold-shorts at 4 and 7 leave copies of 7,
                                        // 8 and 9 in takeoffRoute.
                                        var index = 0;
                                        for (var i = 0; i < taxiRoute.Count; i++)
                                        {
                                            var first = taxiRoute[i];
                                            first.Altitude = 0;
                                            if (first.HoldShort)
                                            {
                                                if (index > 0)
                                                {
                                                    takeoffRoute.Clear();
                                                }
                                                index = i;
                                            }
                                            if (index > 0)
                                            {
                                                first.GroundSpeed = 7;
                                                takeoffRoute.Add(first.clone());
                                            }
                                            first.GroundSpeed = 20;
                                        }
                                        // at least one point remaining
                                        if (taxiRoute.Count >= takeoffRoute.Count)
                                        {
                                            for (int i = takeoffRoute.Count; i > 0; i--)
                                            {
                                                taxiRoute.RemoveAt(taxiRoute.Count - 1); // last entry
                                            }
                                        }
                                        else if (Definitions.logWaypoints)
                                        {
                                            profile.logIt("bs route");
                                        }
                                        // If the first taxi leg points within 45 degrees of the
                                        // gate heading, the aircraft can move forward, so pushback
                                        // time is set to 0.
                                        if (taxiRoute.Count > 2)
                                        {
                                            // parked on taxiway?
                                            var fromOtherDirection = GeoCalc.degreeBearing(taxiRoute[0], taxiRoute[1]);
                                            var diff = Math.Abs(GeoCalc.GetAngleBetween(departureGate.Point.Heading, fromOtherDirection));
                                            if (diff < 45)
                                            {
                                                pushbackTimeSeconds = 0;
                                            }
                                        }
                                        // lastPoint is not included in array, stand on runway
                                        GeoLocation lastPoint = takeoffRoute.Count > 0 ? takeoffRoute[takeoffRoute.Count - 1] : taxiRoute[taxiRoute.Count - 1];
                                        var distFeet = GeoCalc.distanceFeet(runwayPoint.MyLocation, lastPoint);

                                        // The line-up point lies along the runway from its end at
                                        // 1.5 times the distance between the runway end and the
                                        // last route point; for example a point 400 ft from the
                                        // end gives a spot 600 ft down the runway.
                                        var point = GeoCalc.FindPointAtDistanceFrom(
                                            runwayPoint.MyLocation,
                                            runwayPoint.heading, distFeet*1.5 / Definitions.NmInFeet);
                                        point.Altitude = 0;
                                        point.GroundSpeed = 7;
                                        // stop 15m from start for holding short
                                        takeoffRoute.Add(point.clone());

                                        // A second point 150 ft further at 10 kt and a third 200
                                        // ft further at 30 kt start the roll.
                                        point = GeoCalc.FindPointAtDistanceFrom(point, runwayPoint.heading, 150 / Definitions.NmInFeet);
                                        point.Altitude = 0;
                                        point.GroundSpeed = 10;
                                        takeoffRoute.Add(point.clone());

                                        point = GeoCalc.FindPointAtDistanceFrom(point, runwayPoint.heading, 200 / Definitions.NmInFeet);
                                        point.Altitude = 0;
                                        point.GroundSpeed = 30;
                                        takeoffRoute.Add(point.clone());

                                        // takeoff waypoint: runwayPoint
                                        var to = GeoCalc.FindPointAtDistanceFrom(point, runwayPoint.heading, 2);
                                        to.Altitude = 15000;
                                        to.GroundSpeed = 200;

                                        takeoffRoute.Add(to);

                                        // Assigning objectId also clears every freeze flag through
                                        // the property setter.
                                        objectId = Definitions.createId;
                                        if (Definitions.logWaypoints)
                                        {
                                            profile.logIt("Route found on " + airportMap.icao + " " + taxiRoute.Count + " + " + takeoffRoute.Count);
                                        }
                                        return true;
                                    }
                                    else
                                    {
                                        taxiRoute.Clear();
                                        departureGate.Occupied = false;
                                        Console.WriteLine("No route found for " + callsign);
                                    }
                                }
                            }
                            // Without live taxi-out, or when no taxi route was found, the aircraft
                            // takes off directly from the runway.
                            {
                                // Direct takeoff: the aircraft starts 150 ft down the runway, on
                                // ground, with one waypoint 5 nm ahead at 5000 ft and 200 kt. That
                                // waypoint goes straight into realWorldRoute, bypassing the turn
                                // filter in AppendRealWorldRoute.
                                Console.WriteLine("Direct takeoff for " + callsign);
                                trafficState = TRAFFICSTATE.TAKEOFF_ROLL;
                                startLoc.Latitude = runwayPoint.latitude;
                                startLoc.Longitude = runwayPoint.longitude;
                                startLoc.Heading = runwayPoint.heading;
                                takeOffHeading = GeoCalc.DegreesToRadians(runwayPoint.heading);
                                startLoc = GeoCalc.FindPointAtDistanceFrom(startLoc, runwayPoint.heading, 150 / Definitions.NmInFeet);
                                startLoc.Altitude = 20000;
                                startLoc.OnGround = 1;
                                var nextLoc = GeoCalc.FindPointAtDistanceFrom(startLoc, startLoc.Heading, 5);
                                nextWaypoint = new SIMCONNECT_DATA_WAYPOINT();
                                nextWaypoint.Flags = (uint)SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED + (uint)SIMCONNECT_WAYPOINT_FLAGS.COMPUTE_VERTICAL_SPEED;
                                nextWaypoint.Latitude = nextLoc.Latitude;
                                nextWaypoint.Longitude = nextLoc.Longitude;
                                nextWaypoint.Altitude = 5000;
                                nextWaypoint.ktsSpeed = 200;
                                realWorldRoute.Add(nextWaypoint);
                            }

                            // These lines run after the direct takeoff and always return true once
                            // the runway setup was entered in live takeoff mode.
                            objectId = Definitions.createId;
                            newData = true;
                            lastUpdate = DateTime.Now;
                            nextWaypointSet = DateTime.Now;
                            return true;
                        }
                    }
                }
            }
            if (Definitions.logWaypoints)
            {
                profile.logIt(callsign + " add wp " + nextWaypoint.Latitude + " - " + NextWaypoint.Latitude);
            }
            // Bearing from the previously sent waypoint to the new report, used below when
            // searching runway endpoints during live taxi.
            waypointHeading = GeoCalc.degreeBearing(new GeoLocation(nextWaypoint.Latitude, nextWaypoint.Longitude), NextWaypoint);
            // update last waypoint and calc vertical speed
            lastWaypoint.Altitude = nextWaypoint.Altitude;
            lastWaypoint.Flags = nextWaypoint.Flags;
            lastWaypoint.ktsSpeed = nextWaypoint.ktsSpeed;
            lastWaypoint.Latitude = nextWaypoint.Latitude;
            lastWaypoint.Longitude = nextWaypoint.Longitude;
            lastWaypoint.percentThrottle = nextWaypoint.percentThrottle;
            // A latitude of exactly 0 is taken as no earlier waypoint, which skips the state logic
            // on the very first report.
            if (lastWaypoint.Latitude != 0)
            {
                var t = new TimeSpan(DateTime.Now.Ticks - nextWaypointSet.Ticks);
                var timeElapsed = t.TotalSeconds;
                if (timeElapsed > 0)
                {
                    // Feet per minute since lastWaypoint was stored. For example, a climb from
                    // 3000 to 4000 ft over 30 s gives 1000 / 30 * 60 = 2000 fpm.
                    verticalSpeed = (NextWaypoint.Altitude - lastWaypoint.Altitude) / timeElapsed * 60;
                }

                // Before creation the start location trails one report behind, at the previous
                // waypoint. Its heading comes from the report, or from the bearing towards the new
                // report when the reported heading is 0.
                if (objectId == 0)
                {
                    startLoc = LastWaypoint.clone();
                    startLoc.Heading = ola.position.Heading;
                    if (startLoc.Heading == 0)
                    {
                        startLoc.Heading = GeoCalc.degreeBearing(startLoc, NextWaypoint);
                    }
                    if (heading == -1)
                    {
                        heading = Convert.ToInt32(GeoCalc.degreeBearing(startLoc, NextWaypoint));
                        altitude = startLoc.Altitude;
                    }
                }
                // First classification: under 300 fpm climb or descent counts as level; level
                // within 20 nm of the user with altitude 0 or under 40 kt is TAXI_LIVE, otherwise
                // ENROUTE. Non-level flight is TAKEOFF when climbing and LANDING when descending.
                // Example: 1200 fpm gives TAKEOFF.
                if (trafficState == TRAFFICSTATE.NONE)
                {
                    // decide whether state is en route or takeoff
                    if (Math.Abs(NextWaypoint.VerticalSpeed) < 300)
                    {
                        // cruising or on ground
                        var distanceToUser = GeoCalc.distanceFeet(startLoc, MainDialog.Instance.userPosition) / Definitions.NmInFeet;
                        if (distanceToUser < 20 &&
                            (NextWaypoint.Altitude == 0 || NextWaypoint.GroundSpeed < 40))
                        {
                            trafficState = TRAFFICSTATE.TAXI_LIVE;
                        }
                        else
                        {
                            trafficState = TRAFFICSTATE.ENROUTE;
                        }
                    }
                    else
                    {
                        if (NextWaypoint.VerticalSpeed > 0)
                        {
                            trafficState = TRAFFICSTATE.TAKEOFF;
                        }
                        else
                        {
                            trafficState = TRAFFICSTATE.LANDING;
                        }
                    }
                    if (Definitions.logWaypoints)
                    {
                        profile.logIt(callsign + ": " + NextWaypoint.Altitude + ", " + NextWaypoint.VerticalSpeed + " -> " + trafficState);
                    }
                }
                else
                {
                    startLoc.Heading = GeoCalc.degreeBearing(startLoc, NextWaypoint);
                    // is the aircraft departing from ground?
                    if (trafficState == TRAFFICSTATE.TAXI_LIVE)
                    {
                        CreateTimestamp = DateTime.Now;
                        var WpPt = new GeoLocation(NextWaypoint.Latitude, NextWaypoint.Longitude);
                        WpPt.Heading = waypointHeading;
                        var closest = profile.rwDB.GetClosestRunwayEndpoint(WpPt, 2);
                        if (closest != null)
                        {
                            var straightDist = GeoCalc.distanceFeet(NextWaypoint, closest.MyLocation);
                            if (runwayPoint == null)
                            {
                                minRwpDist = straightDist;
                                minHedDiff = 180;
                                runwayPoint = closest;
                            }
                            else
                            {
                                var hedTrue = GeoCalc.degreeBearing(LastWaypoint, NextWaypoint);
                                var hedDiff = GeoCalc.GetAngleBetween360(runwayPoint.heading, hedTrue);
                                if ((hedDiff == minHedDiff && straightDist < minRwpDist) || hedDiff < minHedDiff)
                                {
                                    minRwpDist = straightDist;
                                    minHedDiff = hedDiff;
                                    runwayPoint = closest;
                                    runwayConfidence = 0;
                                }
                            }
                        }
                        // Climbing past 500 ft above 40 kt ends the taxi and switches to TAKEOFF
                        // with lights on.
                        if (NextWaypoint.Altitude > 500 && NextWaypoint.GroundSpeed > 40)
                        {
                            if (Definitions.logCreates)
                            {
                                profile.logIt(callsign + " take off " + NextWaypoint.Altitude + " " + NextWaypoint.GroundSpeed);
                            }
                            trafficState = TRAFFICSTATE.TAKEOFF;
                            lightsOn = true;
                            // start virtual airplane here if present
                            if (profile.LiveTakeOff && currentLoc != null)
                            {
                                var wprwHeading = GeoCalc.degreeBearing(currentLoc, NextWaypoint);
                                // Without a runway end, or when the climb track is more than 45
                                // degrees off it, the aircraft is created in the air at the
                                // reported point instead of on the runway.
                                if (runwayPoint == null || Math.Abs(GeoCalc.GetAngleBetween(runwayPoint.heading, wprwHeading)) > 45)
                                {
                                    if (Definitions.logCreates)
                                    {
                                        if (runwayPoint == null)
                                        {
                                            profile.logIt(callsign + " no runway point");
                                        }
                                        else
                                        {
                                            profile.logIt(callsign + " missed runway point " + runwayPoint.heading + " " + wprwHeading);
                                        }
                                    }
                                    startLoc.Latitude = NextWaypoint.Latitude;
                                    startLoc.Longitude = NextWaypoint.Longitude;
                                    startLoc.Heading = wprwHeading;
                                    startLoc.Altitude = NextWaypoint.Altitude;
                                    startLoc.AirSpeed = NextWaypoint.AirSpeed;
                                    startLoc.OnGround = 0;
                                }
                                else
                                {
                                    if (Definitions.logCreates)
                                    {
                                        profile.logIt(callsign + " runway point set " + runwayPoint.heading + " " + wprwHeading);
                                    }

                                    // check for landing AI on the runway
                                    bool createNow = true;
                                    // Another aircraft landing, touching down or taxiing in within
                                    // 6000 ft of the runway end and lined up with it (bearing
                                    // within 10 degrees of either runway direction) also forces an
                                    // airborne start.
                                    foreach (AiAircraft trfAi in MainDialog.Instance.aiHandler.liveAI)
                                    {
                                        // they are aligned to real
                                        if (trfAi.objectId != objectId)
                                        {
                                            if (trfAi.trafficState == TRAFFICSTATE.LANDING ||
                                                trfAi.trafficState == TRAFFICSTATE.TOUCHDOWN_SET ||
                                                                                            trfAi.trafficState == TRAFFICSTATE.TAXI_IN)
                                            {
                                                // only when closer than 6000 feet aka 2000m
                                                if (GeoCalc.distanceFeet(runwayPoint.MyLocation, trfAi.currentLoc) < 6000)
                                                {
                                                    var brg = GeoCalc.degreeBearing(runwayPoint.MyLocation, trfAi.currentLoc);
                                                    // only when other traffic is AHEAD
                                                    // and coming from instead of moving away
                                                    var diff = Math.Abs(GeoCalc.GetAngleBetween(runwayPoint.heading, brg));
                                                    if (diff < 10 || diff > 170)
                                                    {
                                                        startLoc.Latitude = NextWaypoint.Latitude;
                                                        startLoc.Longitude = NextWaypoint.Longitude;
                                                        startLoc.Heading = wprwHeading;
                                                        startLoc.Altitude = NextWaypoint.Altitude;
                                                        startLoc.AirSpeed = NextWaypoint.AirSpeed;
                                                        startLoc.OnGround = 0;
                                                        createNow = false;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Otherwise the aircraft starts 150 ft down the runway on
                                    // ground, and the report is moved to a point 5 nm ahead at
                                    // 5000 ft and 200 kt so the waypoint built below leads along
                                    // the runway.
                                    if (createNow)
                                    {
                                        startLoc.Latitude = runwayPoint.latitude;
                                        startLoc.Longitude = runwayPoint.longitude;
                                        startLoc.Heading = runwayPoint.heading;
                                        startLoc = GeoCalc.FindPointAtDistanceFrom(startLoc, runwayPoint.heading, 150 / Definitions.NmInFeet);
                                        startLoc.Altitude = 5000;
                                        startLoc.OnGround = 1;
                                        var nextLoc = GeoCalc.FindPointAtDistanceFrom(startLoc, startLoc.Heading, 5);
                                        NextWaypoint.Latitude = nextLoc.Latitude;
                                        NextWaypoint.Longitude = nextLoc.Longitude;
                                        NextWaypoint.AirSpeed = 200;
                                        NextWaypoint.Altitude = 5000;
                                        NextWaypoint.OnGround = 0; // needed for calculations
                                    }
                                }
                            }
                        }
                    }
                    if (currentLoc != null)
                    {
                        // An en-route aircraft below 5000 ft AGL that descends faster than 500
                        // fpm, by the computed or the reported rate, is switched to LANDING.
                        if (trafficState == TRAFFICSTATE.ENROUTE && currentLoc.AltAGL < 5000)
                        {
                            if (verticalSpeed < -500 || NextWaypoint.VerticalSpeed < -500)
                            {
                                trafficState = TRAFFICSTATE.LANDING;
                                if (Definitions.logCreates)
                                {
                                    profile.logIt(callsign + " LANDING");
                                }
                            }
                        }
                        if (trafficState == TRAFFICSTATE.LANDING && ola.position.Altitude < 17000)
                        {
                            if (Definitions.logCreates)
                            {
                                profile.logIt(callsign + " check rwp");
                            }
                            // Runway search for landing: only endpoints at the destination are
                            // used, or any if no destination is known; a missing destination is
                            // filled from the found endpoint.
                            var wpinf = profile.rwDB.GetClosestRunwayEndpointDirectional(NextWaypoint, actualHeading, 10, 5);
                            if (wpinf != null)
                            {
                                if (toICAO == null || toICAO.Equals(wpinf.icao))
                                {
                                    if (Definitions.logCreates)
                                    {
                                        profile.logIt(callsign + " rw found " + wpinf.RwId);
                                    }
                                    if (toICAO == null || toICAO.Length == 0)
                                    {
                                        this.toICAO = wpinf.icao;
                                        this.toDescription = profile.GetAirportDescriptionForIcao(toICAO);
                                    }
                                    var straightDist = GeoCalc.distanceFeet(NextWaypoint, wpinf.MyLocation);
                                    // Candidates closer than a rough stopping distance are
                                    // ignored. Example: 2500 ft AGL gives a factor of 1, so at 180
                                    // kt the limit is 180/60*1 = 3 nm, expressed in feet.
                                    var gsmod = currentLoc.AltAGL / 2500;
                                    var brakingDist = currentLoc.AirSpeed / 60 * gsmod * Definitions.NmInFeet;
                                    if (straightDist > brakingDist)
                                    {
                                        if (minRwpDist < 0 || runwayPoint == null)
                                        {
                                            minRwpDist = straightDist;
                                            if (runwayPoint == null || runwayConfidence < 2)
                                            {
                                                runwayPoint = wpinf;
                                                runwayConfidence = 0;
                                            }
                                        }
                                        else
                                        {
                                            // A different endpoint takes over only if the aircraft
                                            // heading points more directly at it than at the
                                            // current one, and only while runwayConfidence is
                                            // below 2.
                                            if (wpinf.latitude != runwayPoint.latitude || wpinf.longitude != runwayPoint.longitude)
                                            {
                                                // check aiming to prevent taxi traffic on approach
                                                var brg1 = GeoCalc.degreeBearing(NextWaypoint, wpinf.MyLocation);
                                                var brg2 = Math.Abs(GeoCalc.GetAngleBetween(currentLoc.Heading, brg1));
                                                brg1 = GeoCalc.degreeBearing(NextWaypoint, runwayPoint.MyLocation);
                                                var brg3 = Math.Abs(GeoCalc.GetAngleBetween(currentLoc.Heading, brg1));
                                                if (brg2 < brg3)
                                                {
                                                    minRwpDist = straightDist;
                                                    if (runwayPoint == null || runwayConfidence < 2)
                                                    {
                                                        runwayPoint = wpinf;
                                                        runwayConfidence = 0;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (runwayPoint != null)
                                    {
                                        assignedRunway = runwayPoint.RwId;
                                    }
                                }
                                else
                                {
                                    if (Definitions.logCreates)
                                    {
                                        profile.logIt(callsign + " no rwp");
                                    }
                                }
                            }
                            else
                            {
                                if (Definitions.logCreates)
                                {
                                    profile.logIt(callsign + " no rwp");
                                }
                            }
                        }
                    }
                }
            }
            if (Definitions.logCreates && trafficState == TRAFFICSTATE.LANDING && currentLoc != null)
            {
                profile.logIt("|" + callsign + "|curalt|" + Math.Round(currentLoc.Altitude) + "|wpalt|"
                    + Math.Round(NextWaypoint.Altitude) + "|altagl|" + Math.Round(currentLoc.AltAGL));
            }
            // The requested speed scales the reported ground speed by the current
            // airspeed-to-ground-speed ratio; for example 250 kt airspeed at 280 kt ground speed
            // and a new ground speed of 300 give about 268 kt.
            var wpSpeed = NextWaypoint.AirSpeed;
            if (currentLoc != null && currentLoc.GroundSpeed != 0 && currentLoc.AirSpeed != 0 && NextWaypoint.GroundSpeed != 0)
            {
                wpSpeed = (currentLoc.AirSpeed / currentLoc.GroundSpeed) * NextWaypoint.GroundSpeed;
            }
            nextWaypoint = new SIMCONNECT_DATA_WAYPOINT();
            nextWaypoint.Flags = (uint)SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED + (uint)SIMCONNECT_WAYPOINT_FLAGS.COMPUTE_VERTICAL_SPEED;
            nextWaypoint.Latitude = NextWaypoint.Latitude;
            nextWaypoint.Longitude = NextWaypoint.Longitude;
            nextWaypoint.Altitude = Math.Round(NextWaypoint.Altitude, 0);
            // Speeds of 10 kt or less are replaced by the previous waypoint's speed, so stopped or
            // missing speeds do not reach the simulator.
            nextWaypoint.ktsSpeed = wpSpeed > 10 ? wpSpeed : lastWaypoint.ktsSpeed;

            // A waypoint rejected by the turn filter is not sent, and newData stays as it was.
            if (!AppendRealWorldRoute(nextWaypoint))
            {
                return false;
            }
            newData = true;
            nextWaypointSet = DateTime.Now;
            return true;
        }

        /// <summary>
        /// Appends the current position and keeps at most GeRouteTimelength minutes of history; for
        /// example 5 minutes at a 10 s clock allows 30 entries. At most one old entry is dropped
        /// per call.
        /// </summary>
        public void AppendCurrentRoute()
        {
            if (this.currentLoc != null)
            {
                this.currentRoute.Add(this.currentLoc.clone());
            }
            if (this.currentRoute.Count > profile.GeRouteTimelength * 60 / profile.MainRefreshClock)
            {
                this.currentRoute.RemoveAt(0);
            }
        }

        /// <summary>
        /// Rejects a waypoint only when at least two waypoints exist and it is above 150 kt; for
        /// example a track of 10 degrees followed by one of 120 degrees turns 110 degrees and is
        /// refused. Returns whether the waypoint was added.
        /// </summary>
        public bool AppendRealWorldRoute(SIMCONNECT_DATA_WAYPOINT newWp)
        {
            var rwSize = realWorldRoute.Count;
            if (rwSize >= 2)
            {
                // drop waypoints that would cause a turn more than 90 degrees
                var lastLast = new GeoLocation(realWorldRoute[rwSize - 2].Latitude, realWorldRoute[rwSize - 2].Longitude);
                var last = new GeoLocation(realWorldRoute[rwSize - 1].Latitude, realWorldRoute[rwSize - 1].Longitude);
                var newest = new GeoLocation(newWp.Latitude, newWp.Longitude);
                var c1 = GeoCalc.degreeBearing(lastLast, last);
                var c2 = GeoCalc.degreeBearing(last, newest);
                if (newWp.ktsSpeed > 150 && Math.Abs(GeoCalc.GetAngleBetween(c1, c2)) > 90)
                {
                    // ignore
                    return false;
                }
            }
            this.realWorldRoute.Add(newWp);
            return true;
        }

        public void AddTouchDown(RunwayInformation wpinf, double rndTdFactor)
        {
            // Called at most once per approach: a touchdown already prepared or set is left alone.
            if (this.trafficState == TRAFFICSTATE.TOUCHDOWN_SET || this.trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED)
            {
                return;
            }
            trafficState = TRAFFICSTATE.TOUCHDOWN_PREPARED;
            lastWaypoint = nextWaypoint;
            landOnIcao = wpinf.icao;
            runwayPoint = wpinf;
            this.toICAO = wpinf.icao;
            this.toDescription = profile.GetAirportDescriptionForIcao(this.toICAO);
            // The touchdown point lies along the runway from its end at length times rndTdFactor;
            // for example a 10000 ft runway and a factor of 0.15 give 1500 ft past the end.
            var tdLoc = GeoCalc.FindPointAtDistanceFrom(wpinf.MyLocation, wpinf.heading, wpinf.length * rndTdFactor / Definitions.NmInFeet);
            nextWaypoint = new SIMCONNECT_DATA_WAYPOINT();
            nextWaypoint.Flags = (uint)SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND
                + (uint)SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL
                + (uint)SIMCONNECT_WAYPOINT_FLAGS.COMPUTE_VERTICAL_SPEED
                + (uint)SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED;
            nextWaypoint.Latitude = tdLoc.Latitude;
            nextWaypoint.Longitude = tdLoc.Longitude;
            nextWaypoint.Altitude = 0;
            // The touchdown waypoint is on ground with altitude 0 as height above ground, at no
            // less than 165 kt.
            nextWaypoint.ktsSpeed = currentLoc.AirSpeed > 165 ? currentLoc.AirSpeed : 165;
            var tdistance = GeoCalc.distanceFeet(currentLoc, tdLoc) / Definitions.NmInFeet;
            if (Definitions.logWaypoints)
            {
                profile.logIt("TD set: " + wpinf.RwId + " " + wpinf.heading + " " + tdistance + " " + nextWaypoint.ktsSpeed);
            }
            // newData is cleared and obsoleteCount reset after the touchdown waypoint replaces
            // nextWaypoint.
            newData = false;
            obsoleteCount = 0;
        }

        public void addToView(AmxDataGridView dgview, GeoLocation refPos, GeoLocation aiPos, char mode)
        {
            // Nothing is shown while the main dialog is suspended.
            if (MainDialog.Instance.suspended)
            {
                return;
            }
            var currentTime = DateTime.Now;
            var t = new TimeSpan(currentTime.Ticks - lastViewUpdate.Ticks);
            // Updates are spaced by a random 500 to 999 ms (Random.Next excludes the upper bound),
            // so many aircraft do not all redraw on the same tick.
            if (t.TotalMilliseconds < this.updateMS)
            {
                return;
            }
            this.lastViewUpdate = DateTime.Now;
            this.updateMS = rnd.Next(500, 1000); // 0.5-1s
            // Bearing and distance are measured from the reference position, normally the user, to
            // the aircraft; a heading of 360 or more is folded back by one turn.
            var calcHeading = GeoCalc.degreeBearing(refPos, aiPos);
            if (this.currentLoc == null)
            {
                this.currentLoc = aiPos.clone();
            }
            this.bearing = Convert.ToInt32(calcHeading);
            this.heading = Convert.ToInt32(aiPos.Heading);
            if (heading >= 360)
            {
                heading -= 360;
            }
            this.altitude = aiPos.Altitude;
            this.distance = GeoCalc.distanceFeet(refPos, aiPos);
            this.latitude = aiPos.Latitude;
            this.longitude = aiPos.Longitude;

            DataGridViewRow foundRow = null;
            // Rows are matched on column 0 holding the object id; the first matching row is
            // updated, otherwise a new row is added.
            foreach (DataGridViewRow row in dgview.Rows)
            {
                if (row.Cells[0].Value.Equals(_objectId))
                {
                    foundRow = row;
                    break;
                }
            }
            if (foundRow == null)
            {
                DataGridViewRow newRow = new DataGridViewRow();
                newRow.CreateCells(dgview);
                newRow.Cells[0].Value = _objectId;
                newRow.Cells[1].Value = callsign;
                // The tooltip shows the live traffic state in live mode and the simulator's AI
                // state text otherwise, followed by the assigned runway.
                newRow.Cells[1].ToolTipText = (this.mode == OPERATION_MODE.LIVE ? trafficState.ToString() : aiTrafficState) + " " + assignedRunway;
                newRow.Cells[2].Value = DisplayedType();
                newRow.Cells[2].ToolTipText = title ?? "";
                newRow.Cells[3].Value = airline != null ? airline.Name : "";
                setAirportInfo(newRow.Cells[4], fromICAO, fromDescription);
                setAirportInfo(newRow.Cells[5], toICAO, toDescription);
                newRow.Cells[6].Value = new BearingHeading(calcHeading, heading);
                newRow.Cells[7].Value = new Distance(distance);
                newRow.Cells[8].Value = new Altitude(aiPos.Altitude);
                // Rows of aircraft using a default model are drawn in dark blue.
                if (isDefaultModel)
                {
                    foreach (DataGridViewCell cell in newRow.Cells)
                    {
                        cell.Style.ForeColor = Color.DarkBlue;
                    }
                }
                dgview.Rows.Add(newRow);
            }
            else
            {
                foundRow.Cells[1].Value = callsign + (Definitions.logRoutes ? " (" + mode.ToString() + ")" : "");
                // Existing rows add the operation mode to the callsign when route logging is on,
                // and show the arrival gate instead of the runway while taxiing in.
                foundRow.Cells[1].ToolTipText = (this.mode == OPERATION_MODE.LIVE ? trafficState.ToString() : aiTrafficState) + " " + (this.trafficState == TRAFFICSTATE.TAXI_IN && arrivalGate != null ? arrivalGate.StrId : assignedRunway);
                foundRow.Cells[2].Value = DisplayedType();
                foundRow.Cells[2].ToolTipText = title ?? "";
                foundRow.Cells[3].Value = airline != null ? airline.Name : "";
                setAirportInfo(foundRow.Cells[4], fromICAO, fromDescription);
                setAirportInfo(foundRow.Cells[5], toICAO, toDescription);
                foundRow.Cells[6].Value = new BearingHeading(calcHeading, heading);
                foundRow.Cells[7].Value = new Distance(distance);
                foundRow.Cells[8].Value = new Altitude(aiPos.Altitude);
                if (isDefaultModel)
                {
                    foreach (DataGridViewCell cell in foundRow.Cells)
                    {
                        cell.Style.ForeColor = Color.DarkBlue;
                    }
                }
            }
        }

        /// <summary>
        /// Shows "???" when no airport code is known; a non-empty description is shown with the
        /// code as tooltip, otherwise the bare code.
        /// </summary>
        private void setAirportInfo(DataGridViewCell cell, string icaoStr, string apDescription)
        {
            if (icaoStr == null)
            {
                cell.Value = "???";
            }
            else
            {
                if (apDescription != null && apDescription.Length > 0)
                {
                    cell.Value = apDescription;
                    cell.ToolTipText = icaoStr;
                }
                else
                {
                    cell.Value = icaoStr;
                }
            }
        }

        /// <summary>
        /// Builds a fresh GeoLocation from the lastWaypoint struct on every read, carrying its
        /// requested speed as AirSpeed.
        /// </summary>
        public GeoLocation LastWaypoint
        {
            get
            {
                return new GeoLocation(lastWaypoint.Latitude, lastWaypoint.Longitude, lastWaypoint.Altitude)
                {
                    AirSpeed = lastWaypoint.ktsSpeed
                };
            }
        }

        public bool RouteByRouteFinder { get; internal set; }

        public void removeFromView(AmxDataGridView dgview)
        {
            // Removes only the first row whose column 0 matches the current object id.
            foreach (DataGridViewRow row in dgview.Rows)
            {
                if (row.Cells[0].Value.Equals(_objectId))
                {
                    dgview.Rows.Remove(row);
                    return;
                }
            }
        }

        private string make2Digits(int val)
        {
            string result = "" + val;
            if (val < 10)
            {
                result = "0" + result;
            }
            return result;
        }

        /// <summary>
        /// Writing the id always clears all four freeze flags, whether the id is new or the same.
        /// </summary>
        public uint objectId {
            get
            {
                return _objectId;
            }
            set
            {
                _objectId = value;
                this.isFrozen = false;
                this.isLatLonFrozen = false;
                this.isAltFrozen = false;
                this.isAttFrozen = false;
            }
        }

        public MainDialog.DATA_REQUESTS boundDataRequest()
        {
            // Example: an offset of 3 gives the request three places past baseDataRequest.
            if (dataRequestOffset == -1)
            {
                return MainDialog.DATA_REQUESTS.NO_REQUEST;
            }
            return (MainDialog.DATA_REQUESTS)((int) baseDataRequest + dataRequestOffset);
        }

        public void ClearAttachments(SimConnect simconnect)
        {
            // Removes every ground object and then the single attached object, if any, and leaves
            // both cleared.
            foreach (uint id in groundObjects)
            {
                simconnect.AIRemoveObject(id, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            }
            groundObjects.Clear();
            if (attachedObjectId != 0)
            {
                simconnect.AIRemoveObject(attachedObjectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            }
            attachedObjectId = 0;
        }

        /// <summary>
        /// Identity is the transponder code icao24 alone, so two instances for the same code
        /// compare equal and share a hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is AiAircraft aircraft &&
                   icao24.Equals(aircraft.icao24);
        }

        public override int GetHashCode()
        {
            return icao24.GetHashCode();
        }

        /// <summary>
        /// Spawns a non-ATC chaser model at the user's position, raised by altAdjust, with the
        /// user's heading and zero speed, and remembers the create request id.
        /// </summary>
        public void CreateChaser(SimConnect simconnect, GeoLocation userPosition, MainDialog.DATA_REQUESTS createRequest, double altAdjust)
        {
            SIMCONNECT_DATA_INITPOSITION chaserInitPos;
            chaserInitPos.Altitude = userPosition.Altitude + altAdjust;
            chaserInitPos.Latitude = userPosition.Latitude;
            chaserInitPos.Longitude = userPosition.Longitude;
            chaserInitPos.Pitch = 0;
            chaserInitPos.Bank = 0;
            chaserInitPos.Heading = userPosition.Heading;
            chaserInitPos.OnGround = 0;
            chaserInitPos.Airspeed = 0;
            simconnect.AICreateNonATCAircraft(Definitions.defaultChaserModel,
                callsign, chaserInitPos, createRequest);
            chaserCreateRequest = createRequest;
        }

        /// <summary>
        /// Returns the queued waypoints as plain positions, dropping speeds and flags.
        /// </summary>
        public List<GeoLocation> GetRealWorldRoute()
        {
            var result = new List<GeoLocation>();
            foreach (SIMCONNECT_DATA_WAYPOINT wp in this.realWorldRoute)
            {
                result.Add(new GeoLocation(wp.Latitude, wp.Longitude, wp.Altitude));
            }
            return result;
        }

        public void AttachEngineEffects(SimConnect simconnect)
        {
            if (engineEffectsEdit)
            {
                return;
            }
            if (effectsAdjust == null)
            {
                effectsAdjust = profile.GetEngEffectAdjust(this.title);
            }
            // The marker goes in before the engine type is checked, so aircraft that are not jets
            // are also marked and not tried again.
            if (engineEffects.Count == 0)
            {
                engineEffects.Add(99999); // block other attachments
                if (engineType != (long)EngineType.JET)
                {
                    return;
                }
                // Jets get an engine start event, then one one-time position request per engine,
                // using consecutive definition ids from ENG_POS_1; two engines use ENG_POS_1 and
                // the one after it.
                simconnect.TransmitClientEvent(
                    objectId,
                    MainDialog.EVENTS.ENGINE_START,
                    1, // 1 = running
                    MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS,
                    SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                var defToUse = MainDialog.DEFINITIONS.ENG_POS_1;
                for (var i = 0; i < numberOfEngines; i++)
                {
                    simconnect.RequestDataOnSimObject(
                        MainDialog.DATA_REQUESTS.GET_ENGINE_POS,
                        defToUse++,
                        objectId,
                        SIMCONNECT_PERIOD.ONCE,
                        SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT,
                        0, 0, 0);
                }
            }
        }

        public void RemoveEngineEffects(SimConnect simconnect)
        {
            if (engineEffectsEdit)
            {
                return;
            }
            // The effect objects leave the simulator; 99999 only blocks attachment.
            foreach (uint effectId in this.engineEffects)
            {
                if (effectId != 99999)
                {
                    simconnect.AIRemoveObject(effectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                }
            }
            // Clearing the list removes the marker as well, so AttachEngineEffects can run again.
            this.engineEffects.Clear();
        }
    }
}
