/*
 * Creates, tracks and steers AI aircraft in the simulator through SimConnect. Each aircraft is
 * created by one of several paths: a live non-ATC object driven by waypoints, a SimAI aircraft
 * with an IFR flight plan, a parked object, or offline traffic with generated routes. Every path
 * puts the aircraft on MainDialog's createSimObjectFIFO just before its create call, and the
 * binding methods (createWaypointsForAi, assignIdToAi, SwitchToLiveAi, SwitchToSimAi,
 * HandleCreateError) take the oldest entry when a result arrives, so requests and results pair up
 * in order. A 250 ms timer drains the route-result queue and turns finished plans into enroute
 * creations or plan updates. Bound aircraft sit in liveAI, staticAircraft or offlineTraffic; these
 * lists also decide which data-request slots are free and what the removal methods stop and
 * release.
 */
using System;
using System.Collections.Generic;
using Microsoft.FlightSimulator.SimConnect;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using BellaRia.Database;

namespace BellaRia
{
    /// <summary>
    /// One instance owns the SimConnect handle, the aircraft lists and the route timer; most
    /// methods also read or write MainDialog.Instance, so that singleton has to exist while this
    /// object is used.
    /// </summary>
    public class AiHandler
    {
        /// <summary>
        /// Every create, remove, data-request and waypoint call in this class goes through this
        /// handle.
        /// </summary>
        public SimConnect simconnect;

        public List<MainDialog.DATA_REQUESTS> createRequestsInUse;

        private Definitions profile;
        /// <summary>
        /// A Windows Forms timer, so its ticks run on the thread that owns the message loop and
        /// never overlap one another.
        /// </summary>
        private Timer routeFinderTimer;
        /// <summary>
        /// Read at the start of each timer tick; once it is true, the next tick stops the timer and
        /// leaves any queued route results untouched.
        /// </summary>
        public bool _StopMe;
        private MapFactory mapFactory;
        private TaxiRouteSearcher taxiRoutSearcher;

        /// <summary>
        /// Aircraft bound to a simulator object by the live and SimAI paths. Only this list counts
        /// against max_AI in GetNewAiAircraft, and only this list is checked for collisions when
        /// native data slots are handed out.
        /// </summary>
        public List<AiAircraft> liveAI = new List<AiAircraft>();
        /// <summary>
        /// Aircraft moved here by MakeAiStatic. createWaypointsForAi removes an entry when a new
        /// aircraft is created within 50 ft of it.
        /// </summary>
        public List<AiAircraft> staticAircraft = new List<AiAircraft>();
        /// <summary>
        /// Keyed by icao24. This class only removes entries, once a creation for that icao24
        /// succeeds in createWaypointsForAi or assignIdToAi.
        /// </summary>
        public Dictionary<String, int> UnableToCreate = new Dictionary<String, int>();
        /// <summary>
        /// Offline traffic. Its entries decide which OFFLINE_AI and FSX_HELO data slots are taken,
        /// and the ActiveAircraft count includes the ones that are landing or enroute.
        /// </summary>
        public List<AiAircraft> offlineTraffic = new List<AiAircraft>();
        private Random rnd = new Random();
        public static int AI_REC_WP = 0;
        public static int AI_REC_WP_PARK = 1;
        /// <summary>
        /// Static and public, so it applies to every handler. It caps only liveAI.Count; static and
        /// offline aircraft are not counted.
        /// </summary>
        public static int max_AI = 100;

        /// <summary>
        /// Taxi maps cached by ICAO for the life of this handler. GetAirportMap fills it on first
        /// use.
        /// </summary>
        private Dictionary<string, Map> airportMaps = new Dictionary<string, Map>();

        // constructor
        public AiHandler(SimConnect simconnect)
        {
            this.simconnect = simconnect;
            profile = Definitions.Instance;
            // The timer starts right away in the constructor. Every tick reads
            // MainDialog.Instance._RouteResultQueue, so MainDialog.Instance must exist by the
            // first tick, 250 ms later.
            routeFinderTimer = new Timer();
            routeFinderTimer.Interval = 250;
            routeFinderTimer.Tick += new EventHandler(RouteFinderTimer_Tick);
            routeFinderTimer.Start();
            taxiRoutSearcher = new TaxiRouteSearcher();
            mapFactory = new MapFactory();
        }

        /// <summary>
        /// Live aircraft plus the offline aircraft that are airborne (LANDING or ENROUTE). For
        /// example, 10 live and 3 offline aircraft, 2 of them enroute, give 12. Static aircraft and
        /// parked or taxiing offline aircraft are left out.
        /// </summary>
        public int ActiveAircraft
        {
            get
            {
                int ofCount = 0;
                foreach (AiAircraft ofAc in offlineTraffic)
                {
                    if (ofAc.trafficState == TRAFFICSTATE.LANDING || ofAc.trafficState == TRAFFICSTATE.ENROUTE)
                    {
                        ofCount++;
                    }
                }
                return liveAI.Count + ofCount;
            }
        }

        /// <summary>
        /// Returns null once liveAI holds max_AI aircraft or more; callers must check for it.
        /// </summary>
        public AiAircraft GetNewAiAircraft(int mode, GeoLocation startLocation, string callsign, string icao24, string type, 
            AirlineCode airline, string flightnumber, string tailnumber)
        {
            // The limit counts only liveAI, so at 100 live aircraft no new one is built even when
            // few offline aircraft exist.
            if (liveAI.Count >= max_AI)
            {
                return null;
            }
            // The record starts in AI_REC_WP mode with no fourth constructor argument. airline
            // must not be null, because its ICAO is copied into atcAirline here.
            return new AiAircraft(callsign, icao24, AI_REC_WP, null, startLocation)
            {
                airline = airline,
                atcAirline = airline.ICAO,
                flightnumber = flightnumber,
                displayedType = type,
                tailnumber = tailnumber,
                obsoleteCount = 0
            };
        }

        /// <summary>
        /// Chooses the creation path. A PARKED aircraft is handled first in every mode. Then LIVE
        /// mode goes to dispatchLive, and SIMAI mode or an OPENSKY data source goes to
        /// dispatchWithFlightPlan. Any other case splits on the reported state: above 10000 ft and
        /// faster than 100 (e.g. 12000 ft at 250) it flies live, otherwise (e.g. 8000 ft or 90) it
        /// gets a flight plan. The return value reports whether a creation or a route request was
        /// issued.
        /// </summary>
        public bool dispatchAiAircraft(AiAircraft newAc)
        {
            if (Definitions.logCreates) profile.logIt("this.aiHandler.dispatchAiAircraft");

            if (newAc.trafficState == TRAFFICSTATE.PARKED)
            {
                // A fresh init position, filled from startLoc. The aircraft is enqueued and the
                // simulated object requested with CREATE_PARKED_AIRCRAFT.
                newAc.startLocation = new SIMCONNECT_DATA_INITPOSITION();
                newAc.startLocation.Latitude = newAc.startLoc.Latitude;
                newAc.startLocation.Longitude = newAc.startLoc.Longitude;
                newAc.startLocation.Heading = newAc.startLoc.Heading;
                // The same altitude and OnGround pair is used by dispatchLive for an unknown
                // altitude and by the helicopter retry in HandleCreateError.
                newAc.startLocation.Altitude = 20000;
                newAc.startLocation.OnGround = 1;
                // The FIFO entry must go in before the create call. The binding methods dequeue
                // the oldest entry for each result, so swapping this order, or skipping the
                // enqueue, pairs later results with the wrong aircraft.
                MainDialog.Instance.createSimObjectFIFO.Enqueue(newAc);
                simconnect.AICreateSimulatedObject(newAc.title, newAc.startLocation, MainDialog.DATA_REQUESTS.CREATE_PARKED_AIRCRAFT);
                return true;
            }
            else if (profile.mode == OPERATION_MODE.LIVE)
            {
                return dispatchLive(newAc);
            }
            else if (profile.mode == OPERATION_MODE.SIMAI || profile.Datasource == DATASOURCE.OPENSKY)
            {
                return dispatchWithFlightPlan(newAc);
            }
            else // hybrid & realtraffic
            {
                if (newAc.startLoc.Altitude > 10000 && newAc.startLoc.GroundSpeed > 100)
                {
                    return dispatchLive(newAc);
                }
                else
                {
                    return dispatchWithFlightPlan(newAc);
                }
            }
        }

        /// <summary>
        /// Sets the aircraft to LIVE mode, fills startLocation and asks for a non-ATC aircraft with
        /// CREATE_LIVE_AIRCRAFT. The object id arrives later and is bound by createWaypointsForAi,
        /// which also sends the waypoints. This method returns true on every path.
        /// </summary>
        private bool dispatchLive(AiAircraft newAc)
        {

            newAc.mode = OPERATION_MODE.LIVE;
            // A heading of exactly 0 is treated as unknown and replaced by the bearing to
            // NextWaypoint, so NextWaypoint must be set whenever the reported heading is 0.
            if (newAc.startLoc.Heading == 0)
            {
               newAc.startLoc.Heading = GeoCalc.degreeBearing(newAc.startLoc, newAc.NextWaypoint);
            }
            // An altitude of exactly 0 is treated as unknown. It becomes the 20000 and OnGround 1
            // pair that the parked path also uses.
            if (newAc.startLoc.Altitude == 0)
            {
                newAc.startLoc.Altitude = 20000;
                newAc.startLoc.OnGround = 1;
            }

            // Without a taxi route the spawn point is the first real-world route point, so the
            // first waypoint sent later does not lie behind the aircraft. A direct takeoff starts
            // on its runway (startLoc); its first route point is the climb-out target.
            if (newAc.realWorldRoute != null && newAc.realWorldRoute.Count > 0 && (newAc.taxiRoute == null || newAc.taxiRoute.Count == 0) && newAc.trafficState != TRAFFICSTATE.TAKEOFF_ROLL)
            {
                // The first route point's altitude is rounded to whole feet, e.g. 3512.6 becomes
                // 3513.
                newAc.startLocation.Altitude = Math.Round(newAc.realWorldRoute[0].Altitude, 0);
                newAc.startLocation.Latitude = newAc.realWorldRoute[0].Latitude;
                newAc.startLocation.Longitude = newAc.realWorldRoute[0].Longitude;
            }
            else
            {
                newAc.startLocation.Altitude = newAc.startLoc.Altitude;
                newAc.startLocation.Latitude = newAc.startLoc.Latitude;
                newAc.startLocation.Longitude = newAc.startLoc.Longitude;
            }
            newAc.startLocation.Pitch = newAc.startLoc.Pitch;
            newAc.startLocation.Bank = newAc.startLoc.Bank;
            newAc.startLocation.Heading = newAc.startLoc.Heading; //estimate!
            // Convert.ToUInt32 rounds to the nearest whole number and throws OverflowException for
            // negative input, so OnGround and AirSpeed must not be negative here.
            newAc.startLocation.OnGround = Convert.ToUInt32(newAc.startLoc.OnGround);
            newAc.startLocation.Airspeed = Convert.ToUInt32(newAc.startLoc.AirSpeed);
            // The callsign is given a value when missing and cut to its first 10 characters, e.g.
            // a 12-character callsign keeps characters 1 to 10. createWaypointsForAi later builds
            // the ATC name from this shortened callsign.
            if (newAc.callsign == null) newAc.callsign = "N/A";
            if (newAc.callsign.Length > 10) newAc.callsign = newAc.callsign.Substring(0, 10);
            if (Definitions.logCreates)
            {
                profile.logIt("live 1 <" + newAc.title + "> <" + newAc.callsign + ">" + newAc.startLocation.Latitude + " " + newAc.startLocation.Longitude + " " + newAc.startLocation.Altitude + " " + newAc.startLocation.Airspeed + " " + newAc.startLocation.Heading);
            }
            MainDialog.Instance.AddToCreateLog("live <" + newAc.title + "> <" + newAc.callsign + "> <" + newAc.startLocation.Latitude + " " + newAc.startLocation.Longitude + " " + newAc.startLocation.Altitude + " " + newAc.startLocation.Airspeed + " " + newAc.startLocation.Heading + ">");
            // Enqueued immediately before AICreateNonATCAircraft, which keeps FIFO order and
            // request order the same.
            MainDialog.Instance.createSimObjectFIFO.Enqueue(newAc);
            simconnect.AICreateNonATCAircraft(newAc.title, newAc.callsign, newAc.startLocation, MainDialog.DATA_REQUESTS.CREATE_LIVE_AIRCRAFT);
            if (Definitions.logCreates) profile.logIt("Live enqueue: " + newAc.callsign);

            return true;
        }

        /// <summary>
        /// Finds a departure and arrival airport, taking them from the given codes, swapping them,
        /// or synthesising them. Then it either creates a parked aircraft at a nearby destination,
        /// ignores the aircraft, or builds an AiFlightPlan and passes it to EnqueueRouteRequest. In
        /// the last case no object is created here: RouteFinderTimer_Tick creates enroute aircraft
        /// for the items it takes from _RouteResultQueue. Returns true for a parked creation or a
        /// queued route, and false when no airport pair is found, when the aircraft is ignored, or
        /// when an exception is logged.
        /// </summary>
        private bool dispatchWithFlightPlan(AiAircraft newAc)
        {
            try
            {
                newAc.mode = OPERATION_MODE.SIMAI;
                string departureIcao = newAc.fromICAO;
                string arrivalIcao = newAc.toICAO;
                // The codes as received, stored before any swap below. UpdateFlightPlan logs them
                // as the before side of a change.
                newAc.originalFrom = departureIcao;
                newAc.originalTo = arrivalIcao;
                if (Definitions.logCreates)
                    profile.logIt(DateTime.Now.ToString("HH:mm:ss")+" Dispatch: " + newAc.callsign + " " + departureIcao + " - " + arrivalIcao);
                // The heading pointing back along the track, used to search for an origin behind
                // the aircraft. Heading 90 gives -90, which wraps to 270; heading 200 gives 20.
                double reverseHeading = newAc.heading - 180;
                if (reverseHeading < 0)
                {
                    reverseHeading = reverseHeading + 360;
                }
                double offset2 = 0d;
                AirportInformation departureAirport = profile.rwDB.GetAirport(departureIcao);
                if (profile.Datasource == DATASOURCE.REALTRAFFIC)
                {
                    if (departureAirport != null)
                    {
                        // Only an aircraft that is level within 500 ft of the departure airport's
                        // elevation, or climbing at 1000 fpm or more, is checked for a swap.
                        if ((newAc.startLoc.VerticalSpeed == 0 && Math.Abs(newAc.startLoc.Altitude - departureAirport.altitude) < 500) || newAc.startLoc.VerticalSpeed >= 1000)
                        {
                            // reverse the route if the airport is more than 100nm away
                            if (GeoCalc.distanceFeet(newAc.startLoc, new GeoLocation(departureAirport.latitude, departureAirport.longitude)) / Definitions.NmInFeet > 100)
                            {
                                departureIcao = newAc.toICAO;
                                departureAirport = profile.rwDB.GetAirport(departureIcao);
                                arrivalIcao = newAc.fromICAO;
                            }
                        }
                    }
                    // A code of four or more characters that the database does not know sets
                    // overrideAirports. This check runs after any swap, so it looks at the code
                    // actually used as departure.
                    if (departureAirport == null && departureIcao != null && departureIcao.Length >= 4)
                    {
                        newAc.overrideAirports = true;
                    }
                }
                // A range of 0 is treated as unset and replaced together with the runway length.
                // The range is then used as a nautical-mile distance in the searches below.
                if (newAc.range == 0)
                {
                    newAc.range = 2000;
                    newAc.runwayLength = 6000;
                }
                // we don't know either airport. At least one required to create the plane
                if (departureAirport == null && (profile.AllowArtificialAi) && newAc.range >0)
                {
                    if (newAc.verticalSpeed > 1000)
                    {
                        // When climbing, the look-back distance grows with altitude: 15000 ft
                        // gives 50 nm and 30000 ft gives 100 nm. This reads newAc.altitude, not
                        // startLoc.Altitude.
                        double nmDistance = newAc.altitude / 30000d * 100;
                        GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, reverseHeading, nmDistance);
                        departureAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, newAc.runwayLength);
                    }
                    else if (newAc.verticalSpeed < -1000)
                    {
                        // we don't know where we are coming from, so our only known destination is in range of the aircraft
                        double nmDistance = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                        GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, reverseHeading, nmDistance);
                        departureAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, newAc.runwayLength);
                    }
                    else
                    {
                        // Level flight: maxRange is 25–75% of range and minRange lies between 50
                        // and maxRange; offset2 keeps the remainder for the destination search.
                        // Below 50, minRange is maxRange.
                        int maxRange = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                        // offset if possible below 50nm
                        double minRange = rnd.Next(Math.Min(50, maxRange), maxRange);
                        offset2 = maxRange - minRange;
                        GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, reverseHeading, minRange);
                        departureAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, newAc.runwayLength);
                    }
                    if (departureAirport == null)
                    {
                        // When the point search finds nothing, a box around the aircraft is
                        // searched, sized range by half the range.
                        departureAirport = profile.rwDB.GetHubInBox(newAc.startLoc, newAc.range, newAc.range * 0.5, newAc.runwayLength, false);
                    }
                }
                // Nothing more happens without a departure, and the method falls through to return
                // false.
                if (departureAirport != null)
                {
                    newAc.fromICAO = departureAirport.icao;
                    newAc.fromDescription = profile.GetAirportDescriptionForIcao(newAc.fromICAO);
                    // arrivalIcao may be the swapped code from the reverse check above.
                    AirportInformation arrivalAirport = profile.rwDB.GetAirport(arrivalIcao);
                    if (profile.Datasource == DATASOURCE.REALTRAFFIC && arrivalAirport == null && arrivalIcao != null && arrivalIcao.Length >= 4)
                    {
                        newAc.overrideAirports = true;
                    }
                    // we know the origin but not the destination
                    if (arrivalAirport == null && (profile.AllowArtificialAi))
                    {
                        if (newAc.verticalSpeed > 1000)
                        {
                            // we don't know where we are going, so our only departure is in range of the aircraft
                            double nmDistance = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                            GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, nmDistance);
                            arrivalAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, newAc.runwayLength);
                        }
                        else if (newAc.verticalSpeed < -1000)
                        {
                            // A descending aircraft at 9000 ft gets a search point 30 nm ahead.
                            // This search passes 200 instead of 2000 as its second argument.
                            double nmDistance = newAc.altitude / 30000d * 100;
                            // probaby in the wrong direction
                            GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, nmDistance);
                            arrivalAirport = profile.rwDB.GetClosestHub(searchPoint, 200, newAc.runwayLength);
                        }
                        else
                        {
                            // offset2 is only non-zero when the origin was invented in level
                            // flight. Otherwise the search point is the aircraft's own position.
                            GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, offset2);
                            arrivalAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, newAc.runwayLength); // this will probably break because of the direction
                        }
                        if (arrivalAirport == null)
                        {
                            arrivalAirport = profile.rwDB.GetHubInBox(newAc.startLoc, newAc.range, newAc.range * 0.5, newAc.runwayLength, false);
                        }
                    }
                    // Without an arrival airport the method falls through to return false, even
                    // though fromICAO was already rewritten above.
                    if (arrivalAirport != null)
                    {
                        newAc.toICAO = arrivalAirport.icao;
                        newAc.toDescription = profile.GetAirportDescriptionForIcao(newAc.toICAO);
                        // This extra plan log is written only for one particular departure code.
                        if (Definitions.logCreates && departureAirport.icao.Equals("ZGGG"))
                        {
                            profile.logIt("plan <" + newAc.title + "> <" + newAc.callsign + ">");
                            
                        }
                        newAc.fromICAO = departureAirport.icao;
                        newAc.toICAO = arrivalAirport.icao;

                        // close to the destination: park the aircraft there or ignore it
                        if (GeoCalc.distanceFeet(newAc.startLoc, arrivalAirport.MyLocation) < 20 * Definitions.NmInFeet && !profile.AutoAdjustRange)
                        {
                            double distanceToDestination = GeoCalc.distanceFeet(arrivalAirport.MyLocation, MainDialog.Instance.userPosition) / Definitions.NmInFeet;
                            // The aircraft is parked when the destination is in MainDialog's
                            // airport cache or lies within 30 nm of the user. For example, a
                            // destination 25 nm from the user qualifies even if it is not cached.
                            if (MainDialog.Instance.IsAirportInCache(arrivalAirport.icao) || distanceToDestination < 30) // in desination is in reaslity in cache allow ai land at destination
                            {
                                newAc.trafficState = TRAFFICSTATE.PARKED;
                                newAc.parkTimestamp = DateTime.Now;
                                newAc.landOnIcao = arrivalAirport.icao;
                                MainDialog.Instance.createSimObjectFIFO.Enqueue(newAc);
                                // Created at the arrival airport's parking through ATC. The FIFO
                                // entry was queued just before, so the result binds to this
                                // aircraft.
                                simconnect.AICreateParkedATCAircraft(newAc.title, newAc.callsign, arrivalAirport.icao, MainDialog.DATA_REQUESTS.CREATE_SIMAI_AIRCRAFT);
                                if (Definitions.logCreates)
                                {
                                    // Substring(0, 4) needs from and to codes of at least four
                                    // characters. A shorter code throws, and the catch below logs
                                    // it and returns false.
                                    profile.logIt("CreatePlaneParked: " + newAc.icao24 + " " + newAc.callsign + " " + newAc.fromICAO.Substring(0, 4) + " " + newAc.toICAO.Substring(0, 4));
                                }
                                if (Definitions.logCreates) profile.logIt("SimAiParked enqueue: " + newAc.callsign);
                                return true;
                            }
                            else
                            {
                                // An ignored aircraft gets no object. The false return tells the
                                // caller nothing was created.
                                MainDialog.Instance.IgnoreAircraft(newAc.icao24);
                                if (Definitions.logCreates)
                                {
                                    profile.logIt("CreatePlaneParkedIgnore: " + newAc.icao24 + " " + newAc.callsign + " " + newAc.fromICAO.Substring(0, 4) + " " + newAc.toICAO.Substring(0, 4));
                                }
                            }
                            // The parked path returns true because its object is being created;
                            // the ignored path returns false.
                            return false;
                        }

                        // determine AI altitude and subsequent waypoints 
                        int alt = Convert.ToInt32(newAc.startLoc.Altitude);
                        if (newAc.startLoc.AirSpeed < 30 || newAc.startLoc.Altitude < 5000) // starting from scratch at low level -> we guess cruise alt
                        {
                            Random r = new Random();
                            alt = 20000 + r.Next(20000);
                        }
                        double d_source = GeoCalc.distanceFeet(newAc.startLoc, departureAirport.MyLocation);
                        double d_dest = GeoCalc.distanceFeet(newAc.startLoc, arrivalAirport.MyLocation);
                        // The length of the trip through the current position: the distance back
                        // to the origin plus the distance on to the destination, in nm.
                        double d_flight = (d_source + d_dest) / Definitions.NmInFeet;
                        if (d_flight <= 280)
                        {
                            // short flights get lower cruise altitude
                            alt = (Convert.ToInt32(d_flight / 7)) * 1000;
                        }
                        else
                        {
                            Random r = new Random();
                            // From 280 to 500 nm, an aircraft with a range under 1000 cruises
                            // between 20000 and 29999 ft, otherwise between 30000 and 34999.
                            // Beyond 500 nm it cruises between 30000 and 39999 ft.
                            if (d_flight < 500)
                            {                            
                                if (newAc.range < 1000)
                                {
                                    alt = 20000 + r.Next(10000);
                                }
                                else
                                {
                                    alt = 30000 + r.Next(5000);
                                }
                            }
                            else
                            {
                                alt = 30000 + r.Next(10000);
                            }
                        }
                        // get it to next thousand feet
                        alt = Convert.ToInt32(Convert.ToDouble(alt) / 1000d) * 1000;
                        // The plan holds both airports and the cruise altitude. Any waypoints the
                        // constructor adds are discarded below in the direct and hybrid cases.
                        newAc.aifp = new AiFlightPlan(departureAirport.icao, departureAirport.latitude, departureAirport.longitude, arrivalAirport.icao, arrivalAirport.latitude, arrivalAirport.longitude, alt);

                        // addjust aiplan to our current position
                        if (profile.mode == OPERATION_MODE.SIMAI)
                        {
                            // A direct route, or the OPENSKY source, rebuilds the waypoint list
                            // around the aircraft. Example: 20 nm from the origin and 300 nm from
                            // the destination gives departureFix, startLoc, approachFix. At 50 nm
                            // and 60 nm it gives only startLoc.
                            if (profile.RouteType == ROUTING_TYPE.DIRECT || Definitions.Instance.Datasource == DATASOURCE.OPENSKY)
                            {
                                newAc.aifp.waypoints.Clear();
                                if (d_source < 35 * Definitions.NmInFeet)
                                {
                                    // The departure fix lies 40 nm out on the bearing from the
                                    // airport to the aircraft. Because it is added only inside 35
                                    // nm, it is always farther out than the aircraft.
                                    double heading = GeoCalc.degreeBearing(departureAirport.MyLocation, newAc.startLoc);
                                    GeoLocation departureFix = GeoCalc.FindPointAtDistanceFrom(departureAirport.MyLocation, heading, 40);
                                    newAc.aifp.waypoints.Add(departureFix);
                                }
                                newAc.aifp.waypoints.Add(newAc.startLoc);
                                if (d_dest > 80 * Definitions.NmInFeet)
                                {
                                    double heading = GeoCalc.degreeBearing(arrivalAirport.MyLocation, newAc.startLoc);
                                    // The approach fix lies 60 nm from the destination on the line
                                    // back toward the aircraft. It is added only when the aircraft
                                    // is more than 80 nm away.
                                    GeoLocation approachFix = GeoCalc.FindPointAtDistanceFrom(arrivalAirport.MyLocation, heading, 60);
                                    newAc.aifp.waypoints.Add(approachFix);
                                }
                            }
                        }
                        // In hybrid mode the plan holds the current position as its only waypoint
                        // and cruises at the current altitude. fpPos 1 starts the aircraft after
                        // that point.
                        if (profile.mode == OPERATION_MODE.HYBRID)
                        {
                            newAc.aifp.cruiseAlt = Convert.ToInt32(newAc.startLoc.Altitude);
                            newAc.aifp.waypoints.Clear();
                            newAc.aifp.waypoints.Add(newAc.startLoc);
                            newAc.aifp.fpPos = 1;
                        }
                        // The plan is handed on for routing. The object is created later, when
                        // RouteFinderTimer_Tick takes the aircraft from _RouteResultQueue.
                        MainDialog.Instance.EnqueueRouteRequest(newAc);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the short-code Substring above, is logged with its stack
                // trace and ends in the false return.
                profile.logIt("dispatchWithFlightPlan: Exception " + ex.Message + " " + ex.StackTrace);
            }
            return false;
        }

        // we need to create a route since we don't have any information at all, helopads may come later
        public void DispatchOfflineTrafficOutbound(AiAircraft aiac, double windDir)
        {
            AirportInformation apinfo = null;
            // A virtual pad has no database entry, so an airport record is built from the gate
            // node and startLoc is moved onto the pad.
            if (aiac.isHelicopter && aiac.departureGate != null && aiac.departureGate.isVirtualHelipad)
            {
                // we do not have a real airport
                apinfo = new AirportInformation();
                apinfo.icao = aiac.departureGate.StrId;
                apinfo.latitude = aiac.departureGate.Point.Latitude;
                apinfo.longitude = aiac.departureGate.Point.Longitude;
                apinfo.altitude = aiac.departureGate.Point.Altitude;
                apinfo.rwlength = 3000; // will select military or generic hub
                apinfo.numpark = 1;
                apinfo.civillian = !aiac.departureGate.isMilitary;
                apinfo.military = aiac.departureGate.isMilitary;
                aiac.startLoc = apinfo.MyLocation.clone();
                                

            }
            else
            {
                // For every other aircraft the departure comes from the database by fromICAO. If
                // it is not found, nothing below runs.
                apinfo = profile.rwDB.GetAirport(aiac.fromICAO);
            }
            if (apinfo != null)
            {
                aiac.fromICAO = apinfo.icao;
                aiac.fromDescription = profile.GetAirportDescriptionForIcao(aiac.fromICAO);
                if (aiac.isHelicopter)
                {
                    double endAlt = 0;
                    Node posHelipad = null;
                    // Candidate virtual pads come from GetVirtualHelipadsInRange with the limits
                    // 10 and 250 and the departure code. One is picked at random.
                    List<Node> helpads = profile.GetVirtualHelipadsInRange(aiac.startLoc, 10, 250, apinfo.icao);
                    if (helpads.Count > 0)
                    {
                        posHelipad = helpads[rnd.Next(helpads.Count)]; // can be null
                        // A military helicopter drops a civil pad; a civil helicopter accepts
                        // either kind.
                        if (aiac.isMilitary && !posHelipad.isMilitary)
                        {
                            posHelipad = null;
                        }
                    }

                    Node posVht = null;
                    // A database helipad is searched in a 150 by 100 box. A military helicopter
                    // first asks for military pads and then for any pad.
                    GateInformation g_info = profile.rwDB.GetRandomHelipadInBox(aiac.startLoc, 150f, 100f, aiac.isMilitary);
                    if (g_info == null && aiac.isMilitary)
                    {
                        g_info = profile.rwDB.GetRandomHelipadInBox(aiac.startLoc, 150f, 100f, false);
                    }
                    AirportInformation ai = null;
                    if (g_info != null)
                    {
                        ai = profile.rwDB.GetAirport(g_info.icao);
                    }
                    else
                    {
                        // Without a helipad, a random hub is used. Its gates are scanned in order
                        // and each PARK gate has a 10% chance of being taken. With 5 PARK gates,
                        // no gate is picked about 59% of the time (0.9^5), and then any gate is
                        // drawn at random.
                        ai = profile.rwDB.GetRandomHubInBox(aiac.startLoc, 150f, 100f, 10, aiac.isMilitary);
                        if (ai != null)
                        {
                            List<GateInformation> gates = profile.rwDB.GetGatesForAirport(ai.icao);
                            foreach (GateInformation g in gates)
                            {
                                if (g.description.Contains("PARK"))
                                {
                                    if (rnd.Next(100) < 10)
                                    {
                                        g_info = g;
                                        break;
                                    }
                                }
                            }
                            if (g_info == null)
                            {
                                if (gates.Count > 0)
                                {
                                    g_info = gates[rnd.Next(gates.Count)];
                                }
                            }
                        }
                         
                    }
                    // rnd.Next(10) yields 0 to 9, so a suitable virtual pad replaces the database
                    // destination 6 times in 10.
                    if (posHelipad != null && rnd.Next(10) < 6) // favour helipad if existing and avail
                    {
                        posVht = posHelipad;
                        endAlt = posHelipad.Point.Altitude;
                        ai = new AirportInformation();
                        ai.icao = posHelipad.StrId;
                        ai.latitude = posHelipad.Point.Latitude;
                        ai.longitude = posHelipad.Point.Longitude;
                        ai.altitude = posHelipad.Point.Altitude;
                        ai.rwlength = 3000; // will select military or generic hub
                        ai.numpark = 1;
                        ai.civillian = !posHelipad.isMilitary;
                        ai.military = posHelipad.isMilitary;
                    }
                    // With no destination at all, the helicopter gets no plan and no data request.
                    if (ai != null) // sometimes we don't find a vaild airport
                    {
                        if (aiac.isMilitary)
                        {
                            aiac.airline = Definitions.milCode;
                        }
                        else
                        {
                            aiac.airline = Definitions.privCode;
                        }
                        aiac.toICAO = ai.icao;
                        aiac.toDescription = profile.GetAirportDescriptionForIcao(aiac.toICAO);
                        int alt;
                        // The cruise height grows by 100 ft per nm, up to the helicopter ceiling.
                        // A 50 nm trip gives 5000 ft and a 200 nm trip gives 11000 ft.
                        double heading = GeoCalc.degreeBearing(apinfo.MyLocation, ai.MyLocation);
                        double distance = GeoCalc.distanceFeet(apinfo.MyLocation, ai.MyLocation) / Definitions.NmInFeet;
                        alt = Math.Abs(Convert.ToInt32(distance * 100));
                        if (alt > 11000)
                        {
                            alt = 11000; // maximum alt for heli cruise
                        }
                        aiac.aifp = new AiFlightPlan(apinfo.icao, apinfo.latitude, apinfo.longitude,
                            ai.icao, ai.latitude, ai.longitude, alt);
                        // The first point lies 50 ft ahead of the gate along its heading, because
                        // dividing by NmInFeet turns feet into nm. The normal model climbs to it
                        // at 200 ft and 25 kt. The melbetraFDE model rises to 70 ft at speed 0,
                        // which HeloPositionAt flies as a hover.
                        GeoLocation fpLoc = GeoCalc.FindPointAtDistanceFrom(aiac.departureGate.Point, aiac.departureGate.Point.Heading, 50d/Definitions.NmInFeet);
                        if (!aiac.melbetraFDE)
                        {
                            fpLoc.Altitude = 200;
                            fpLoc.AirSpeed = 25;
                        }
                        else
                        {
                            fpLoc.Altitude = 70;
                            fpLoc.AirSpeed = 0;
                        }
                        aiac.aifp.waypoints.Add(fpLoc.clone());

                        // The first cruise point sits 10 nm out. The loop then adds a point every
                        // 5 nm, re-aiming at the destination each time, until 20 nm or less
                        // remain. The point computed last is not added; it only gives the
                        // direction of the hover-to point. If the trip is 20 nm or shorter, no
                        // cruise point is added at all.
                        fpLoc = GeoCalc.FindPointAtDistanceFrom(apinfo.MyLocation, heading, 10);
                        fpLoc.Altitude = aiac.aifp.cruiseAlt;
                        fpLoc.AirSpeed = 90;

                        while (distance > 20)
                        {
                            aiac.aifp.waypoints.Add(fpLoc.clone());
                            fpLoc = GeoCalc.FindPointAtDistanceFrom(fpLoc, heading, 5);
                            fpLoc.Altitude = aiac.aifp.cruiseAlt;
                            fpLoc.AirSpeed = 90;
                            heading = GeoCalc.degreeBearing(fpLoc, ai.MyLocation);
                            distance = GeoCalc.distanceFeet(fpLoc, ai.MyLocation) / Definitions.NmInFeet;
                        }
                        // add arrival procedure at touchdown waypoint, however last one becomes final destination
                        if (posVht != null)
                        {
                            aiac.arrivalGate = posVht;
                            aiac.helipadLoc = new GeoLocation(posVht.Point.Latitude, posVht.Point.Longitude);
                            aiac.helipadLoc.Heading = posVht.Point.Heading;
                            // add hover-to- point .... better not use heliport latlon because of overlap
                           
                            double nmIntoAir = aiac.aifp.cruiseAlt / 300d;
                            double nextHeading = GeoCalc.degreeBearing(aiac.helipadLoc, fpLoc);
                            fpLoc = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, nmIntoAir);
                            fpLoc.Altitude = aiac.aifp.cruiseAlt;
                            fpLoc.AirSpeed = 90;
                            aiac.aifp.waypoints.Add(fpLoc);

                            // The descent runs in along the pad's heading from its reciprocal
                            // side. A pad heading of 90 gives 270 and 200 gives 20. Points follow
                            // at 2, 1.5, 1, 0.75, 0.5, 0.25 and 0.05 nm, going from 1000 to 150 ft
                            // over the pad elevation and from 60 to 20 kt.
                            nextHeading = aiac.helipadLoc.Heading + 180;
                            if (nextHeading > 360) nextHeading = nextHeading - 360;

                            fpLoc = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 2.0);
                            fpLoc.AirSpeed = 60;
                            fpLoc.Altitude = 1000 + endAlt;
                            aiac.aifp.waypoints.Add(fpLoc);

                            fpLoc = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 1.5);
                            fpLoc.AirSpeed = 30;
                            fpLoc.Altitude = 800 + endAlt;
                            aiac.aifp.waypoints.Add(fpLoc);

                            GeoLocation fpLoc1 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 1.0);
                            fpLoc1.AirSpeed = 30;
                            fpLoc1.Altitude = 500 + endAlt;
                            aiac.aifp.waypoints.Add(fpLoc1);

                            fpLoc = fpLoc1;
                            fpLoc1 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 0.75);
                            fpLoc1.AirSpeed = 30;
                            fpLoc1.Altitude = 350 + endAlt;
                            aiac.aifp.waypoints.Add(fpLoc1);

                            fpLoc = fpLoc1;
                            fpLoc1 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 0.5);
                            fpLoc1.AirSpeed = 30;
                            fpLoc1.Altitude = 250 + endAlt;
                            aiac.aifp.waypoints.Add(fpLoc1);

                            fpLoc = fpLoc1;
                            fpLoc1 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 0.25);
                            fpLoc1.AirSpeed = 25;
                            fpLoc1.Altitude = 200 + endAlt;
                            aiac.aifp.waypoints.Add(fpLoc1);

                            fpLoc = fpLoc1;
                            fpLoc1 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 0.05);
                            fpLoc1.AirSpeed = 20;
                            fpLoc1.Altitude = 150 + endAlt;
                            aiac.aifp.waypoints.Add(fpLoc1);

                            // The normal model ends on the pad point at 15 kt and 100 ft over the
                            // pad. The melbetraFDE model gets an extra hover point 100 ft short at
                            // 5 kt, then the pad point at speed 0 and height 0.
                            if (!aiac.melbetraFDE)
                            {
                                aiac.helipadLoc.AirSpeed = 15;
                                aiac.helipadLoc.Altitude = 100 + endAlt;
                            }
                            else
                            {
                                // hover point before the pad
                                fpLoc1 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 100.0/Definitions.NmInFeet);
                                fpLoc1.AirSpeed = 5;
                                fpLoc1.Altitude = 100 + endAlt;
                                aiac.aifp.waypoints.Add(fpLoc1);
                                // last point reaches destination
                                aiac.helipadLoc.AirSpeed = 0;
                                aiac.helipadLoc.Altitude = 0;
                            }
                            aiac.aifp.waypoints.Add(aiac.helipadLoc.clone());
                        }
                        else if (g_info != null)
                        {
                            aiac.helipadLoc = new GeoLocation(g_info.latitude, g_info.longitude);
                            aiac.helipadLoc.Heading = g_info.heading;
                        }
                        int freeID;
                        // The normal model takes an OFFLINE_AI slot. If no slot is free,
                        // baseDataRequest and dataRequestOffset keep whatever values they had
                        // before.
                        if (!aiac.melbetraFDE)
                        {
                            freeID = GetFreeOfflineDataRequestOffset();
                            if (freeID != -1)
                            {
                                aiac.baseDataRequest = MainDialog.DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
                                aiac.dataRequestOffset = freeID;
                                aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                            }
                            // An object to be replaced gets HOVER_TO_DEPART_PREPARED and data
                            // every visual frame, with no plan set here. Any other helicopter
                            // becomes ENROUTE, gets the plan file and receives data once a second.
                            if (aiac.replaceObject)
                            {
                                aiac.trafficState = TRAFFICSTATE.HOVER_TO_DEPART_PREPARED;
                                simconnect.RequestDataOnSimObject(aiac.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT,
                                    aiac.objectId, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                            }
                            else
                            {
                                aiac.trafficState = TRAFFICSTATE.ENROUTE;
                                aiac.aifp.writeIFRPlanToFile();
                                simconnect.AISetAircraftFlightPlan(aiac.objectId, aiac.aifp.flightPlanFile, MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);
                                simconnect.RequestDataOnSimObject(aiac.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT,
                                aiac.objectId, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                            }
                        }
                        else // we need to get to the helipad for real because the helo fde is handicapped ..
                        {
                            // The other flight model is steered by this client: CreateTimestamp
                            // starts its timing and data comes every visual frame from the helo
                            // request range (FlyFsxHelo), frozen like the inbound ones.
                            aiac.CreateTimestamp = DateTime.Now;
                            aiac.prepareFreeze = true;
                            // The melbetraFDE model takes a slot from the FSX_HELO range.
                            // FlyFsxHelo handles data arriving there and flies the helicopter by
                            // repositioning it.
                            freeID = GetFreeFsxHeloDataRequestOffset();
                            if (freeID != -1)
                            {
                                aiac.baseDataRequest = MainDialog.DATA_REQUESTS.FSX_HELO_DATA_BASE;
                                aiac.dataRequestOffset = freeID;
                                aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                                simconnect.RequestDataOnSimObject(aiac.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT,
                                 aiac.objectId, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                            }
                        }
                    }
                    
                }
                else if (aiac.isMilitary)
                {
                    // do we find a hub (we want to be military)
                    int dist = rnd.Next(300, 500);
                    AirportInformation arrivalAirport = profile.rwDB.GetRandomHubInBox(aiac.startLoc, dist, 150, 100, true);
                    if (arrivalAirport != null)
                    {
                        aiac.trafficState = TRAFFICSTATE.ENROUTE;
                        aiac.airline = Definitions.milCode;
                        aiac.toICAO = arrivalAirport.icao;
                        aiac.toDescription = profile.GetAirportDescriptionForIcao(aiac.toICAO);
                        aiac.aifp = new AiFlightPlan(apinfo.icao, apinfo.latitude, apinfo.longitude,
                            arrivalAirport.icao, arrivalAirport.latitude, arrivalAirport.longitude, 25000 + rnd.Next(15000));
                        double heading = GeoCalc.degreeBearing(apinfo.MyLocation, arrivalAirport.MyLocation);
                        GeoLocation loc = GeoCalc.FindPointAtDistanceFrom(apinfo.MyLocation, heading, 40);
                        aiac.aifp.waypoints.Add(loc);
                        heading = GeoCalc.degreeBearing(arrivalAirport.MyLocation, aiac.startLoc);
                        loc = GeoCalc.FindPointAtDistanceFrom(arrivalAirport.MyLocation, heading, 60);
                        aiac.aifp.waypoints.Add(loc);
                        aiac.aifp.writeIFRPlanToFile();
                        simconnect.AISetAircraftFlightPlan(aiac.objectId, aiac.aifp.flightPlanFile, MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);
                        int freeID = GetFreeOfflineDataRequestOffset();
                        if (freeID != -1)
                        {
                            aiac.baseDataRequest = MainDialog.DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
                            aiac.dataRequestOffset = freeID;
                            simconnect.RequestDataOnSimObject(aiac.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT,
                            aiac.objectId, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                            aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                        }
                    }
                                        
                }
                else // gen
                {
                    // do we find a land_ap in range
                    AirportInformation arrivalAirport = profile.rwDB.GetRandomGAAirfieldInBox(aiac.startLoc, 200f, 150f);
                    if (arrivalAirport != null)
                    {
                        aiac.trafficState = TRAFFICSTATE.ENROUTE;
                        aiac.airline = Definitions.privCode;
                        aiac.toICAO = arrivalAirport.icao;
                        aiac.toDescription = profile.GetAirportDescriptionForIcao(aiac.toICAO);
                        aiac.aifp = new AiFlightPlan(apinfo.icao, apinfo.latitude, apinfo.longitude,
                            arrivalAirport.icao, arrivalAirport.latitude, arrivalAirport.longitude, 5000+rnd.Next(10000));
                        double heading = GeoCalc.degreeBearing(apinfo.MyLocation, arrivalAirport.MyLocation);
                        GeoLocation loc = GeoCalc.FindPointAtDistanceFrom(apinfo.MyLocation, heading, 15);
                        loc.Altitude = aiac.aifp.cruiseAlt;
                        aiac.aifp.waypoints.Add(loc);
                        heading = GeoCalc.degreeBearing(arrivalAirport.MyLocation, aiac.startLoc);
                        loc = GeoCalc.FindPointAtDistanceFrom(arrivalAirport.MyLocation, heading, 40);
                        loc.Altitude = aiac.aifp.cruiseAlt;
                        aiac.aifp.waypoints.Add(loc);
                        // With departureSloped set, the ground run and climb-out are built here
                        // and sent as raw waypoints instead of a plan file.
                        if (aiac.departureSloped)
                        {
                            List<RunwayInformation> rInfos = profile.rwDB.GetRunwayPoints(aiac.fromICAO);
                            RunwayInformation bestPoint = null;
                            double actMinAngle = -1;
                            foreach (RunwayInformation ri in rInfos)
                            {
                                // The runway whose heading is closest to the wind direction wins.
                                // For example, wind 250 with runways 240 and 060 picks 240, which
                                // is 10 degrees off.
                                double ang = Math.Abs(GeoCalc.GetAngleBetween(windDir, ri.heading));
                                if (actMinAngle < 0 || ang < actMinAngle)
                                {
                                    actMinAngle = ang;
                                    bestPoint = ri;
                                }
                            }
                            if (bestPoint != null)
                            {
                                // Each point is inserted at index 0, so the final order is rwEnd
                                // at 5 kt, rwMid at 25 kt, then the takeoff point 5 nm along the
                                // runway at 150 kt and cruise height, then the two cruise fixes.
                                GeoLocation takeoffPoint = GeoCalc.FindPointAtDistanceFrom(bestPoint.MyLocation, bestPoint.heading, 5);
                                takeoffPoint.AirSpeed = 150;
                                takeoffPoint.Altitude = aiac.aifp.cruiseAlt;
                                aiac.aifp.waypoints.Insert(0, takeoffPoint);
                                GeoLocation rwEnd = bestPoint.MyLocation.clone();
                                double bng = GeoCalc.degreeBearing(rwEnd, takeoffPoint);
                                GeoLocation rwMid = GeoCalc.FindPointAtDistanceFrom(rwEnd, bng, 150 / Definitions.NmInFeet);
                                rwMid.AirSpeed = 25;
                                rwMid.Altitude = 0;
                                aiac.aifp.waypoints.Insert(0, rwMid);
                                rwEnd.AirSpeed = 5;
                                rwEnd.Altitude = 0;
                                aiac.aifp.waypoints.Insert(0, rwEnd);
                                // add the runway point again if it is closer to the gate than the runway end
                                double newDistance = GeoCalc.distanceFeet(aiac.departureGate.Point, rwEnd);
                                if (GeoCalc.distanceFeet(aiac.departureGate.Point,rwMid) < newDistance)
                                {
                                    rwMid = rwMid.clone();
                                    rwMid.AirSpeed = 15;
                                    aiac.aifp.waypoints.Insert(0, rwMid);
                                }

                                // When a map exists, the shortest gate-to-runway path is put in
                                // front of all runway points at 5 kt. Its end node is the runway
                                // point nearest rwEnd, or failing that the nearest node.
                                Map map = GetAirportMap(aiac.fromICAO, rwEnd);
                                if (map != null)                                
                                {
                                    map.Reset(false);
                                    map.EndNode = map.GetClosestRunwayPoint(rwEnd);
                                    if (map.EndNode == null)
                                    {
                                        map.EndNode = map.GetClosestNode(rwEnd);
                                    }
                                                                            
                                    if (map.EndNode != null)
                                    {
                                        map.StartNode = aiac.departureGate;
                                        List<GeoLocation> routeToTake = taxiRoutSearcher.GetShortestPath(map);
                                        // The taxi points go in front of the runway points in
                                        // the returned gate-to-runway order.
                                        for (int i = 0; i < routeToTake.Count; i++)
                                        {
                                            routeToTake[i].AirSpeed = 5;
                                            aiac.aifp.waypoints.Insert(i, routeToTake[i]);
                                        }
                                    }
                                     
                                }
                                // takeOffPoint gets the index of the list's final waypoint.
                                // takeOffHeading is stored in radians.
                                aiac.takeOffPoint = aiac.aifp.waypoints.Count - 1;
                                aiac.takeOffHeading = GeoCalc.DegreesToRadians(bestPoint.heading);
                            }
                            // The MSL conversion marks every altitude-0 point as on the ground, so
                            // the runway points are driven on the ground.
                            ChangeFlightplanIntoWpListMSL(aiac);
                        }
                        else
                        {
                            aiac.aifp.writeIFRPlanToFile();
                            simconnect.AISetAircraftFlightPlan(aiac.objectId, aiac.aifp.flightPlanFile, MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);
                        }
                        // An aircraft in this branch gets data every sim frame; military aircraft
                        // get it once a second.
                        int freeID = GetFreeOfflineDataRequestOffset();
                        if (freeID != -1)
                        {
                            aiac.baseDataRequest = MainDialog.DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
                            aiac.dataRequestOffset = freeID;
                            simconnect.RequestDataOnSimObject(aiac.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT,
                            aiac.objectId, SIMCONNECT_PERIOD.SIM_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                            aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Creates a new inbound offline aircraft in the air, flying toward the airport looked up
        /// from fromICAO. That airport becomes toICAO and an invented origin becomes fromICAO. The
        /// spawn point lies between the two, at a random fraction of the distance capped by
        /// RadarRange. Helicopters get a full approach to a pad. Military aircraft, and GA aircraft
        /// without arrivalSloped, are created enroute through ATC with a plan file. Each creation
        /// is enqueued on the FIFO just before its create call.
        /// </summary>
        public void DispatchOfflineTrafficInbound(AiAircraft aiac, double winddir)
        {
            double endAlt = 0;
            aiac.trafficState = TRAFFICSTATE.ENROUTE; // don't let update fdr interfere
            AirportInformation apinfo = null;
            if (aiac.isHelicopter && aiac.arrivalGate != null && aiac.arrivalGate.isVirtualHelipad)
            {
                // we do not have a real airport
                apinfo = new AirportInformation();
                apinfo.icao = aiac.arrivalGate.StrId;
                apinfo.latitude = aiac.arrivalGate.Point.Latitude;
                apinfo.longitude = aiac.arrivalGate.Point.Longitude;
                apinfo.altitude = aiac.arrivalGate.Point.Altitude;
                apinfo.rwlength = 3000; // will select military or generic hub
                apinfo.numpark = 1;
                apinfo.civillian = !aiac.arrivalGate.isMilitary;
                apinfo.military = aiac.arrivalGate.isMilitary;
            }
            else
            {
                apinfo = profile.rwDB.GetAirport(aiac.fromICAO);
            }
            if (apinfo != null)
            {
                aiac.toICAO = apinfo.icao;
                aiac.toDescription = profile.GetAirportDescriptionForIcao(aiac.toICAO);
                // targetLoc is set to the arrival airport's location.
                aiac.targetLoc = apinfo.MyLocation.clone();
                if (aiac.isHelicopter)
                {
                    Node posHelipad = null;
                    List<Node> helpads = profile.GetVirtualHelipadsInRange(aiac.startLoc, 10, 250, apinfo.icao);
                    if (helpads.Count > 0)
                    {
                        posHelipad = helpads[rnd.Next(helpads.Count)]; // can be null
                        if (aiac.isMilitary && !posHelipad.isMilitary)
                        {
                            posHelipad = null;
                        }
                    }
                
                    GateInformation g_info = null;
                    g_info = profile.rwDB.GetRandomHelipadInBox(aiac.startLoc, 150f, 100f, aiac.isMilitary);
                    if (g_info == null && aiac.isMilitary)
                    {
                        g_info = profile.rwDB.GetRandomHelipadInBox(aiac.startLoc, 150f, 100f, false);
                    }
                    AirportInformation ai = null;
                    if (g_info != null)
                    {
                        ai = profile.rwDB.GetAirport(g_info.icao);
                    }
                    else
                    {
                        ai = profile.rwDB.GetRandomHubInBox(aiac.startLoc, 150f, 100f, 10, aiac.isMilitary);                        
                    }
                    if (posHelipad != null && rnd.Next(10) < 6) // favour helipad
                    {
                        g_info = new GateInformation();
                        g_info.icao = posHelipad.StrId;
                        g_info.latitude = posHelipad.Point.Latitude;
                        g_info.longitude = posHelipad.Point.Longitude;
                        g_info.heading = posHelipad.Point.Heading;
                        endAlt = posHelipad.Point.Altitude;
                        ai = new AirportInformation();
                        ai.icao = posHelipad.StrId;
                        ai.latitude = posHelipad.Point.Latitude;
                        ai.longitude = posHelipad.Point.Longitude;
                        ai.altitude = posHelipad.Point.Altitude;
                        ai.rwlength = 3000; // will select military or generic hub
                        ai.numpark = 1;
                        ai.civillian = !posHelipad.isMilitary;
                        ai.military = posHelipad.isMilitary;
                    }
                    if(ai != null) // sometimes we don't find a vaild airport
                    {
                        if (aiac.isMilitary)
                        {
                            aiac.airline = Definitions.milCode;
                        }
                        else
                        {
                            aiac.airline = Definitions.privCode;
                        }
                        aiac.fromICAO = ai.icao;
                        aiac.fromDescription = profile.GetAirportDescriptionForIcao(aiac.fromICAO);
                        // arrivalGate is read here without a check, so an inbound helicopter must
                        // have one.
                        aiac.helipadLoc = aiac.arrivalGate.Point.clone();
                        double distance = GeoCalc.distanceFeet(apinfo.MyLocation, ai.MyLocation) / Definitions.NmInFeet;
                        double heading = GeoCalc.degreeBearing(apinfo.MyLocation, ai.MyLocation);
                        // The spawn distance is capped at RadarRange and then scaled by 25 to 99%.
                        // For example, an 80 nm trip with RadarRange 40 and a draw of 60 gives 24
                        // nm and a cruise of 2400 ft.
                        if (distance > profile.RadarRange)
                        {
                            distance = profile.RadarRange;
                        }
                        
                        distance = distance * (rnd.Next(25, 100) / 100d);
                        int alt = Math.Abs(Convert.ToInt32(distance * 100));
                        if (alt > 11000)
                        {
                            alt = 11000; // maximum alt for heli cruise
                        }
                        aiac.aifp = new AiFlightPlan(ai.icao, ai.latitude, ai.longitude,
                            apinfo.icao, apinfo.latitude, apinfo.longitude, alt);
                        // The spawn point lies from the arrival gate toward the origin. It becomes
                        // the first waypoint and the creation position.
                        GeoLocation loc = GeoCalc.FindPointAtDistanceFrom(aiac.arrivalGate.Point, heading, distance);
                        loc.Altitude = aiac.aifp.cruiseAlt;
                        loc.AirSpeed = 90;
                        aiac.aifp.waypoints.Add(loc);

                        heading = GeoCalc.degreeBearing(loc, apinfo.MyLocation);
                        distance = GeoCalc.distanceFeet(loc, apinfo.MyLocation) / Definitions.NmInFeet;

                        // The same 5 nm stepping as the outbound helicopter, except that here the
                        // 10 nm point is added on the loop's first pass.
                        GeoLocation loc1 = GeoCalc.FindPointAtDistanceFrom(loc, heading, 10);
                        loc1.Altitude = aiac.aifp.cruiseAlt;
                        loc1.AirSpeed = 90;
                        while (distance > 20)
                        {
                            aiac.aifp.waypoints.Add(loc1);
                            loc1 = GeoCalc.FindPointAtDistanceFrom(loc1, heading, 5);
                            loc1.Altitude = aiac.aifp.cruiseAlt;
                            loc1.AirSpeed = 90;
                            heading = GeoCalc.degreeBearing(loc1, apinfo.MyLocation);
                            distance = GeoCalc.distanceFeet(loc1, apinfo.MyLocation) / Definitions.NmInFeet;
                        }
                        // add arrival procedure at touchdown waypoint, however last one becomes final destination
                        // add hover-to- point .... better not use heliport latlon because of overlap
                        double nmIntoAir = aiac.aifp.cruiseAlt / 300d;
                        // The remaining points repeat the outbound pad approach: the hover-to
                        // point, then the reciprocal approach from 2 nm to 0.05 nm, then the pad
                        // point whose speed and height depend on the flight model.
                        double nextHeading = GeoCalc.degreeBearing(aiac.helipadLoc,loc1);
                        loc1 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc,nextHeading, nmIntoAir);
                        loc1.Altitude = aiac.aifp.cruiseAlt;
                        loc1.AirSpeed = 90;
                        aiac.aifp.waypoints.Add(loc1);
                        
                        nextHeading = aiac.helipadLoc.Heading + 180;
                        if (nextHeading > 360) nextHeading = nextHeading - 360;
                        GeoLocation fpLoc = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 2.0);
                        fpLoc.AirSpeed = 60;
                        fpLoc.Altitude =  1000 + endAlt;
                        aiac.aifp.waypoints.Add(fpLoc);

                        fpLoc = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 1.5);
                        fpLoc.AirSpeed = 30;
                        fpLoc.Altitude =  800 + endAlt;
                        aiac.aifp.waypoints.Add(fpLoc);

                        GeoLocation fpLoc1 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 1.0);
                        fpLoc1.AirSpeed = 30;
                        fpLoc1.Altitude =  500 + endAlt;
                        aiac.aifp.waypoints.Add(fpLoc1);

                        fpLoc = fpLoc1;
                        fpLoc1 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 0.75);
                        fpLoc1.AirSpeed = 30;
                        fpLoc1.Altitude =  350 + endAlt;
                        aiac.aifp.waypoints.Add(fpLoc1);

                        fpLoc = fpLoc1;
                        fpLoc1 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 0.5);
                        fpLoc1.AirSpeed = 30;
                        fpLoc1.Altitude =  250 + endAlt;
                        aiac.aifp.waypoints.Add(fpLoc1);

                        fpLoc = fpLoc1;
                        fpLoc1 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 0.25);
                        fpLoc1.AirSpeed = 25;
                        fpLoc1.Altitude =  200 + endAlt; 
                        aiac.aifp.waypoints.Add(fpLoc1);

                        fpLoc = fpLoc1;
                        fpLoc1 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 0.05);
                        fpLoc1.AirSpeed = 20;
                        fpLoc1.Altitude =  150 + endAlt;
                        aiac.aifp.waypoints.Add(fpLoc1);

                        if (!aiac.melbetraFDE)
                        {
                            aiac.helipadLoc.AirSpeed = 15;
                            aiac.helipadLoc.Altitude = 100 + endAlt;
                        }
                        else
                        {
                            // hover point before the pad
                            fpLoc1 = GeoCalc.FindPointAtDistanceFrom(aiac.helipadLoc, nextHeading, 100.0/Definitions.NmInFeet);
                            fpLoc1.AirSpeed = 5;
                            fpLoc1.Altitude = 100 + endAlt;
                            aiac.aifp.waypoints.Add(fpLoc1);
                            // last point reaches destination
                            aiac.helipadLoc.AirSpeed = 0;
                            aiac.helipadLoc.Altitude = 0;
                        }
                        aiac.aifp.waypoints.Add(aiac.helipadLoc.clone());
                        aiac.startLocation = new SIMCONNECT_DATA_INITPOSITION();
                        aiac.startLocation.Latitude = loc.Latitude;
                        aiac.startLocation.Longitude = loc.Longitude;
                        aiac.startLocation.Heading = GeoCalc.degreeBearing(loc, aiac.helipadLoc);
                        aiac.startLocation.Altitude = loc.Altitude;
                        // The helicopter starts in the air at the cruise value.
                        aiac.startLocation.OnGround = 0;
                        MainDialog.Instance.createSimObjectFIFO.Enqueue(aiac);
                        // The normal model is created as a non-ATC aircraft. The melbetraFDE model
                        // is created as a simulated object with prepareFreeze set, which
                        // FlyFsxHelo reads to freeze it on its first frame.
                        if (!aiac.melbetraFDE)
                        {
                            simconnect.AICreateNonATCAircraft(aiac.title, aiac.callsign, aiac.startLocation, MainDialog.DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT);
                        }
                        else
                        {
                            aiac.prepareFreeze = true;
                            simconnect.AICreateSimulatedObject(aiac.title, aiac.startLocation, MainDialog.DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT);
                        }
                    }
                                        
                }
                else if (aiac.isMilitary)
                {
                    // do we find a hub (may be also civillian for national guard, police ect)
                    int dist = rnd.Next(300,500);
                    // Military origins are random military hubs. The spawn point lies 25 to 99% of
                    // the capped distance out from the arrival gate, so fixed-wing inbounds also
                    // need arrivalGate.
                    AirportInformation departureAirport = profile.rwDB.GetRandomHubInBox(aiac.startLoc, dist, 150, 100, true);
                    if (departureAirport != null)
                    {
                        aiac.airline = Definitions.milCode;
                        aiac.fromICAO = departureAirport.icao;
                        aiac.fromDescription = profile.GetAirportDescriptionForIcao(aiac.fromICAO);
                        aiac.toICAO = apinfo.icao;
                        aiac.toDescription = profile.GetAirportDescriptionForIcao(aiac.toICAO);
                        aiac.aifp = new AiFlightPlan(departureAirport.icao, departureAirport.latitude, departureAirport.longitude,
                            apinfo.icao, apinfo.latitude, apinfo.longitude, 25000 + rnd.Next(15000));
                        double distance = GeoCalc.distanceFeet(apinfo.MyLocation, departureAirport.MyLocation) / Definitions.NmInFeet;
                        double heading = GeoCalc.degreeBearing(apinfo.MyLocation, departureAirport.MyLocation);
                        if (distance > profile.RadarRange)
                        {
                            distance = profile.RadarRange;
                        }
                        distance = distance * (rnd.Next(25, 100) / 100d);
                        GeoLocation loc = GeoCalc.FindPointAtDistanceFrom(aiac.arrivalGate.Point, heading, distance);
                        loc.Altitude = aiac.aifp.cruiseAlt;
                        loc.AirSpeed = 90;
                        aiac.aifp.waypoints.Add(loc);

                        aiac.aifp.writeIFRPlanToFile();
                        MainDialog.Instance.createSimObjectFIFO.Enqueue(aiac);
                        // The flight number must be numeric here, because int.Parse reads it. The
                        // plan starts at position 1.
                        simconnect.AICreateEnrouteATCAircraft(aiac.title, aiac.callsign, int.Parse(aiac.flightnumber), aiac.aifp.flightPlanFile,
                            1, false, MainDialog.DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT);
                    }
                     
                }
                else
                {
                    // do we find a land_ap in range
                    AirportInformation departureAirport = profile.rwDB.GetRandomGAAirfieldInBox(aiac.startLoc, 200f, 150f);
                    if (departureAirport != null)
                    {
                        aiac.airline = Definitions.privCode;
                        aiac.fromICAO = departureAirport.icao;
                        aiac.fromDescription = profile.GetAirportDescriptionForIcao(aiac.fromICAO);
                        aiac.toICAO = apinfo.icao;
                        aiac.toDescription = profile.GetAirportDescriptionForIcao(aiac.toICAO);
                        aiac.aifp = new AiFlightPlan(departureAirport.icao, departureAirport.latitude, departureAirport.longitude,
                            apinfo.icao, apinfo.latitude, apinfo.longitude, 5000 + rnd.Next(10000));
                        double distance = GeoCalc.distanceFeet(apinfo.MyLocation, departureAirport.MyLocation) / Definitions.NmInFeet;
                        double heading = GeoCalc.degreeBearing(apinfo.MyLocation, departureAirport.MyLocation);
                        if (distance > profile.RadarRange)
                        {
                            distance = profile.RadarRange;
                        }
                        // GA aircraft spawn farther out, at 50 to 99% of the capped distance.
                        distance = distance * (rnd.Next(50, 100) / 100d);
                        GeoLocation loc = GeoCalc.FindPointAtDistanceFrom(aiac.arrivalGate.Point, heading, distance);
                        loc.Altitude = aiac.aifp.cruiseAlt;
                        aiac.aifp.waypoints.Add(loc);
                        // With arrivalSloped set, the aircraft is created without a plan as a
                        // non-ATC aircraft at 90 kt, heading for the arrival airport. Without it,
                        // it is created enroute through ATC.
                        if (aiac.arrivalSloped)
                        {
                            aiac.startLocation = new SIMCONNECT_DATA_INITPOSITION();
                            aiac.startLocation.Latitude = loc.Latitude;
                            aiac.startLocation.Longitude = loc.Longitude;
                            aiac.startLocation.Heading = GeoCalc.degreeBearing(loc, apinfo.MyLocation);
                            aiac.startLocation.Altitude = loc.Altitude;
                            aiac.startLocation.Airspeed = 90;
                            aiac.startLocation.OnGround = 0;
                            MainDialog.Instance.createSimObjectFIFO.Enqueue(aiac);
                            simconnect.AICreateNonATCAircraft(aiac.title, aiac.callsign, aiac.startLocation, MainDialog.DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT);
                        }
                        else
                        {
                            aiac.aifp.writeIFRPlanToFile();
                            MainDialog.Instance.createSimObjectFIFO.Enqueue(aiac);
                            simconnect.AICreateEnrouteATCAircraft(aiac.title, aiac.callsign, int.Parse(aiac.flightnumber), aiac.aifp.flightPlanFile,
                                1, false, MainDialog.DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills in points from start to end, each one 15 times the current speed in feet further
        /// on. Speed and altitude are blended by the share of the distance already covered.
        /// Example: 100 kt at 2000 ft going to 50 kt at 0 ft over 6000 ft. The first step is 1500
        /// ft, leaving 4500 ft, so the ratio is 0.75, giving 87.5 kt and 1500 ft; the next step is
        /// about 1312 ft.
        /// </summary>
        private List<GeoLocation> FillUpRoute(GeoLocation start, GeoLocation end)
        {
            List<GeoLocation> route = new List<GeoLocation>();
            route.Add(start);
            GeoLocation newLoc = start.clone();
            double speed = start.AirSpeed;
            double alt = start.Altitude;
            double fullDist = GeoCalc.distanceFeet(start, end);
            double rest = fullDist;
            double stepFeet = speed * 15;
            while (rest > stepFeet)
            {
                double heading = GeoCalc.degreeBearing(newLoc, end);
                newLoc = GeoCalc.FindPointAtDistanceFrom(newLoc, heading, stepFeet/ Definitions.NmInFeet);
                rest = GeoCalc.distanceFeet(newLoc, end);
                double restRatio = rest / fullDist;
                speed = start.AirSpeed - (start.AirSpeed - end.AirSpeed) * (1 - restRatio);
                newLoc.AirSpeed = speed;
                alt = start.Altitude - (start.Altitude - end.Altitude) * (1 - restRatio);
                newLoc.Altitude = alt;
                route.Add(newLoc);
                stepFeet = speed * 15;
            }
            route.Add(end);
            return route;
        }



        /// <summary>
        /// Sends the plan as waypoints whose altitudes are above ground, followed by a final point
        /// on helipadLoc at 0 ft and 0 kt without the AGL flag. helipadLoc must therefore be set.
        /// Systems events go out before the list, so the object has power, lights, engines and gear
        /// up when it starts on the waypoints.
        /// </summary>
        public void ChangeFlightplanIntoWpListAGL(AiAircraft aircraft)
        {
            if (aircraft.aifp != null)
            {
                List<SIMCONNECT_DATA_WAYPOINT> wpList = new List<SIMCONNECT_DATA_WAYPOINT>();
                SIMCONNECT_DATA_WAYPOINT wp = new SIMCONNECT_DATA_WAYPOINT();
                for (int i = 0; i < aircraft.aifp.waypoints.Count; i++)
                {
                    GeoLocation loc = aircraft.aifp.waypoints[i];
                    wp = new SIMCONNECT_DATA_WAYPOINT();
                    wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL);
                    wp.Latitude = loc.Latitude;
                    wp.Longitude = loc.Longitude;
                    wp.Altitude = loc.Altitude;
                    wp.ktsSpeed = loc.AirSpeed;
                    wpList.Add(wp);
                }
                wp = new SIMCONNECT_DATA_WAYPOINT();
                wp.Flags = (uint)SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED;
                wp.Latitude = aircraft.helipadLoc.Latitude;
                wp.Longitude = aircraft.helipadLoc.Longitude;
                wp.Altitude = 0;
                wp.ktsSpeed = 0;
                wpList.Add(wp);

                SIMCONNECT_DATA_WAYPOINT[] waypoints = new SIMCONNECT_DATA_WAYPOINT[wpList.Count];
                int count = 0;
                foreach (SIMCONNECT_DATA_WAYPOINT wp1 in wpList)
                {
                    if (count == waypoints.Length) break;
                    waypoints[count++] = wp1;
                }
                // Battery, strobes, beacon and nav lights are set on (the *_SET events with 1),
                // so repeated sends keep them on.
                object[] waypointParameters = new object[waypoints.Length];
                waypoints.CopyTo(waypointParameters, 0);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.MASTER_BATTERY_SET, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.STROBES_SET, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.BEACON_LIGHTS_SET, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.NAV_LIGHTS_SET, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.ENGINE_START, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.GEAR_UP, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, aircraft.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, waypointParameters);
                if (Definitions.logSendWaypoints && MainDialog.Instance.followedAi == aircraft)
                {
                    string txtWp = "";
                    for (int i = 0; i < waypoints.Length; i++)
                    {
                        txtWp = txtWp + waypoints[i].Altitude + "/" + waypoints[i].ktsSpeed + "/" + waypoints[i].Flags + ", ";
                    }
                    profile.logIt(aircraft.callsign + " ChangeFlightplanIntoWpListAGL " + aircraft.trafficState.ToString() + " " + txtWp);
                }
            }
        }

        /// <summary>
        /// Sends the plan as waypoints with MSL altitudes. A point at altitude 0 is a ground point.
        /// While LANDING, the first ground point after an airborne point also gets the AGL and
        /// vertical-speed flags. For example, 3000, 1500, 0, 0 while landing flags the third point
        /// as touchdown and the fourth as plain ground.
        /// </summary>
        public void ChangeFlightplanIntoWpListMSL(AiAircraft aircraft)
        {
            if (aircraft.aifp != null)
            {
                List<SIMCONNECT_DATA_WAYPOINT> wpList = new List<SIMCONNECT_DATA_WAYPOINT>();
                SIMCONNECT_DATA_WAYPOINT wp = new SIMCONNECT_DATA_WAYPOINT();
                for (int i = 0; i < aircraft.aifp.waypoints.Count; i++)
                {
                    GeoLocation loc = aircraft.aifp.waypoints[i];
                    wp = new SIMCONNECT_DATA_WAYPOINT();
                    if (loc.Altitude == 0)
                    {
                        // wpList gains exactly one entry per loop pass, so wpList[i - 1] is the
                        // point just before this one.
                        if (i > 0 && wpList[i - 1].Altitude > 0 && aircraft.trafficState == TRAFFICSTATE.LANDING)
                        {
                            wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.COMPUTE_VERTICAL_SPEED | SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL | SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND);
                        }
                        else
                        {
                            wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND);
                        }
                    }
                    else
                    {
                        wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.COMPUTE_VERTICAL_SPEED);
                    }
                    wp.Latitude = loc.Latitude;
                    wp.Longitude = loc.Longitude;
                    wp.Altitude = loc.Altitude;
                    wp.ktsSpeed = loc.AirSpeed;
                    wpList.Add(wp);
                }
                SIMCONNECT_DATA_WAYPOINT[] waypoints = new SIMCONNECT_DATA_WAYPOINT[wpList.Count];
                int count = 0;
                foreach (SIMCONNECT_DATA_WAYPOINT wp1 in wpList)
                {
                    if (count == waypoints.Length) break;
                    waypoints[count++] = wp1;
                }
                object[] waypointParameters = new object[waypoints.Length];
                waypoints.CopyTo(waypointParameters, 0);
                // Battery, strobes, beacon and nav lights are set on (the *_SET events with 1),
                // so repeated sends keep them on.
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.MASTER_BATTERY_SET, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.STROBES_SET, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.BEACON_LIGHTS_SET, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.NAV_LIGHTS_SET, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.ENGINE_START, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                // Unlike the AGL variant, this one lowers flaps instead of raising the gear.
                simconnect.TransmitClientEvent(aircraft.objectId, MainDialog.EVENTS.FLAPS_DOWN, 1, MainDialog.NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, aircraft.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, waypointParameters);
                if (Definitions.logSendWaypoints && MainDialog.Instance.followedAi == aircraft)
                {
                    string txtWp = "";
                    for (int i = 0; i < waypoints.Length; i++)
                    {
                        txtWp = txtWp + waypoints[i].Altitude + "/" + waypoints[i].ktsSpeed + "/" + waypoints[i].Flags + ", ";
                    }
                    profile.logIt(aircraft.callsign + " ChangeFlightplanIntoWpListMSL " + aircraft.trafficState.ToString() + " " + txtWp);
                }
            }
        }

        /// <summary>
        /// Drains every finished route each tick. New aircraft are created enroute through ATC at
        /// the computed plan position. Aircraft that already have an object only get the new plan
        /// file, and in hybrid mode only while on the ground.
        /// </summary>
        private void RouteFinderTimer_Tick(object sender, EventArgs e)
        {
            if (this._StopMe)
            {
                this.routeFinderTimer.Stop();
                return;
            }
            AiAircraft aircraft;
            while (MainDialog.Instance._RouteResultQueue.TryDequeue(out aircraft))
            {
                if (aircraft != null)
                {
                    // Exceptions are caught per aircraft, so one failing item is logged and the
                    // loop goes on with the next one in the queue.
                    try
                    {
                        // set position on that flightplan, if change requested too late this will set the plane in the middle of the plan, if too early wee set it to number 1
                        if (GeoCalc.distanceFeet(aircraft.startLoc, new GeoLocation(aircraft.aifp.dplat, aircraft.aifp.dplon)) < 15 * Definitions.NmInFeet)
                        {
                            aircraft.aifp.fpPos = 0;
                        }
                        else if(aircraft.aifp.fpPos<0)
                        {
                            aircraft.aifp.fpPos = aircraft.aifp.SetLocationOnFlightplan(aircraft.startLoc);
                        }

                        // A flight number that does not parse falls back to 1 instead of failing
                        // the creation.
                        int flightNumber = 1;
                        try
                        {
                            flightNumber = int.Parse(aircraft.flightnumber);
                        }
                        catch 
                        {
                        }
                        aircraft.aifp.writeIFRPlanToFile();
                        // An object id of 0 or Definitions.createId is treated as having no
                        // simulator object yet, so a new enroute aircraft is requested instead of
                        // a plan change.
                        if (aircraft.objectId == 0 || aircraft.objectId == Definitions.createId)
                        {
                            MainDialog.Instance.createSimObjectFIFO.Enqueue(aircraft);
                            this.simconnect.AICreateEnrouteATCAircraft(aircraft.title, aircraft.callsign, flightNumber, aircraft.aifp.flightPlanFile,
                            aircraft.aifp.fpPos, false, MainDialog.DATA_REQUESTS.CREATE_SIMAI_AIRCRAFT);
                            if (Definitions.logCreates) profile.logIt("SimAi enroute enqueue: " + aircraft.callsign);
                            // The state is set right after the request, before the object id
                            // arrives.
                            aircraft.trafficState = TRAFFICSTATE.SIMAI_ENROUTE;
                            // waypoints are calculated against the directfrom/to iaps
                            int fpPos = Convert.ToInt32(aircraft.aifp.fpPos);
                            double uDist = GeoCalc.distanceFeet(MainDialog.Instance.userPosition, aircraft.startLoc);
                            double aDist = GeoCalc.distanceFeet(new GeoLocation(aircraft.aifp.dplat, aircraft.aifp.dplon), aircraft.startLoc);
                            double uDistCenter = GeoCalc.distanceFeet(new GeoLocation(aircraft.aifp.dplat, aircraft.aifp.dplon), MainDialog.Instance.userPosition);
                            // The distances are computed only for the log below. With fpPos past
                            // the first point they are measured from the previous waypoint, and
                            // with fpPos beyond the list from the arrival airport.
                            if (fpPos > 0)
                            {
                                if (fpPos < aircraft.aifp.waypoints.Count)
                                {
                                    GeoLocation loc = aircraft.aifp.waypoints[fpPos - 1];
                                    aDist = GeoCalc.distanceFeet(loc, aircraft.startLoc);
                                    uDistCenter = GeoCalc.distanceFeet(loc, MainDialog.Instance.userPosition);
                                }
                                else
                                {
                                    aDist = GeoCalc.distanceFeet(new GeoLocation(aircraft.aifp.aplat, aircraft.aifp.aplon), aircraft.startLoc);
                                    uDistCenter = GeoCalc.distanceFeet(new GeoLocation(aircraft.aifp.aplat, aircraft.aifp.aplon), MainDialog.Instance.userPosition);
                                }
                            }
                            // The count in the log adds 2 to the waypoint count, one each for the
                            // departure and arrival airports.
                            if (Definitions.logCreates) profile.logIt("CreatePlane: " + aircraft.icao24 + " " + aircraft.callsign + " "
                                + aircraft.fromICAO.Substring(0, 4) + " " + aircraft.toICAO.Substring(0, 4) + " fppos: " + aircraft.aifp.fpPos + " in " + (aircraft.aifp.waypoints.Count + 2) +
                                " cdist: " + Math.Round(uDistCenter / Definitions.NmInFeet, 0) +
                                " adist: " + Math.Round(aDist / Definitions.NmInFeet, 0) +
                                " mydist: " + Math.Round(uDist / Definitions.NmInFeet, 0) +
                                " alt: " + Math.Round(aircraft.startLoc.Altitude, 0) + " altfp: " + aircraft.aifp.cruiseAlt + " " + aircraft.title + " " + aircraft.aifp.flightPlanFile);
                            MainDialog.Instance.AddToCreateLog("plan enroute <" + aircraft.title + "> <" + aircraft.callsign + "> <" + aircraft.aifp.flightPlanFile + "> <" + aircraft.aifp.icaoDep + " - " + aircraft.aifp.icaoArr + "> <" + MainDialog.Instance.createSimObjectFIFO.Count + "> <" + 1 + ">");
                        }
                        else
                        {
                            if (Definitions.logCreates) profile.logIt("SimAi update flight plan to: " + aircraft.callsign + ": " + aircraft.originalFrom + " - " + aircraft.originalTo);
                            // A bound aircraft gets the new plan file when it is on the ground, or
                            // in any mode except hybrid.
                            if (aircraft.currentLoc.OnGround == 1 || profile.mode != OPERATION_MODE.HYBRID)
                            {
                                this.simconnect.AISetAircraftFlightPlan(aircraft.objectId, aircraft.aifp.flightPlanFile, MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);
                            }
                        }
                    }
                    catch (COMException ex)
                    {
                        // The timer keeps running; a replaced handler is stopped through _StopMe.
                        profile.logIt("RouteFinderTimer: " + aircraft.callsign + " " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        profile.logIt("RouteFinderTimer: " + aircraft.callsign + " " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// In LIVE mode the aircraft is created again as non-ATC at its last known position,
        /// reusing startLocation. In SIMAI mode it goes through dispatchWithFlightPlan again, and
        /// that result is not used. In any other mode nothing happens.
        /// </summary>
        public void RecreateAiAircraft(AiAircraft newAc)
        {
            if (profile.mode == OPERATION_MODE.LIVE)
            {
                newAc.startLocation.Altitude = Math.Round(newAc.currentLoc.Altitude, 0);
                newAc.startLocation.Latitude = newAc.currentLoc.Latitude;
                newAc.startLocation.Longitude = newAc.currentLoc.Longitude;
                newAc.startLocation.Pitch = newAc.currentLoc.Pitch;
                newAc.startLocation.Bank = newAc.currentLoc.Bank;
                newAc.startLocation.Heading = newAc.currentLoc.Heading;
                newAc.startLocation.OnGround = Convert.ToUInt32(newAc.currentLoc.OnGround);
                newAc.startLocation.Airspeed = Convert.ToUInt32(newAc.currentLoc.AirSpeed);
                if (newAc.callsign == null) newAc.callsign = "N/A";
                if (newAc.callsign.Length > 10) newAc.callsign = newAc.callsign.Substring(0, 10);
                if (Definitions.logCreates)
                {
                    profile.logIt("rca<" + newAc.title + "> <" + newAc.callsign + ">");
                    profile.logIt(newAc.startLocation.Latitude + " " + newAc.startLocation.Longitude + " " +
                        newAc.startLocation.Altitude + " " + newAc.startLocation.Airspeed + " " + newAc.startLocation.Heading);
                }
                MainDialog.Instance.AddToCreateLog("live 2 <" + newAc.title + "> <" + newAc.callsign + "> <" + newAc.startLocation.Latitude + " " + newAc.startLocation.Longitude + " " + newAc.startLocation.Altitude + " " + newAc.startLocation.Airspeed + " " + newAc.startLocation.Heading + ">");
                MainDialog.Instance.createSimObjectFIFO.Enqueue(newAc);
                simconnect.AICreateNonATCAircraft(newAc.title, newAc.callsign, newAc.startLocation, MainDialog.DATA_REQUESTS.CREATE_LIVE_AIRCRAFT);
                if (Definitions.logCreates) profile.logIt("recreate enqueue: " + newAc.callsign);
            }
            if (profile.mode == OPERATION_MODE.SIMAI)
            {
                dispatchWithFlightPlan(newAc);
            }
        }

        /// <summary>
        /// Binds a newly created live or waypoint-driven object to the oldest aircraft on the FIFO.
        /// It adds the aircraft to liveAI, replaces any static aircraft standing on the same spot,
        /// sends the first waypoints and starts once-a-second data. Returns the aircraft's icao24,
        /// or null when the FIFO was empty.
        /// </summary>
        public string createWaypointsForAi(uint objectId)
        {
            AiAircraft createdAi;
            if (MainDialog.Instance.DequeueCreatedAc(out createdAi))
            {
                if (Definitions.logCreates) profile.logIt("live dequeue " + createdAi.callsign);
                createdAi.objectId = objectId;
                if (UnableToCreate.ContainsKey(createdAi.icao24))
                {
                    UnableToCreate.Remove(createdAi.icao24);
                }
                if (profile.AddFlightInfo)
                {
                    // With AddFlightInfo on, a flight plan is attached as well, so the simulator
                    // can show the route of this waypoint-driven aircraft.
                    SetFlightPlanForLiveAi(createdAi);
                }
                if (profile.UseLongAirlineNames)
                {
                    assignNameToAi(createdAi);
                }
                liveAI.Add(createdAi);
                MainDialog.Instance.RemoveFromCreateBuffer(createdAi.icao24, 0);

                // if a matching static aircraft exists set the dispached offline owner to occupied
                foreach (AiAircraft ac in staticAircraft)
                {
                    // The first static aircraft within 50 ft of the start is replaced. The break
                    // straight after removeAI matters: removeAI takes that aircraft out of
                    // staticAircraft through StopDataLoops, and carrying on through the changed
                    // list would throw.
                    if (GeoCalc.distanceFeet(createdAi.startLoc, ac.startLoc) < 50)
                    {
                        removeAI(ac.objectId, 23);
                        if (createdAi.departureGate == null)
                        {
                            break;
                        }
                        // The departure gate is marked as held by the new object id, so a later
                        // StopDataLoops of this aircraft frees it again.
                        createdAi.departureGate.Occupied = true;
                        createdAi.departureGate.OccupiedById = createdAi.objectId;
                        break;
                    }
                }
                if (createdAi.trafficState != TRAFFICSTATE.PARKED)
                {
                    // Hybrid aircraft and aircraft in a takeoff roll get their whole real-world
                    // route, which empties realWorldRoute. Other non-parked aircraft get only
                    // their next waypoint. An aircraft at PUSHBACK_START gets nothing here.
                    if (profile.mode == OPERATION_MODE.HYBRID || createdAi.trafficState == TRAFFICSTATE.TAKEOFF_ROLL)
                    {
                        SendWaypointListToPlane(createdAi);
                    }
                    else if (createdAi.trafficState != TRAFFICSTATE.PUSHBACK_START)
                    {
                        SendWaypointsToPlane(createdAi); // from fdr update in existing FP mode ... the follow the leader player
                    }
                }
                // The slot is chosen after the aircraft joined liveAI. Without a free native slot
                // no data request is started.
                int freeOffset = this.GetFreeDataRequestOffset();
                if (freeOffset != -1)
                {
                    createdAi.baseDataRequest = MainDialog.DATA_REQUESTS.NATIVE_AI_DATA_BASE;
                    createdAi.dataRequestOffset = freeOffset;
                    simconnect.RequestDataOnSimObject(createdAi.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT,
                    createdAi.objectId, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                    createdAi.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                }
                return createdAi.icao24;
            }
            return null;
        }

        /// <summary>
        /// Replaces a SimAI object by the newly created live one: the old object id is removed, the
        /// new id bound, and the real-world route sent. The aircraft is not added to liveAI here,
        /// so it keeps the list membership it already had.
        /// </summary>
        public void SwitchToLiveAi(uint objectId)
        {
            AiAircraft createdAi;
            if (MainDialog.Instance.DequeueCreatedAc(out createdAi))
            {
                if (Definitions.logCreates) profile.logIt("switch dequeue " + createdAi.callsign);
                simconnect.AIRemoveObject(createdAi.objectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                createdAi.objectId = objectId;
                if (profile.AddFlightInfo)
                {
                    SetFlightPlanForLiveAi(createdAi);
                }
                if (profile.UseLongAirlineNames)
                {
                    assignNameToAi(createdAi);
                }
                SendWaypointListToPlane(createdAi);
                int freeOffset = this.GetFreeDataRequestOffset();
                if (freeOffset != -1)
                {
                    createdAi.baseDataRequest = MainDialog.DATA_REQUESTS.NATIVE_AI_DATA_BASE;
                    createdAi.dataRequestOffset = freeOffset;
                    simconnect.RequestDataOnSimObject(createdAi.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT,
                    createdAi.objectId, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                    createdAi.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                }
            }
        }

        /// <summary>
        /// The reverse swap, from a live object to a new SimAI one: the old object is removed and
        /// the new id bound. The ATC name is set only when long airline names are on, and then
        /// once-a-second data starts.
        /// </summary>
        public void SwitchToSimAi(uint objectId)
        {
            AiAircraft createdAi;
            if (MainDialog.Instance.DequeueCreatedAc(out createdAi))
            {
                if (Definitions.logCreates) profile.logIt("SimAi switch dequeue " + createdAi.callsign + " " + createdAi.fromICAO + " " + createdAi.toICAO);
                simconnect.AIRemoveObject(createdAi.objectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                createdAi.objectId = objectId;
                if (profile.UseLongAirlineNames)
                {
                    MainDialog.nameStruct ns = new MainDialog.nameStruct();
                    ns.atcId = CutToLength(createdAi.callsign, 10);
                    // The flight number is the callsign after the airline ICAO prefix, e.g. a
                    // 3-letter code plus 1234 -> 1234; a callsign shorter than the prefix takes
                    // the flight number.
                    if (createdAi.airline != null && createdAi.airline.Name != null && createdAi.callsign.Length >= createdAi.airline.ICAO.Length)
                    {
                        ns.atcAirline = CutToLength(createdAi.airline.Name, 50);
                        ns.flightNumber = CutToLength(createdAi.callsign.Substring(createdAi.airline.ICAO.Length), 6);
                    }
                    else
                    {
                        ns.flightNumber = CutToLength(createdAi.flightnumber, 6);
                    }
                    if (!profile.UseLongAirlineNames && createdAi.atcAirline != null && createdAi.atcAirline.Length > 0)
                    {
                        ns.atcAirline = CutToLength(createdAi.atcAirline, 50).ToUpper();
                    }
                    if (Definitions.logCreates) profile.logIt("<" + ns.atcId + "><" + ns.atcAirline + "><" + ns.flightNumber + ">");

                    simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.ACNAME, objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, ns);
                }
                int freeOffset = this.GetFreeDataRequestOffset();
                if (freeOffset != -1)
                {
                    createdAi.baseDataRequest = MainDialog.DATA_REQUESTS.NATIVE_AI_DATA_BASE;
                    createdAi.dataRequestOffset = freeOffset;
                    simconnect.RequestDataOnSimObject(createdAi.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT,
                    createdAi.objectId, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                    createdAi.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                }
            }
        }


        /// <summary>
        /// Hybrid mode, from the per-second poll of an airborne aircraft: a SimAI departure that
        /// passes HybridDepartureThresholdDist nm from its departure airport (or
        /// HybridDepartureThresholdAlt ft when HybridDepartureSwitchByDist is off) is replaced by
        /// a live aircraft at its position (SwitchToLiveAi binds it); a live aircraft descending
        /// below HybridApproachThreshold ft gets a plan from its position to its destination and is
        /// replaced by a SimAI aircraft (SwitchToSimAi binds it). The mode changes when the request
        /// is sent, so the check does not fire again while it is pending.
        /// </summary>
        public void CheckHybridSwitch(AiAircraft ac)
        {
            // Nothing switches outside hybrid mode, on the ground, before an object is bound, or
            // while the aircraft is parked.
            if (profile.mode != OPERATION_MODE.HYBRID || ac.currentLoc == null || ac.currentLoc.OnGround == 1 ||
                ac.objectId == 0 || ac.objectId == Definitions.createId || ac.trafficState == TRAFFICSTATE.PARKED)
            {
                return;
            }
            if (ac.mode == OPERATION_MODE.SIMAI && !ac.switchedToLive && ac.aifp != null)
            {
                double depDist = GeoCalc.distanceFeet(ac.currentLoc, new GeoLocation(ac.aifp.dplat, ac.aifp.dplon));
                // Only a departure, still nearer its departure than its destination.
                if (depDist > GeoCalc.distanceFeet(ac.currentLoc, new GeoLocation(ac.aifp.aplat, ac.aifp.aplon)) ||
                    (profile.HybridDepartureSwitchByDist ? depDist < profile.HybridDepartureThresholdDist * Definitions.NmInFeet
                    : ac.currentLoc.Altitude < profile.HybridDepartureThresholdAlt))
                {
                    return;
                }
                // Mode and flag change before the create request goes out, so later calls cannot
                // switch the aircraft again while it waits for the new object.
                ac.mode = OPERATION_MODE.LIVE;
                ac.switchedToLive = true;
                ac.trafficState = TRAFFICSTATE.ENROUTE;
                // The real-world points gathered while SimAI flew it lie behind; the latest stays.
                if (ac.realWorldRoute.Count > 1)
                {
                    ac.realWorldRoute.RemoveRange(0, ac.realWorldRoute.Count - 1);
                }
                ac.startLocation = new SIMCONNECT_DATA_INITPOSITION();
                ac.startLocation.Latitude = ac.currentLoc.Latitude;
                ac.startLocation.Longitude = ac.currentLoc.Longitude;
                ac.startLocation.Altitude = Math.Round(ac.currentLoc.Altitude, 0);
                ac.startLocation.Heading = ac.currentLoc.Heading;
                ac.startLocation.Airspeed = Convert.ToUInt32(ac.currentLoc.AirSpeed);
                if (Definitions.logCreates) profile.logIt("Hybrid switch to live: " + ac.callsign);
                MainDialog.Instance.createSimObjectFIFO.Enqueue(ac);
                simconnect.AICreateNonATCAircraft(ac.title, ac.callsign, ac.startLocation, MainDialog.DATA_REQUESTS.SWITCH_TO_LIVE_AIRCRAFT);
            }
            else if (ac.mode == OPERATION_MODE.LIVE && ac.currentLoc.Altitude < profile.HybridApproachThreshold &&
                ac.currentLoc.VerticalSpeed < -500 && ac.trafficState != TRAFFICSTATE.TOUCHDOWN_PREPARED && ac.trafficState != TRAFFICSTATE.TOUCHDOWN_SET)
            {
                // UpdateFlightPlan leaves the plan alone when it finds no airports.
                AiFlightPlan livePlan = ac.aifp;
                // aifp is cleared first so that a null afterwards means no plan was built. The old
                // plan is then put back and the aircraft stays live.
                ac.aifp = null;
                // create is false, so no route request is queued; the enroute creation follows
                // directly below.
                UpdateFlightPlan(ac, false);
                if (ac.aifp == null)
                {
                    ac.aifp = livePlan;
                    return;
                }
                ac.aifp.writeIFRPlanToFile();
                int flightNumber;
                if (!int.TryParse(ac.flightnumber, out flightNumber))
                {
                    flightNumber = 1;
                }
                ac.mode = OPERATION_MODE.SIMAI;
                ac.trafficState = TRAFFICSTATE.SIMAI_ENROUTE;
                if (Definitions.logCreates) profile.logIt("Hybrid switch to SimAi: " + ac.callsign + " " + ac.aifp.icaoDep + " - " + ac.aifp.icaoArr);
                MainDialog.Instance.createSimObjectFIFO.Enqueue(ac);
                // fpPos comes from UpdateFlightPlan, which sets 1 in hybrid mode, so the SimAI
                // aircraft starts after its current position.
                simconnect.AICreateEnrouteATCAircraft(ac.title, ac.callsign, flightNumber, ac.aifp.flightPlanFile, ac.aifp.fpPos, false,
                    MainDialog.DATA_REQUESTS.SWITCH_TO_SIMAI_AIRCRAFT);
            }
        }

        /// <summary>
        /// Builds the ATC name of a bound object: the callsign cut to 10 characters, the airline
        /// name and a flight number, all cut to their lengths. callsign must not be null here,
        /// because its Length is read.
        /// </summary>
        public void assignNameToAi(AiAircraft createdAi)
        {
            MainDialog.nameStruct ns = new MainDialog.nameStruct();
            ns.atcId = CutToLength(createdAi.callsign, 10);
            // protect against empty callsign ATC LIKE
            if (createdAi.airline != null && createdAi.airline.Name != null && createdAi.callsign.Length > 4)
            {
                ns.atcAirline = CutToLength(createdAi.airline.Name, 50);
                // Example: with a three-letter airline ICAO, a callsign made of that code plus
                // 1234 gives the flight number 1234. This branch needs a callsign longer than 4
                // characters.
                ns.flightNumber = CutToLength(createdAi.callsign.Substring(createdAi.airline.ICAO.Length), 6);
            }
            else
            {
                ns.flightNumber = CutToLength(createdAi.flightnumber, 6);
            }
            // With long names off, a set atcAirline replaces the airline name in upper case.
            if (!profile.UseLongAirlineNames && createdAi.atcAirline != null && createdAi.atcAirline.Length > 0)
            {
                ns.atcAirline = CutToLength(createdAi.atcAirline, 50).ToUpper();
            }
            simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.ACNAME, createdAi.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, ns);
        }

        /// <summary>
        /// Binds a new SimAI object to the oldest FIFO aircraft. It sets the ATC name when long
        /// names are on, adds the aircraft to liveAI, attaches the plan file again unless the
        /// aircraft is parked, and starts once-a-second data. Returns icao24, or null when the FIFO
        /// was empty.
        /// </summary>
        public string assignIdToAi(uint objectId)
        {
            AiAircraft createdAi;
            if (MainDialog.Instance.DequeueCreatedAc(out createdAi))
            {
                if (Definitions.logCreates) profile.logIt("SimAi dequeue " + createdAi.callsign + " " + createdAi.fromICAO + " " + createdAi.toICAO);
                createdAi.objectId = objectId;
                if (UnableToCreate.ContainsKey(createdAi.icao24))
                {
                    UnableToCreate.Remove(createdAi.icao24);
                }
                if (profile.UseLongAirlineNames)
                {
                    MainDialog.nameStruct ns = new MainDialog.nameStruct();
                    ns.atcId = CutToLength(createdAi.callsign, 10);
                    if (createdAi.airline != null && createdAi.airline.Name != null && createdAi.callsign.Length >= createdAi.airline.ICAO.Length)
                    {
                        ns.atcAirline = CutToLength(createdAi.airline.Name, 50);
                        ns.flightNumber = CutToLength(createdAi.callsign.Substring(createdAi.airline.ICAO.Length), 6);
                    }
                    else
                    {
                        ns.flightNumber = CutToLength(createdAi.flightnumber, 6);
                    }
                    if (!profile.UseLongAirlineNames && createdAi.atcAirline != null && createdAi.atcAirline.Length > 0)
                    {
                        ns.atcAirline = CutToLength(createdAi.atcAirline, 50).ToUpper();
                    }
                    if (Definitions.logCreates) profile.logIt("<" + ns.atcId + "><" + ns.atcAirline + "><" + ns.flightNumber + ">");

                    simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.ACNAME, objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, ns);
                }
                if (Definitions.logCreates) profile.logIt("Assigned " + createdAi.callsign + " to " + createdAi.icao24);
                // The second argument is 1 here and 0 in createWaypointsForAi.
                MainDialog.Instance.RemoveFromCreateBuffer(createdAi.icao24, 1);
                liveAI.Add(createdAi);
                if (createdAi.trafficState != TRAFFICSTATE.PARKED)
                {
                    if (createdAi.aifp != null)
                    {
                        simconnect.AISetAircraftFlightPlan(createdAi.objectId, createdAi.aifp.flightPlanFile, MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);
                    }
                }
                int freeOffset = this.GetFreeDataRequestOffset();
                if (freeOffset != -1)
                {
                    createdAi.baseDataRequest = MainDialog.DATA_REQUESTS.NATIVE_AI_DATA_BASE;
                    createdAi.dataRequestOffset = freeOffset;
                    simconnect.RequestDataOnSimObject(createdAi.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT,
                        createdAi.objectId, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                    createdAi.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
                }
                return createdAi.icao24;
            }
            return null;
        }



        

        /// <summary>
        /// Sends exactly one on-ground waypoint, with the AGL flag set, at the point's altitude and
        /// speed.
        /// </summary>
        public void SendSingleWaypointToPlane(uint objectId, GeoLocation point)
        {
            SIMCONNECT_DATA_WAYPOINT[] waypoints = new SIMCONNECT_DATA_WAYPOINT[1];
            SIMCONNECT_DATA_WAYPOINT wp = new SIMCONNECT_DATA_WAYPOINT();
            wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL | SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND);
            wp.Altitude = point.Altitude;
            wp.Latitude = point.Latitude;
            wp.Longitude = point.Longitude;
            wp.ktsSpeed = point.AirSpeed;
            waypoints[0] = wp;
            object[] waypointParameters = new object[waypoints.Length];
            waypoints.CopyTo(waypointParameters, 0);
            simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, waypointParameters);
            // The waypoint log is written only for the aircraft the dialog currently follows.
            if (Definitions.logSendWaypoints && MainDialog.Instance.followedAi != null
                && MainDialog.Instance.followedAi.objectId == objectId)
            {
                string txtWp="";
                for (int i = 0; i < waypoints.Length; i++)
                {
                    txtWp = txtWp + waypoints[i].Altitude + "/" + waypoints[i].ktsSpeed + "/" + waypoints[i].Flags + ", ";
                }
                profile.logIt(MainDialog.Instance.followedAi.callsign + " SendSingleWaypointToPlane " + MainDialog.Instance.followedAi.trafficState.ToString() + " " + txtWp);
            }
        }

        /// <summary>
        /// Sends a taxi-in route with every point on the ground.
        /// </summary>
        public void SendTaxiInWaypointsToPlane(uint objectId, List<GeoLocation> route, double distToStart, double turnOffDegrees)
        {
            List<SIMCONNECT_DATA_WAYPOINT> wpList = new List<SIMCONNECT_DATA_WAYPOINT>();
            int i = 0;
            foreach (GeoLocation loc in route)
            {
                SIMCONNECT_DATA_WAYPOINT wp = new SIMCONNECT_DATA_WAYPOINT();
                wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND);
                wp.Altitude = 0;
                wp.Latitude = loc.Latitude;
                wp.Longitude = loc.Longitude;
                if (i == 0)
                {
                    // The first point is taken at 20 kt when it is under 2500 ft away or the turn
                    // off the runway is sharper than 45 degrees. Otherwise it is taken at 40 kt.
                    if (distToStart < 2500 || turnOffDegrees > 45)
                    {
                        wp.ktsSpeed = 20;
                    }
                    else
                    {
                        wp.ktsSpeed = 40;
                    }
                }
                else
                {
                    // Later points slow down near the end of the route: 20 kt normally, 10 kt
                    // within 600 ft and 5 kt within 200 ft. A point 400 ft out gets 10 kt, and the
                    // last point, at distance 0, gets 5 kt.
                    double distToEnd = GeoCalc.distanceFeet(loc, route[route.Count - 1]);
                    if (distToEnd < 600)
                    {
                        wp.ktsSpeed = 10;
                        if (distToEnd < 200)
                        {
                            wp.ktsSpeed = 5;
                        }
                    }
                    else
                    {
                        wp.ktsSpeed = 20;
                    }
                }
                wpList.Add(wp);
                i++;
            }
            SIMCONNECT_DATA_WAYPOINT[] waypoints = new SIMCONNECT_DATA_WAYPOINT[wpList.Count];
            int count = 0;
            foreach (SIMCONNECT_DATA_WAYPOINT wp1 in wpList)
            {
                waypoints[count++] = wp1;
            }
            object[] waypointParameters = new object[waypoints.Length];
            waypoints.CopyTo(waypointParameters, 0);
            simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, waypointParameters);
            if (Definitions.logSendWaypoints && MainDialog.Instance.followedAi != null
                && MainDialog.Instance.followedAi.objectId == objectId)
            {
                string txtWp = "";
                for (int j = 0; j < waypoints.Length; j++)
                {
                    txtWp = txtWp + waypoints[j].Altitude + "/" + waypoints[j].ktsSpeed + "/" + waypoints[j].Flags + ", ";
                }
                profile.logIt(MainDialog.Instance.followedAi.callsign + " SendTaxiInWaypointsToPlane " + MainDialog.Instance.followedAi.trafficState.ToString() + " " + txtWp);
            }
        }

        /// <summary>
        /// Every point carries the REVERSE and ON_GROUND flags and the same speed, so the aircraft
        /// is pushed back along the route.
        /// </summary>
        public void SendTugRoute(uint objectId, List<GeoLocation> route, double speed)
        {
            List<SIMCONNECT_DATA_WAYPOINT> wpList = new List<SIMCONNECT_DATA_WAYPOINT>();
            int i = 0;
            foreach (GeoLocation loc in route)
            {
                SIMCONNECT_DATA_WAYPOINT wp = new SIMCONNECT_DATA_WAYPOINT();
                wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND | SIMCONNECT_WAYPOINT_FLAGS.REVERSE);
                wp.Altitude = 0;
                wp.Latitude = loc.Latitude;
                wp.Longitude = loc.Longitude;
                wp.ktsSpeed = speed;
                wpList.Add(wp);
                i++;
            }
            SIMCONNECT_DATA_WAYPOINT[] waypoints = new SIMCONNECT_DATA_WAYPOINT[wpList.Count];
            int count = 0;
            foreach (SIMCONNECT_DATA_WAYPOINT wp1 in wpList)
            {
                waypoints[count++] = wp1;
            }
            object[] waypointParameters = new object[waypoints.Length];
            waypoints.CopyTo(waypointParameters, 0);
            simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, waypointParameters);
            if (Definitions.logSendWaypoints && MainDialog.Instance.followedAi != null
                && MainDialog.Instance.followedAi.objectId == objectId)
            {
                string txtWp = "";
                for (int j = 0; j < waypoints.Length; j++)
                {
                    txtWp = txtWp + waypoints[j].Altitude + "/" + waypoints[j].ktsSpeed + "/" + waypoints[j].Flags + ", ";
                }
                profile.logIt(MainDialog.Instance.followedAi.callsign + " SendTugRoute " + MainDialog.Instance.followedAi.trafficState.ToString() + " " + txtWp);
            }
        }

        /// <summary>
        /// Sends a taxi-out route at each point's ground speed. It records the route's last point,
        /// and the route must not be empty, because wpList[Count - 1] is read.
        /// </summary>
        public void SendTaxiOutWaypointsToPlane(AiAircraft aiac, List<GeoLocation> routeToTake)
        {
            List<SIMCONNECT_DATA_WAYPOINT> wpList = new List<SIMCONNECT_DATA_WAYPOINT>();
            int i = 0;
            for (int j = 0; j < routeToTake.Count; j++)
            {
                GeoLocation loc = routeToTake[j];
                SIMCONNECT_DATA_WAYPOINT wp = new SIMCONNECT_DATA_WAYPOINT();
                wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND);
                wp.Altitude = loc.Altitude;
                wp.Latitude = loc.Latitude;
                wp.Longitude = loc.Longitude;
                wp.ktsSpeed = loc.GroundSpeed;
                // reduce speed in the turns
                if (j > 0 && j < (routeToTake.Count - 1))
                {
                    double dir1 = GeoCalc.degreeBearing(routeToTake[j - 1], loc);
                    double dir2 = GeoCalc.degreeBearing(loc, routeToTake[j + 1]);
                    // Inner points where the track turns by more than 10 degrees drop to 9 kt. For
                    // example, legs of 090 and then 120 turn 30 degrees. The first and last points
                    // keep their own speed.
                    if (Math.Abs(GeoCalc.GetAngleBetween(dir1, dir2)) > 10)
                    {
                        wp.ktsSpeed = 9;
                    }
                }
                wpList.Add(wp);
                i++;
            }
            SIMCONNECT_DATA_WAYPOINT[] waypoints = new SIMCONNECT_DATA_WAYPOINT[wpList.Count];
            int count = 0;
            foreach (SIMCONNECT_DATA_WAYPOINT wp1 in wpList)
            {
                waypoints[count++] = wp1;
            }
            // lastRoutePointIdx is the number of points sent, and lastRoutePoint gets the
            // coordinates of the last one.
            aiac.lastRoutePointIdx = waypoints.Length;
            aiac.lastRoutePoint.Latitude = wpList[aiac.lastRoutePointIdx - 1].Latitude;
            aiac.lastRoutePoint.Longitude = wpList[aiac.lastRoutePointIdx - 1].Longitude;
            object[] waypointParameters = new object[waypoints.Length];
            waypoints.CopyTo(waypointParameters, 0);
            simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, aiac.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, waypointParameters);
            if (Definitions.logSendWaypoints && MainDialog.Instance.followedAi == aiac)
            {
                string txtWp = "";
                for (int j = 0; j < waypoints.Length; j++)
                {
                    txtWp = txtWp + waypoints[j].Altitude + "/" + waypoints[j].ktsSpeed + "/" + waypoints[j].Flags + ", ";
                }
                profile.logIt(aiac.callsign + " SendTaxiOutWaypointsToPlane " + aiac.trafficState.ToString() + " " + txtWp);
            }
        }

        /// <summary>
        /// Sends a takeoff sequence. Points at altitude 0 go on the ground as AGL, and every other
        /// point is airborne and MSL, since only the speed flag is set.
        /// </summary>
        public void SendTakeoffWaypointsToPlane(AiAircraft aiac, List<GeoLocation> routeToTake)
        {
            List<SIMCONNECT_DATA_WAYPOINT> wpList = new List<SIMCONNECT_DATA_WAYPOINT>();
            int i = 0;
            foreach (GeoLocation loc in routeToTake)
            {
                SIMCONNECT_DATA_WAYPOINT wp = new SIMCONNECT_DATA_WAYPOINT();
                if (loc.Altitude == 0)
                {
                    wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL | SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND);
                }
                else
                {
                    wp.Flags = (uint)SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED;
                }
                wp.Altitude = loc.Altitude;
                wp.Latitude = loc.Latitude;
                wp.Longitude = loc.Longitude;
                wp.ktsSpeed = loc.GroundSpeed;
                wpList.Add(wp);
                i++;
            }
            SIMCONNECT_DATA_WAYPOINT[] waypoints = new SIMCONNECT_DATA_WAYPOINT[wpList.Count];
            int count = 0;
            foreach (SIMCONNECT_DATA_WAYPOINT wp1 in wpList)
            {
                waypoints[count++] = wp1;
            }
            aiac.lastRoutePointIdx = waypoints.Length;
            aiac.lastRoutePoint.Latitude = wpList[aiac.lastRoutePointIdx - 1].Latitude;
            aiac.lastRoutePoint.Longitude = wpList[aiac.lastRoutePointIdx - 1].Longitude;
            object[] waypointParameters = new object[waypoints.Length];
            waypoints.CopyTo(waypointParameters, 0);
            simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, aiac.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, waypointParameters);
            if (Definitions.logSendWaypoints && MainDialog.Instance.followedAi == aiac)
            {
                string txtWp = "";
                for (int j = 0; j < waypoints.Length; j++)
                {
                    txtWp = txtWp + waypoints[j].Altitude + "/" + waypoints[j].ktsSpeed + "/" + waypoints[j].Flags + ", ";
                }
                profile.logIt(aiac.callsign + " SendTakeoffWaypointsToPlane " + aiac.trafficState.ToString() + " " + txtWp);
            }
        }

        /// <summary>
        /// Sends the next single waypoint for a live aircraft. While TOUCHDOWN_PREPARED it adds a
        /// final approach fix first and moves the aircraft to TOUCHDOWN_SET. Nothing is sent in
        /// TOUCHDOWN_SET or TAXI_IN.
        /// </summary>
        public void SendWaypointsToPlane(AiAircraft aiac)
        {
            // the ground truth updates destroy the engine effects
            // to make things more resilient, while ensuring planes won't stick while on fdr updates if for some reason
            // landing/takeoff are not handled correctly, 
            aiac.obsoleteCount = 0;
            if (aiac.trafficState == TRAFFICSTATE.TAKEOFF || aiac.trafficState == TRAFFICSTATE.ENROUTE)
            {
                // During takeoff and enroute, a next waypoint below 1500 ft is not sent, so the
                // aircraft is not pulled down early. obsoleteCount has already been reset.
                if (aiac.nextWaypoint.Altitude < 1500)
                {
                    return;
                }
            }
            // this would trigger GO Arounds and hold patterns that are not properly handled here
            if (aiac.trafficState == TRAFFICSTATE.LANDING)
            {
                // Below 1750 ft AGL on a landing, a lower next waypoint is raised to 200 ft under
                // the current altitude. For example, at 2000 ft with the next point at 800 ft it
                // becomes 1800 ft. This change stays in nextWaypoint.
                if (aiac.currentLoc.AltAGL < 1750 && aiac.nextWaypoint.Altitude < aiac.currentLoc.Altitude)
                {
                    aiac.nextWaypoint.Altitude = aiac.currentLoc.Altitude - 200;
                }
            }
            if (aiac.trafficState != TRAFFICSTATE.TOUCHDOWN_SET && aiac.trafficState != TRAFFICSTATE.TAXI_IN)
            { 
                List<SIMCONNECT_DATA_WAYPOINT> wpList = new List<SIMCONNECT_DATA_WAYPOINT>();
            
                if (aiac.trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED)
                {
                    // add the final faf
                    double distFeet = GeoCalc.distanceFeet(aiac.currentLoc, aiac.runwayPoint.MyLocation);
                    double hdg = aiac.runwayPoint.heading + 180;
                    if (hdg > 360)
                    {
                        hdg = hdg - 360;
                    }
                    // The fix lies on the runway's reciprocal at half the current distance and
                    // half the current AGL height. For example, 6 nm out at 1800 ft AGL gives a
                    // fix 3 nm out at 900 ft AGL.
                    GeoLocation finalApproachFix = GeoCalc.FindPointAtDistanceFrom(aiac.runwayPoint.MyLocation, hdg, (distFeet / 2) / Definitions.NmInFeet);
                    SIMCONNECT_DATA_WAYPOINT wp = new SIMCONNECT_DATA_WAYPOINT();
                    wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.COMPUTE_VERTICAL_SPEED | SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL);
                    wp.Latitude = finalApproachFix.Latitude;
                    wp.Longitude = finalApproachFix.Longitude;
                    wp.Altitude = aiac.currentLoc.AltAGL / 2;
                    wp.ktsSpeed = aiac.currentLoc.AirSpeed;

                    wpList.Add(wp);
                    if (Definitions.logWaypoints )
                    {
                        Console.WriteLine(aiac.callsign + " final faf " + (distFeet / 2) + "ft @" + GeoCalc.degreeBearing(aiac.currentLoc, finalApproachFix) + " alt " + wp.Altitude + "/" + aiac.currentLoc.AltAGL);
                    }
                    // After this switch, later calls send nothing. The runway heading, the runway
                    // id and a runway statistic are recorded once.
                    aiac.trafficState = TRAFFICSTATE.TOUCHDOWN_SET;
                    if (aiac.runwayPoint != null)
                    {
                        aiac.takeOffHeading = GeoCalc.DegreesToRadians(aiac.runwayPoint.heading);
                        aiac.assignedRunway = aiac.runwayPoint.RwId;
                        RunwayStats.Instance.AddRwyStat(aiac.runwayPoint.icao, aiac.runwayPoint.RwId);
                    }
                }
                wpList.Add(aiac.nextWaypoint);
                SIMCONNECT_DATA_WAYPOINT[] waypoints = new SIMCONNECT_DATA_WAYPOINT[wpList.Count];
                int count = 0;
                foreach (SIMCONNECT_DATA_WAYPOINT wp1 in wpList)
                {
                    waypoints[count++] = wp1;
                }

                object[] waypointParameters = new object[waypoints.Length];
                waypoints.CopyTo(waypointParameters, 0);
                simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, aiac.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, waypointParameters);
                if (Definitions.logSendWaypoints && MainDialog.Instance.followedAi == aiac)
                {
                    string txtWp = "";
                    for (int i = 0; i < waypoints.Length; i++)
                    {
                        txtWp = txtWp + waypoints[i].Altitude + "/" + waypoints[i].ktsSpeed + "/" + waypoints[i].Flags + ", ";
                    }
                    profile.logIt(aiac.callsign + " SendWaypointsToPlane " + aiac.trafficState.ToString() + " " + txtWp);
                }
            }
        }

        /// <summary>
        /// Sends a live aircraft's real-world points. It empties realWorldRoute into one list, or,
        /// while TOUCHDOWN_PREPARED, sends at most one intercept point toward the runway. In both
        /// cases lastRoutePoint ends as the last point sent.
        /// </summary>
        public void SendWaypointListToPlane(AiAircraft aiac)
        {
            aiac.obsoleteCount = 0;
            // The count is taken before the checks. Since every point is removed as it is sent,
            // nothing is left over for the next call.
            int numberOfWaypointsToSend = aiac.realWorldRoute.Count;
            // don't let flight plan updates influence waypoint lists during these times
            if (aiac.trafficState == TRAFFICSTATE.TAKEOFF || aiac.trafficState == TRAFFICSTATE.ENROUTE)
            {
                if (aiac.nextWaypoint.Altitude < 1500)
                {
                    return;
                }
            }
            if (aiac.trafficState != TRAFFICSTATE.TOUCHDOWN_SET && aiac.trafficState != TRAFFICSTATE.TAXI_IN)
            {
                List<SIMCONNECT_DATA_WAYPOINT> wpList = new List<SIMCONNECT_DATA_WAYPOINT>();
                if (aiac.trafficState == TRAFFICSTATE.TOUCHDOWN_PREPARED) //final landing approach
                {
                    double bearing = GeoCalc.degreeBearing(aiac.currentLoc, aiac.runwayPoint.MyLocation);
                    double distFeet = GeoCalc.distanceFeet(aiac.currentLoc, aiac.runwayPoint.MyLocation);
                    // The sign of the angle chooses the side: a positive angle turns the course 15
                    // degrees to the right of the runway bearing, a negative one 15 degrees to the
                    // left, wrapped into 0 to 360.
                    double anglediff = GeoCalc.GetAngleBetween(aiac.runwayPoint.heading, bearing);
                    double c_heading = aiac.currentLoc.Heading;
                    if (distFeet > 12000) // correct only if meaningful > 2nm
                    {
                        if (anglediff > 0)
                        {
                            c_heading = bearing + 15;
                            if (c_heading > 360)
                            {
                                c_heading = c_heading - 360;
                            }
                        }
                        else
                        {
                            c_heading = bearing - 15;
                            if (c_heading < 0)
                            {
                                c_heading = c_heading + 360;
                            }
                        }
                        double step = 50; // feet on the correction
                        GeoLocation turnToFinal = GeoCalc.FindPointAtDistanceFrom(aiac.currentLoc, c_heading, step / Definitions.NmInFeet);
                        bearing = GeoCalc.degreeBearing(turnToFinal, aiac.runwayPoint.MyLocation);
                        double diffAngle = 360;
                        double newDiffAngle = 0;
                        // The loop walks out along the corrected course in 50 ft steps. It stops
                        // when the angle between the bearing to the runway and the runway heading
                        // stops shrinking, or at 6000 ft.
                        while (diffAngle > newDiffAngle && step < 6000)
                        {
                            diffAngle = Math.Abs(GeoCalc.GetAngleBetween(bearing, aiac.runwayPoint.heading));
                            bearing = GeoCalc.degreeBearing(turnToFinal, aiac.runwayPoint.MyLocation);
                            newDiffAngle = Math.Abs(GeoCalc.GetAngleBetween(bearing, aiac.runwayPoint.heading));
                            step = step + 50;
                            turnToFinal = GeoCalc.FindPointAtDistanceFrom(aiac.currentLoc, c_heading, step/Definitions.NmInFeet);
                        }

                        double corrDist = GeoCalc.distanceFeet(aiac.currentLoc, turnToFinal);
                        // An intercept closer than 600 ft is dropped, and the aircraft only
                        // switches to TOUCHDOWN_SET.
                        if (corrDist > 600)
                        {
                            SIMCONNECT_DATA_WAYPOINT wp = new SIMCONNECT_DATA_WAYPOINT();
                            wp.Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.COMPUTE_VERTICAL_SPEED | SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED);
                            wp.Latitude = turnToFinal.Latitude;
                            wp.Longitude = turnToFinal.Longitude;
                            // AirSpeed / 60 times NmInFeet is feet per minute. The target is
                            // lowered 650 ft per minute of flight, so an intercept a fifth of a
                            // minute away sits 130 ft below turnToFinal.Altitude.
                            double speedPerHourFeet = aiac.currentLoc.AirSpeed / 60 * Definitions.NmInFeet;
                            double flightMinutesToTDZ = corrDist / speedPerHourFeet;
                            wp.Altitude = Math.Round(turnToFinal.Altitude - flightMinutesToTDZ * 650, 0);
                            wp.ktsSpeed = aiac.currentLoc.AirSpeed;
                            wpList.Add(wp);
                        }
                    }
                    aiac.trafficState = TRAFFICSTATE.TOUCHDOWN_SET;
                    if (aiac.runwayPoint != null)
                    {
                        aiac.takeOffHeading = GeoCalc.DegreesToRadians(aiac.runwayPoint.heading);
                        aiac.assignedRunway = aiac.runwayPoint.RwId;
                        RunwayStats.Instance.AddRwyStat(aiac.runwayPoint.icao, aiac.runwayPoint.RwId);
                    }
                }
                else
                {
                    // Points are taken from the front one by one, so they are sent in route order.
                    for (int i = 0; i < numberOfWaypointsToSend; i++)
                    {
                        wpList.Add(aiac.realWorldRoute[0]);
                        aiac.realWorldRoute.RemoveAt(0);
                    }
                }
                if (wpList.Count > 0)
                {
                    SIMCONNECT_DATA_WAYPOINT[] waypoints = new SIMCONNECT_DATA_WAYPOINT[wpList.Count];
                    int count = 0;
                    foreach (SIMCONNECT_DATA_WAYPOINT wp1 in wpList)
                    {
                        waypoints[count++] = wp1;
                    }

                    object[] waypointParameters = new object[waypoints.Length];
                    waypoints.CopyTo(waypointParameters, 0);
                    simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.AIWAYPOINTS, aiac.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, waypointParameters);
                    if (Definitions.logSendWaypoints && MainDialog.Instance.followedAi == aiac)
                    {
                        string txtWp = "";
                        for (int i = 0; i < waypoints.Length; i++)
                        {
                            txtWp = txtWp + waypoints[i].Altitude + "/" + waypoints[i].ktsSpeed + "/" + waypoints[i].Flags + ", ";
                        }
                        profile.logIt(aiac.callsign + " SendWaypointListToPlane " + aiac.trafficState.ToString() + " " + txtWp);
                    }
                    aiac.lastRoutePointIdx = waypoints.Length;
                    aiac.lastRoutePoint.Latitude = wpList[aiac.lastRoutePointIdx - 1].Latitude;
                    aiac.lastRoutePoint.Longitude = wpList[aiac.lastRoutePointIdx - 1].Longitude;
                }
                
            }
        }

        /// <summary>
        /// Turns the movement between two samples into slew axis rates for a taxiing object. Each
        /// rate is the square root of the absolute rate times a factor, passed through
        /// LinearizeRate, and negated when the rate is positive. For example, 0.01 times 1.124e7 is
        /// 112400, whose square root is about 335.
        /// </summary>
        private void SlewToPositionTaxi(GeoLocation oldPos, GeoLocation newPos, uint objectId,
            double passedSeconds, double altAboveGround, bool backwardAllowed)
        {

            double distance = GeoCalc.distanceFeet(oldPos.Latitude, oldPos.Longitude, newPos.Latitude, newPos.Longitude);
            // bank 0rad -> 0 angle rate, bank 1 to 100k angle rate (linear) high bound 300k, verified
            double flightsimRotFactor = 1.124e7d;
            double flightsimVertFactor = 3.084e6d;
            double rate = GeoCalc.GetAngleBetweenRadians(newPos.Bank, oldPos.Bank) / passedSeconds;
            int newRate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(rate * flightsimRotFactor))));
            if (rate > 0)
            {
                newRate = newRate * -1;
            }
            rate = GeoCalc.GetAngleBetweenRadians(newPos.Pitch, oldPos.Pitch) / passedSeconds;
            newRate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(rate * flightsimRotFactor))));
            if (rate > 0)
            {
                newRate = newRate * -1;
            }
            // scalar factor 3.084 E6 M per (rad/s) , 300k upper, 5000ft=1,5km per rad/sec

            rate = (newPos.Altitude - oldPos.Altitude) / passedSeconds; // rate is in feet, converted to meters before applying the factor
            newRate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(rate * Definitions.FeetInMeters * flightsimVertFactor))));
            if (rate > 0)
            {
                newRate = newRate * -1;
            }

            // Below this, a climbing, level or airborne sample is stopped only for a negative
            // distance. Any other sample goes on to steering.
            if (newRate <= 0 || altAboveGround > 0)
            {
                if (distance < 0)
                {
                    simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_HEADING_SET,
                        EncodeInt(0), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_HEADING_SET,
                        EncodeInt(0), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_AHEAD_SET,
                        EncodeInt(0), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    return;
                }
            }

            double brng = GeoCalc.bearing(oldPos.Latitude, oldPos.Longitude, newPos.Latitude, newPos.Longitude);
            double hdg_delta = GeoCalc.heading_delta(brng, oldPos.Heading);
            rate = hdg_delta / passedSeconds;
            // The turn rate is capped at 0.5 either way before it is converted.
            rate = limitValueMax(rate, 0.5);
            newRate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(rate * flightsimRotFactor))));
            if (rate > 0)
            {
                newRate = newRate * -1;
            }
            simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_HEADING_SET,
                EncodeInt(newRate), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            // Heading differences above 0.8 stop forward and sideways slewing, so the object turns
            // on the spot before it moves.
            if (Math.Abs(hdg_delta) > 0.8)
            {
                // When the aircraft is pointing away from the target speed needs to be 0
                newRate = 0;
                simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_AHEAD_SET,
                    EncodeInt(newRate), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_SIDEWAYS_SET,
                    EncodeInt(newRate), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);


                return;
            }
            rate = distance / passedSeconds;
            // Forward speed uses the feet-to-metres conversion and the factor 45678. Backward
            // movement is sent only when backwardAllowed; otherwise it becomes 0.
            newRate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(rate * Definitions.FeetInMeters * 45678))));
            if (rate < 0)
            {
                if (backwardAllowed)
                {
                    newRate = -1 * newRate;
                }
                else
                {
                    newRate = 0;
                }
            }
            simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_AHEAD_SET,
                EncodeInt(newRate), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

            newRate = 0;
            simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_SIDEWAYS_SET,
                EncodeInt(newRate), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        }

        /// <summary>
        /// Caps the size of value at posLimit and keeps its sign: 0.7 with limit 0.5 gives 0.5, and
        /// -0.7 gives -0.5.
        /// </summary>
        private double limitValueMax(double value, double posLimit)
        {
            if (value >= 0)
            {
                if (value > posLimit) return posLimit;
            }
            else
            {
                if (Math.Abs(value) > posLimit) return -1 * posLimit;
            }
            return value;
        }

        /// <summary>
        /// Raises the size of value to at least posLimit and keeps its sign: 0.1 with limit 0.3
        /// gives 0.3, -0.1 gives -0.3, and 0 gives 0.3.
        /// </summary>
        private double limitValueMin(double value, double posLimit)
        {
            if (value >= 0)
            {
                if (value < posLimit) return posLimit;
            }
            else
            {
                if (Math.Abs(value) < posLimit) return -1 * posLimit;
            }
            return value;
        }

        /// <summary>
        /// Plays back a recorded track by slewing. Each axis (bank, pitch, vertical, heading,
        /// forward, sideways) gets its rate computed and sent. The values are kept in retSet so
        /// DampenRate and the running averages can smooth them against the previous call.
        /// </summary>
        private void SlewToPositionBinPlayback(GeoLocation oldPos, GeoLocation newPos, uint objectId,
            double passedSeconds, SlewDataset retSet, double altAboveGround, bool backwardAllowed)
        {
            try
            {
                double distance = GeoCalc.distanceFeet(oldPos.Latitude, oldPos.Longitude, newPos.Latitude, newPos.Longitude);
                string pTelev = "sec: " + passedSeconds + " dist: " + distance + " rate: " + (distance / passedSeconds);


                // bank 0rad -> 0 angle rate, bank 1 to 100k angle rate (linear) high bound 300k, verified
                double flightsimRotFactor = 1.124e7d;
                double flightsimVertFactor = 3.084e6d;
                double flightsimForwardFactor = 45678d;
                double rate = GeoCalc.GetAngleBetweenRadians(newPos.Bank, oldPos.Bank) / passedSeconds;
                int newRate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(rate * flightsimRotFactor))));
                if (rate > 0)
                {
                    newRate = newRate * -1;
                }
                retSet.bankrate = newRate;
                simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_BANK_SET,
                    EncodeInt(retSet.bankrate), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);


                rate = GeoCalc.GetAngleBetweenRadians(newPos.Pitch, oldPos.Pitch) / passedSeconds;
                newRate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(rate * flightsimRotFactor))));
                if (rate > 0)
                {
                    newRate = newRate * -1;
                }
                // Past 90 degrees of bank the object is inverted, so the pitch rate is flipped.
                if (Math.Abs(newPos.Bank) > Math.PI / 2)
                {
                    newRate = newRate * -1;
                }
                retSet.pitchrate = newRate;
                simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_PITCH_SET,
                    EncodeInt(retSet.pitchrate), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);




                double dalt = newPos.Altitude - oldPos.Altitude;
                // scalar factor 3.084 E6 M per (rad/s) , 300k upper, 5000ft=1,5km per rad/sec

                rate = dalt / passedSeconds; // rate is in feet, converted to meters before applying the factor
                // takeoff more dampen less
                newRate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(rate * Definitions.FeetInMeters * flightsimVertFactor))));
                // A climb of more than 5 ft uses the running average weighted by VerticalAccuracy.
                // Anything else resets the average to this value.
                if (dalt > 5)
                {
                    newRate = retSet.AverageValue(retSet.dampenVertical, newRate, profile.VerticalAccuracy);
                }
                else
                {
                    retSet.ClearAverage(retSet.dampenVertical, newRate);
                }
                if (rate > 0)
                {
                    newRate = newRate * -1;
                }

                retSet.altrate = DampenRate(retSet.altrate, newRate);
                // After the sign flip a positive value means descending. A descent is sent only
                // while the object is above the ground.
                if (newRate <= 0 || altAboveGround > 0)
                {
                    simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_ALT_SET,
                        EncodeInt(retSet.altrate), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                }

                rate = GeoCalc.heading_delta(newPos.Heading, oldPos.Heading) / passedSeconds;
                newRate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(rate * flightsimRotFactor))));
                if (rate > 0)
                {
                    newRate = newRate * -1;
                }
                retSet.headingrate = newRate;
                simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_HEADING_SET,
                    EncodeInt(retSet.headingrate), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);


                // Forward/sideways calculation            
                double brng = GeoCalc.bearing(oldPos.Latitude, oldPos.Longitude, newPos.Latitude, newPos.Longitude);
                double hdg_delta = GeoCalc.heading_delta(brng, newPos.Heading);

                // The movement is split into forward and sideways parts by the angle between track
                // and heading. For example, 100 ft at 0.1 off the heading gives about 99.5 ft
                // forward and 10 ft sideways.
                double forward = Math.Cos(hdg_delta) * distance;
                double sideways = Math.Sin(hdg_delta) * distance;
                rate = forward / passedSeconds;
                newRate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(rate * Definitions.FeetInMeters * flightsimForwardFactor))));
                newRate = retSet.AverageValue(retSet.dampenForward, newRate, profile.ForwardAccuracy);
                if (rate < 0)
                {
                    if (backwardAllowed)
                    {
                        newRate = -1 * newRate;
                    }
                    else
                    {
                        newRate = 0;
                    }
                }
                retSet.forwardrate = DampenRate(retSet.forwardrate, newRate);
                pTelev = pTelev + " rate: " + retSet.forwardrate;
                simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_AHEAD_SET,
                    EncodeInt(retSet.forwardrate), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);


                rate = sideways / passedSeconds;
                newRate = LinearizeRate(Convert.ToInt32(Math.Sqrt(Math.Abs(rate * Definitions.FeetInMeters * flightsimForwardFactor))));
                newRate = retSet.AverageValue(retSet.dampenSideways, newRate, profile.SidewaysAccuracy);
                if (rate > 0)
                {
                    newRate = newRate * -1;
                }
                retSet.sidewaysrate = DampenRate(retSet.sidewaysrate, newRate);
                simconnect.TransmitClientEvent(objectId, MainDialog.EVENTS.AXIS_SLEW_SIDEWAYS_SET,
                    EncodeInt(retSet.sidewaysrate), MainDialog.NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
            catch (Exception ex)
            {
                profile.logIt("SlewToPositionBinPlayback " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clamps a slew rate to ±16383 and packs it into the uint event data that
        /// TransmitClientEvent takes; negative values become their two's complement, e.g. -100
        /// -&gt; 4294967196.
        /// </summary>
        private uint EncodeInt(int val)
        {
            if (val > 16383) val = 16383;
            if (val < -16383) val = -16383;
            if (val >= 0)
            {
                return Convert.ToUInt32(val);
            }
            else
            {
                return Convert.ToUInt32(4294967296 + val);
            }
        }

        /// <summary>
        /// When the sign reverses, the new rate is scaled by one over the jump, so the object
        /// almost stops for one call instead of snapping back. For example, going from -200 to 300
        /// gives a factor of 1/500, and 300/500 rounds to 1. Without a reversal, newRate passes
        /// through unchanged.
        /// </summary>
        private int DampenRate(int lastRate, int newRate)
        {
            if (lastRate < 0 && newRate > 0)
            {
                double dampenFactor = 1d / (newRate - lastRate);
                if (dampenFactor > 1.0d) dampenFactor = 0.15d;
                return Convert.ToInt32(newRate * dampenFactor);
            }
            if (lastRate > 0 && newRate < 0)
            {
                double dampenFactor = 1d / (lastRate - newRate);
                if (dampenFactor > 1.0d) dampenFactor = 0.15d;
                return Convert.ToInt32(newRate * dampenFactor);
            }
            return newRate;
        }

        /// <summary>
        /// Rates above 10000 grow at one fifth of the slope: 15000 becomes 11000 and 20000 becomes
        /// 12000.
        /// </summary>
        private int LinearizeRate(int rate)
        {
            if (rate > 10000)
            {
                double over = (double)rate - 10000;
                over = 10000d + (over * 0.2d);
                return Convert.ToInt32(over);
            }
            return rate;
        }

        /// <summary>
        /// The lists are searched in order live, static, offline, and the first match wins.
        /// </summary>
        public AiAircraft getAiAircraft(uint objectId)
        {
            {
                foreach (AiAircraft ac in liveAI)
                {
                    if (ac.objectId == objectId)
                    {
                        return ac;
                    }
                }
            }

            {
                foreach (AiAircraft ac in staticAircraft)
                {
                    if (ac.objectId == objectId)
                    {
                        return ac;
                    }
                }
            }
            {
                foreach (AiAircraft ac in offlineTraffic)
                {
                    if (ac.objectId == objectId)
                    {
                        return ac;
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Only live and static aircraft are searched. Every entry must have an icao24, because
        /// Equals is called on it.
        /// </summary>
        public AiAircraft getAiAircraft(string icao24)
        {
            {
                foreach (AiAircraft ac in liveAI)
                {
                    if (ac.icao24.Equals(icao24))
                    {
                        return ac;
                    }
                }
            }
            {
                foreach (AiAircraft ac in staticAircraft)
                {
                    if (ac.icao24.Equals(icao24))
                    {
                        return ac;
                    }
                }
            }

            return null;

        }

        /// <summary>
        /// For every aircraft in the three lists, stops its data request, clears attachments and
        /// engine effects and removes the object, then empties the lists. Offline aircraft also
        /// lose their chaser object. Gates are not released here, unlike in StopDataLoops.
        /// </summary>
        public void RemoveAllAi()
        {
            foreach (AiAircraft ac in liveAI)
            {
                if (ac.boundDataRequest() != 0)
                {
                    simconnect.RequestDataOnSimObject(ac.boundDataRequest(), ac.boundDefinition, ac.objectId,
                        SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                }
                ac.ClearAttachments(simconnect);
                ac.RemoveEngineEffects(simconnect);
                simconnect.AIRemoveObject(ac.objectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            }
            liveAI.Clear();
            foreach (AiAircraft ac in staticAircraft)
            {
                if (ac.boundDataRequest() != 0)
                {
                    simconnect.RequestDataOnSimObject(ac.boundDataRequest(), ac.boundDefinition, ac.objectId,
                        SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                }
                ac.ClearAttachments(simconnect);
                ac.RemoveEngineEffects(simconnect);
                simconnect.AIRemoveObject(ac.objectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            }
            staticAircraft.Clear();
            foreach (AiAircraft ac in offlineTraffic)
            {
                if (ac.boundDataRequest() != 0)
                {
                    simconnect.RequestDataOnSimObject(ac.boundDataRequest(), ac.boundDefinition, ac.objectId,
                        SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                }
                if (ac.chaserLoopRequest != 0)
                {
                    if(ac.chaserObjectId !=0 && ac.chaserObjectId != Definitions.createId)
                    {
                        simconnect.RequestDataOnSimObject(ac.chaserLoopRequest, MainDialog.DEFINITIONS.AC_POSITIONSTRUCT, ac.chaserObjectId,
                        SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        simconnect.AIRemoveObject(ac.chaserObjectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                    }                    
                }
                ac.ClearAttachments(simconnect);
                ac.RemoveEngineEffects(simconnect);
                simconnect.AIRemoveObject(ac.objectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            }
            offlineTraffic.Clear();
        }

        /// <summary>
        /// Takes the aircraft with this object id out of the first list that holds it. The break
        /// after each Remove stops the enumeration of the changed list. It then stops the data and
        /// chaser requests and frees both gates. The simulator object itself stays; removeAI
        /// removes it.
        /// </summary>
        public void StopDataLoops(uint objectId)
        {
            AiAircraft removedAc = null;
            foreach (AiAircraft ac in liveAI)
            {
                if (ac.objectId == objectId)
                {
                    removedAc = ac;
                    liveAI.Remove(ac);
                    break;
                }
            }
            if (removedAc == null)
            {
                foreach (AiAircraft ac in staticAircraft)
                {
                    if (ac.objectId == objectId)
                    {
                        removedAc = ac;
                        staticAircraft.Remove(ac);
                        break;
                    }
                }

            }
            if (removedAc == null)
            {
                foreach (AiAircraft ac in offlineTraffic)
                {
                    if (ac.objectId == objectId)
                    {
                        removedAc = ac;
                        offlineTraffic.Remove(ac);
                        break;
                    }
                }

            }
            if (removedAc != null)
            {
                if (Definitions.logRemoves)
                {
                    profile.logIt(" " + removedAc.callsign + " " + removedAc.title);
                }
                if (removedAc.boundDataRequest() != 0)
                {
                    simconnect.RequestDataOnSimObject(removedAc.boundDataRequest(), removedAc.boundDefinition, objectId,
                       SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                }
                if (removedAc.chaserLoopRequest != 0)
                {
                    if (removedAc.chaserObjectId != 0 && removedAc.chaserObjectId != Definitions.createId)
                    {
                        simconnect.RequestDataOnSimObject(removedAc.chaserLoopRequest, MainDialog.DEFINITIONS.AC_POSITIONSTRUCT, removedAc.chaserObjectId,
                        SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        simconnect.AIRemoveObject(removedAc.chaserObjectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                    }
                }
                removedAc.ClearAttachments(simconnect);
                removedAc.RemoveEngineEffects(simconnect);
                // free gates no longer occupied
                if (removedAc.arrivalGate != null)
                {
                    removedAc.arrivalGate.Occupied = false;
                }
                if (removedAc.departureGate != null)
                {
                    removedAc.departureGate.Occupied = false;
                }

            }

        }

        // careful, this may be called twice because removed archieves are checked through the removed list aswell
        public void removeAI(uint objectId, uint who)
        {
            if (Definitions.logRemoves)
            {
                profile.logIt("Remove a " + who + ":" + objectId);
                if (MainDialog.Instance.followedAi != null && MainDialog.Instance.followedAi.objectId == objectId)
                {
                    profile.logIt(" watched ");
                }
            }
            // The lists are cleaned first. A repeated call then finds nothing in them and only
            // sends the remove request again.
            StopDataLoops(objectId);
            simconnect.AIRemoveObject(objectId, MainDialog.DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
        }

        /// <summary>
        /// Stops the aircraft's data request and moves it from liveAI to staticAircraft. Leaving
        /// liveAI frees its native slot for GetFreeDataRequestOffset.
        /// </summary>
        public void MakeAiStatic(AiAircraft airc)
        {
            if (airc.boundDataRequest() != 0)
            {
                simconnect.RequestDataOnSimObject(airc.boundDataRequest(), airc.boundDefinition, airc.objectId,
                    SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
            }
            airc.parkTimestamp = DateTime.Now;
            staticAircraft.Add(airc);
            foreach (AiAircraft ac in liveAI)
            {
                if (airc.objectId == ac.objectId)
                {
                    liveAI.Remove(ac);
                    break;
                }
            }
        }

        public bool IsOfflineId(uint aiId)
        {
            foreach (AiAircraft ac in offlineTraffic)
            {
                if (ac.objectId == aiId)
                {
                    return true;
                }
            }
            return false;
        }

        // remove from create buffer to prevent further tries
        // second pass for helicopters on assignment
        public AiAircraft HandleCreateError(bool tryCreateAsObject, uint exception)
        {
            AiAircraft createdAi;
            if (MainDialog.Instance.DequeueCreatedAc(out createdAi))
            {
                if (Definitions.logRemoves)
                {

                    profile.logIt("Failed to create " + createdAi.callsign + ": " + exception + " - " + createdAi.title);
                    if (profile.mode == OPERATION_MODE.LIVE)
                    {
                        profile.logIt("   at " + createdAi.startLocation.Latitude + ", " + createdAi.startLocation.Longitude + ", " + 
                            createdAi.startLocation.Altitude + ", " + createdAi.startLocation.Airspeed + ", " + createdAi.startLocation.OnGround);
                    }
                    else
                    {
                        profile.logIt("   at " + createdAi.startLoc.Latitude + ", " + createdAi.startLoc.Longitude + ", " +
                            createdAi.startLoc.Altitude + ", " + createdAi.startLoc.AirSpeed + ", " + createdAi.startLoc.OnGround);
                    }
                    if(createdAi.aifp!=null)
                    {
                        try
                        {
                            // The plan file is read with the .pln extension added to
                            // flightPlanFile. Any read error is ignored.
                            if (File.Exists(createdAi.aifp.flightPlanFile + ".pln"))
                            {
                                profile.logIt("fppos: " + createdAi.aifp.fpPos);
                                using (StreamReader sr = new StreamReader(createdAi.aifp.flightPlanFile + ".pln", Encoding.Default, true))
                                {
                                    String line;
                                    while ((line = sr.ReadLine()) != null)
                                    {
                                        profile.logIt(line);
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }

                if (createdAi.arrivalGate != null)
                {
                    createdAi.arrivalGate.Occupied = false;
                }
                if (createdAi.departureGate != null)
                {
                    createdAi.departureGate.Occupied = false;
                }

                if (createdAi.isHelicopter && exception == 36) // param error, probably height above ground this time ...
                {
                    // The retry uses the parked init position (20000 and OnGround 1) and marks the
                    // aircraft replaceObject and isSimpleObject.
                    createdAi.replaceObject = true;
                    createdAi.startLocation = new SIMCONNECT_DATA_INITPOSITION();
                    createdAi.startLocation.Latitude = createdAi.startLoc.Latitude;
                    createdAi.startLocation.Longitude = createdAi.startLoc.Longitude;
                    createdAi.startLocation.Heading = createdAi.startLoc.Heading; 
                    createdAi.startLocation.Altitude = 20000;
                    createdAi.startLocation.OnGround = 1;
                    createdAi.isSimpleObject = true;
                    simconnect.AICreateSimulatedObject(createdAi.title, createdAi.startLocation, MainDialog.DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                    MainDialog.Instance.createSimObjectFIFO.Enqueue(createdAi);
                }

                return createdAi;
            }
            return null;

        }

        /// <summary>
        /// Pads with zeros to four digits: 7 becomes 0007, 42 becomes 0042, and 12345 stays 12345.
        /// </summary>
        private string make4Digits(int val)
        {
            string ret = "" + val;
            if (val < 1000)
            {
                ret = "0" + ret;
            }
            if (val < 100)
            {
                ret = "0" + ret;
            }
            if (val < 10)
            {
                ret = "0" + ret;
            }
            return ret;
        }

        /// <summary>
        /// Returns the lowest offset from NATIVE_AI_DATA_BASE, up to and including
        /// NATIVE_AI_DATA_END, that no live aircraft's bound request uses. Returns -1 when all are
        /// taken. For example, with offsets 0 and 1 taken it returns 2.
        /// </summary>
        public int GetFreeDataRequestOffset()
        {
            MainDialog.DATA_REQUESTS d = MainDialog.DATA_REQUESTS.NATIVE_AI_DATA_BASE;
            for (int j = 0; (int)d + j <= (int)MainDialog.DATA_REQUESTS.NATIVE_AI_DATA_END; j++)
            {
                bool collision = false;
                foreach (AiAircraft ac in liveAI)
                {
                    if (ac.boundDataRequest().Equals((MainDialog.DATA_REQUESTS)((int)d + j)))
                    {
                        collision = true;
                        break;
                    }
                }
                if (!collision)
                {
                    return j;
                }
            }
            return -1;
        }

        /// <summary>
        /// The same scan over the OFFLINE_AI range, checked against offlineTraffic only.
        /// </summary>
        public int GetFreeOfflineDataRequestOffset()
        {
            MainDialog.DATA_REQUESTS d = MainDialog.DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
            for (int j = 0; (int)d + j <= (int)MainDialog.DATA_REQUESTS.OFFLINE_AI_DATA_END; j++)
            {
                bool collision = false;
                foreach (AiAircraft ac in offlineTraffic)
                {
                    if (ac.boundDataRequest().Equals((MainDialog.DATA_REQUESTS)((int)d + j)))
                    {
                        collision = true;
                        break;
                    }
                }
                if (!collision)
                {
                    return j;
                }
            }
            return -1;
        }

        /// <summary>
        /// The same scan over the FSX_HELO range, also checked against offlineTraffic.
        /// </summary>
        public int GetFreeFsxHeloDataRequestOffset()
        {
            MainDialog.DATA_REQUESTS d = MainDialog.DATA_REQUESTS.FSX_HELO_DATA_BASE;
            for (int j = 0; (int)d + j <= (int)MainDialog.DATA_REQUESTS.FSX_HELO_DATA_END; j++)
            {
                bool collision = false;
                foreach (AiAircraft ac in offlineTraffic)
                {
                    if (ac.boundDataRequest().Equals((MainDialog.DATA_REQUESTS)((int)d + j)))
                    {
                        collision = true;
                        break;
                    }
                }
                if (!collision)
                {
                    return j;
                }
            }
            return -1;
        }

        /// <summary>Climb and descent rate, in feet per minute, of a helicopter flown by this client at a hover point.</summary>
        public const double HeloHoverFeetPerMinute = 500;

        /// <summary>
        /// One frame of a helicopter this client flies itself (data on the FSX_HELO range): it is
        /// frozen first when prepareFreeze is set, then put where its plan has it after the seconds
        /// since CreateTimestamp (REPOSITION_STRUCT; the plan's heights are above the ground under
        /// it). At the end of the plan it stands on the destination pad and is released; the
        /// parking of arrived offline aircraft takes it from there.
        /// </summary>
        public void FlyFsxHelo(AiAircraft ac)
        {
            if (ac == null || ac.aifp == null || ac.currentLoc == null)
            {
                return;
            }
            if (ac.prepareFreeze)
            {
                ac.prepareFreeze = false;
                MainDialog.Instance.Freeze(ac);
                ac.isFrozen = true;
            }
            if (!ac.isFrozen)
            {
                return;
            }
            bool arrived;
            // The ground elevation under the helicopter, MSL minus AGL. The path's heights are
            // added to it.
            double ground = ac.currentLoc.Altitude - ac.currentLoc.AltAGL;
            // The path is rebuilt every frame from current data, and the position depends only on
            // the time since CreateTimestamp, so a missed frame does not shift the flight.
            GeoLocation pos = HeloPositionAt(HeloPath(ac, ground), (DateTime.Now - ac.CreateTimestamp).TotalSeconds, out arrived);
            MainDialog.repositionStruct repos = new MainDialog.repositionStruct();
            repos.latitude = pos.Latitude;
            repos.longitude = pos.Longitude;
            repos.altitude = ground + pos.Altitude;
            // The reposition structure takes the heading in radians.
            repos.heading = GeoCalc.DegreesToRadians(pos.Heading);
            repos.onGround = arrived ? 1 : 0;
            simconnect.SetDataOnSimObject(MainDialog.DEFINITIONS.REPOSITION_STRUCT, ac.objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, repos);
            if (arrived)
            {
                MainDialog.Instance.UnFreeze(ac);
                ac.isFrozen = false;
                if (Definitions.logCreates) { profile.logIt(ac.callsign + " helo arrived at " + ac.toICAO); }
            }
        }

        /// <summary>
        /// The points a helicopter flown by this client passes: its pad (outbound), the plan's
        /// waypoints and the destination pad, as the waypoint list of ChangeFlightplanIntoWpListAGL
        /// ends. The pads stand at their own height (ft MSL) over the ground given, e.g. a rig's
        /// deck over the sea; a destination without a pad node lies on the ground.
        /// </summary>
        private static List<GeoLocation> HeloPath(AiAircraft ac, double ground)
        {
            List<GeoLocation> path = new List<GeoLocation>();
            if (ac.departureGate != null)
            {
                GeoLocation pad = ac.departureGate.Point.clone();
                // The pad is placed at its height over the ground, never below 0. A deck at 150 ft
                // MSL over ground at 0 gives 150; a pad at 500 ft over ground at 520 gives 0.
                pad.Altitude = Math.Max(0, ac.departureGate.Point.Altitude - ground);
                pad.AirSpeed = 0;
                path.Add(pad);
            }
            path.AddRange(ac.aifp.waypoints);
            if (ac.helipadLoc != null)
            {
                // the plan's own last point on the pad (at 0) stands for the pad
                if (GeoCalc.distanceFeet(path[path.Count - 1], ac.helipadLoc) < 1)
                {
                    path.RemoveAt(path.Count - 1);
                }
                GeoLocation pad = ac.helipadLoc.clone();
                pad.Altitude = ac.arrivalGate == null ? 0 : Math.Max(0, ac.arrivalGate.Point.Altitude - ground);
                pad.AirSpeed = 0;
                path.Add(pad);
            }
            return path;
        }

        /// <summary>
        /// Where a helicopter stands the given seconds after it set off along path. Each leg is
        /// flown at its end point's speed (or its start's when that is 0); a leg to a point of
        /// speed 0 is a hover point, climbed or descended to at HeloHoverFeetPerMinute. Height
        /// changes evenly over a leg. After the last point arrived is set and the last point
        /// returned.
        /// </summary>
        public static GeoLocation HeloPositionAt(List<GeoLocation> path, double seconds, out bool arrived)
        {
            arrived = false;
            for (int i = 1; i < path.Count; i++)
            {
                GeoLocation from = path[i - 1];
                GeoLocation to = path[i];
                double feet = GeoCalc.distanceFeet(from, to);
                double kts = to.AirSpeed > 0 ? to.AirSpeed : from.AirSpeed;
                // The leg time in seconds is nm divided by knots times 3600. For example, 0.5 nm
                // at 90 kt takes 20 s.
                double legSeconds = kts > 0 ? feet / Definitions.NmInFeet / kts * 3600 : 0;
                if (to.AirSpeed <= 0)
                {
                    // A hover leg lasts at least as long as the height change at 500 fpm. Dropping
                    // 100 ft takes at least 12 s.
                    legSeconds = Math.Max(legSeconds, Math.Abs(to.Altitude - from.Altitude) / HeloHoverFeetPerMinute * 60);
                }
                if (seconds < legSeconds)
                {
                    // Position and height both move by the same fraction. Ten seconds into a
                    // 20-second leg gives the midpoint at half the height change.
                    double f = seconds / legSeconds;
                    double heading = GeoCalc.degreeBearing(from, to);
                    GeoLocation pos = GeoCalc.FindPointAtDistanceFrom(from, heading, f * feet / Definitions.NmInFeet);
                    pos.Altitude = from.Altitude + (to.Altitude - from.Altitude) * f;
                    // A leg shorter than 1 ft keeps the previous point's heading, since there is
                    // no bearing to follow.
                    pos.Heading = feet > 1 ? heading : from.Heading;
                    pos.AirSpeed = kts;
                    return pos;
                }
                seconds -= legSeconds;
            }
            arrived = true;
            return path[path.Count - 1].clone();
        }

        /// <summary>
        /// null passes through, and longer strings are cut: "ABCDEFGH" with length 6 gives
        /// "ABCDEF".
        /// </summary>
        public string CutToLength(string source, int len)
        {
            if (source != null && source.Length > len)
            {
                return source.Substring(0, len);
            }
            return source;
        }

        /// <summary>
        /// Attaches an informational plan to an already bound live aircraft. The airports are found
        /// as in dispatchWithFlightPlan, but without the AllowArtificialAi check. The cruise is the
        /// start altitude and startLoc is the only waypoint. Every exception is swallowed without a
        /// log.
        /// </summary>
        private void SetFlightPlanForLiveAi(AiAircraft newAc)
        {
            try
            {
                string departureIcao = newAc.fromICAO;
                string arrivalIcao = newAc.toICAO;
                // calculate the reverse heading
                double reverseHeading = newAc.heading - 180;
                if (reverseHeading < 0)
                {
                    reverseHeading = reverseHeading + 360;
                }
                double offset2 = 0d;
                AirportInformation departureAirport = profile.rwDB.GetAirport(departureIcao);
                if (newAc.range == 0)
                {
                    newAc.range = 2000;
                    newAc.runwayLength = 6000;
                }
                // we don't know either airport. At least one required to create the plane
                if (departureAirport == null && (newAc.range > 0))
                {
                    if (newAc.verticalSpeed > 1000)
                    {
                        double nmDistance = newAc.altitude / 30000d * 100;
                        GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, reverseHeading, nmDistance);
                        departureAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, newAc.runwayLength);
                    }
                    else if (newAc.verticalSpeed < -1000)
                    {
                        // we don't know where we are coming from, so our only known destination is in range of the aircraft
                        double nmDistance = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                        GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, reverseHeading, nmDistance);
                        departureAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, newAc.runwayLength);
                    }
                    else
                    {
                        int maxRange = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                        // offset if possible below 50nm
                        double minRange = rnd.Next(Math.Min(50, maxRange), maxRange);
                        offset2 = maxRange - minRange;
                        GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, reverseHeading, minRange);
                        departureAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, newAc.runwayLength);
                    }
                    if (departureAirport == null)
                    {
                        departureAirport = profile.rwDB.GetHubInBox(newAc.startLoc, newAc.range, newAc.range * 0.5, newAc.runwayLength, false);
                    }
                }
                if (departureAirport != null)
                {
                    newAc.fromICAO = departureAirport.icao;
                    newAc.fromDescription = profile.GetAirportDescriptionForIcao(newAc.fromICAO);
                    AirportInformation arrivalAirport = profile.rwDB.GetAirport(arrivalIcao);
                    // we know the origin but not the destination
                    if (arrivalAirport == null)
                    {
                        if (newAc.verticalSpeed > 1000)
                        {
                            // we don't know where we are going, so our only departure is in range of the aircraft
                            double nmDistance = rnd.Next(Convert.ToInt32(newAc.range * 0.25), Convert.ToInt32(newAc.range * 0.75));
                            GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, nmDistance);
                            arrivalAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, newAc.runwayLength);
                        }
                        else if (newAc.verticalSpeed < -1000)
                        {
                            double nmDistance = newAc.altitude / 30000d * 100;
                            // probaby in the wrong direction
                            GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, nmDistance);
                            arrivalAirport = profile.rwDB.GetClosestHub(searchPoint, 200, newAc.runwayLength);
                        }
                        else
                        {
                            GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(newAc.startLoc, newAc.heading, offset2);
                            arrivalAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, newAc.runwayLength); // this will probably break because of the direction
                        }
                        if (arrivalAirport == null)
                        {
                            arrivalAirport = profile.rwDB.GetHubInBox(newAc.startLoc, newAc.range, newAc.range * 0.5, newAc.runwayLength, false);
                        }
                    }
                    if (arrivalAirport != null)
                    {
                        newAc.toICAO = arrivalAirport.icao;
                        newAc.toDescription = profile.GetAirportDescriptionForIcao(newAc.toICAO);

                        newAc.aifp = new AiFlightPlan(departureAirport.icao, departureAirport.latitude, departureAirport.longitude,
                        arrivalAirport.icao, arrivalAirport.latitude, arrivalAirport.longitude, Convert.ToInt32(newAc.startLoc.Altitude));
                        newAc.aifp.waypoints.Add(newAc.startLoc);
                        newAc.aifp.writeIFRPlanToFile();
                        simconnect.AISetAircraftFlightPlan(newAc.objectId, newAc.aifp.flightPlanFile, MainDialog.DATA_REQUESTS.SET_FLIGHTPLAN);
                    }
                }
            }
            catch { }
        }
        
        /// <summary>
        /// Rebuilds an aircraft's plan from its current position instead of its spawn position. It
        /// applies the same airport search, the REALTRAFFIC override rule and the AllowArtificialAi
        /// rule as dispatchWithFlightPlan, and cruises at the current altitude. When create is true
        /// the result goes on the route queue; otherwise the caller uses aifp itself, as
        /// CheckHybridSwitch does.
        /// </summary>
        public void UpdateFlightPlan(AiAircraft existingAc, bool create)
        {
            try
            {
                string departureIcao = existingAc.fromICAO;
                string arrivalIcao = existingAc.toICAO;
                if (Definitions.logCreates) profile.logIt(DateTime.Now.ToString("HH:mm:ss") + " Update " + existingAc.callsign + " " + existingAc.originalFrom + " - " + existingAc.originalTo + " -> " + departureIcao + " - " + arrivalIcao);
                // The codes in force before this update become the before side for the next
                // update's log.
                existingAc.originalFrom = departureIcao;
                existingAc.originalTo = arrivalIcao;
                // calculate the reverse heading
                double reverseHeading = existingAc.heading - 180;
                if (reverseHeading < 0)
                {
                    reverseHeading = reverseHeading + 360;
                }
                double offset2 = 0d;
                AirportInformation departureAirport = profile.rwDB.GetAirport(departureIcao);
                if(profile.Datasource == DATASOURCE.REALTRAFFIC && departureAirport == null)
                {
                    if (departureIcao != null && departureIcao.Length >= 4)
                    {
                        existingAc.overrideAirports = true;
                    }
                }
                if (existingAc.range == 0)
                {
                    existingAc.range = 2000;
                    existingAc.runwayLength = 6000;
                }
                // we don't know either airport. At least one required to create the plane
                if (departureAirport == null && (profile.AllowArtificialAi) && existingAc.range > 0)
                {
                    if (existingAc.verticalSpeed > 1000)
                    {
                        double nmDistance = existingAc.altitude / 30000d * 100;
                        GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(existingAc.currentLoc, reverseHeading, nmDistance);
                        departureAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, existingAc.runwayLength);
                    }
                    else if (existingAc.verticalSpeed < -1000)
                    {
                        // we don't know where we are coming from, so our only known destination is in range of the aircraft
                        double nmDistance = rnd.Next(Convert.ToInt32(existingAc.range * 0.25), Convert.ToInt32(existingAc.range * 0.75));
                        GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(existingAc.currentLoc, reverseHeading, nmDistance);
                        departureAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, existingAc.runwayLength);
                    }
                    else
                    {
                        int maxRange = rnd.Next(Convert.ToInt32(existingAc.range * 0.25), Convert.ToInt32(existingAc.range * 0.75));
                        // offset if possible below 50nm
                        double minRange = rnd.Next(Math.Min(50, maxRange), maxRange);
                        offset2 = maxRange - minRange;
                        GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(existingAc.currentLoc, reverseHeading, minRange);
                        departureAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, existingAc.runwayLength);
                    }
                    if (departureAirport == null)
                    {
                        departureAirport = profile.rwDB.GetHubInBox(existingAc.currentLoc, existingAc.range, existingAc.range * 0.5, existingAc.runwayLength, false);
                    }
                }
                if (departureAirport != null)
                {
                    existingAc.fromICAO = departureAirport.icao;
                    existingAc.fromDescription = profile.GetAirportDescriptionForIcao(existingAc.fromICAO);
                    AirportInformation arrivalAirport = profile.rwDB.GetAirport(arrivalIcao);
                    // we know the origin but not the destination
                    if(profile.Datasource == DATASOURCE.REALTRAFFIC && arrivalAirport == null)
                    {
                        if (arrivalIcao != null && arrivalIcao.Length >= 4)
                        {
                            existingAc.overrideAirports = true;
                        }
                    }
                    if (arrivalAirport == null && (profile.AllowArtificialAi))
                    {
                        if (existingAc.verticalSpeed > 1000)
                        {
                            // we don't know where we are going, so our only departure is in range of the aircraft
                            double nmDistance = rnd.Next(Convert.ToInt32(existingAc.range * 0.25), Convert.ToInt32(existingAc.range * 0.75));
                            GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(existingAc.currentLoc, existingAc.heading, nmDistance);
                            arrivalAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, existingAc.runwayLength);
                        }
                        else if (existingAc.verticalSpeed < -1000)
                        {
                            double nmDistance = existingAc.altitude / 30000d * 100;
                            // probaby in the wrong direction
                            GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(existingAc.currentLoc, existingAc.heading, nmDistance);
                            arrivalAirport = profile.rwDB.GetClosestHub(searchPoint, 200, existingAc.runwayLength);
                        }
                        else
                        {
                            GeoLocation searchPoint = GeoCalc.FindPointAtDistanceFrom(existingAc.currentLoc, existingAc.heading, offset2);
                            arrivalAirport = profile.rwDB.GetClosestHub(searchPoint, 2000, existingAc.runwayLength); // this will probably break because of the direction
                        }
                        if (arrivalAirport == null)
                        {
                            arrivalAirport = profile.rwDB.GetHubInBox(existingAc.currentLoc, existingAc.range, existingAc.range * 0.5, existingAc.runwayLength, false);
                        }
                    }
                    if (arrivalAirport != null)
                    {
                        if (Definitions.logCreates) profile.logIt("plan <" + existingAc.title + "> <" + existingAc.callsign + ">");
                        existingAc.fromICAO = departureAirport.icao;
                        existingAc.fromDescription = profile.GetAirportDescriptionForIcao(existingAc.fromICAO);
                        existingAc.toICAO = arrivalAirport.icao;
                        existingAc.toDescription = profile.GetAirportDescriptionForIcao(existingAc.toICAO);
                        int alt = Convert.ToInt32(existingAc.currentLoc.Altitude);
                        existingAc.aifp = new AiFlightPlan(departureAirport.icao, departureAirport.latitude, departureAirport.longitude,
                            arrivalAirport.icao, arrivalAirport.latitude, arrivalAirport.longitude, alt);

                        // addjust aiplan to our current position
                        double d_source = GeoCalc.distanceFeet(existingAc.currentLoc, departureAirport.MyLocation);
                        double d_dest = GeoCalc.distanceFeet(existingAc.currentLoc, arrivalAirport.MyLocation);
                        if (profile.mode == OPERATION_MODE.SIMAI)
                        {
                            if (profile.RouteType == ROUTING_TYPE.DIRECT || Definitions.Instance.Datasource == DATASOURCE.OPENSKY)
                            {
                                existingAc.aifp.waypoints.Clear();
                                if (d_source < 35 * Definitions.NmInFeet)
                                {
                                    double heading = GeoCalc.degreeBearing(departureAirport.MyLocation, existingAc.currentLoc);
                                    GeoLocation departureFix = GeoCalc.FindPointAtDistanceFrom(departureAirport.MyLocation, heading, 40);
                                    existingAc.aifp.waypoints.Add(departureFix);
                                }
                                existingAc.aifp.waypoints.Add(existingAc.currentLoc);
                                // fpPos is the count after the current position was added, so the
                                // aircraft resumes right after it. For example, departureFix plus
                                // currentLoc gives fpPos 2.
                                existingAc.aifp.fpPos = Convert.ToDouble(existingAc.aifp.waypoints.Count);
                                if (d_dest > 80 * Definitions.NmInFeet)
                                {
                                    double heading = GeoCalc.degreeBearing(arrivalAirport.MyLocation, existingAc.currentLoc);
                                    GeoLocation approachFix = GeoCalc.FindPointAtDistanceFrom(arrivalAirport.MyLocation, heading, 60);
                                    existingAc.aifp.waypoints.Add(approachFix);
                                }
                            }
                        }
                        if (profile.mode == OPERATION_MODE.HYBRID)
                        {
                            existingAc.aifp.waypoints.Clear();
                            existingAc.aifp.waypoints.Add(existingAc.currentLoc);
                            existingAc.aifp.fpPos = 1;
                        }
                        if(create) MainDialog.Instance.EnqueueRouteRequest(existingAc);
                    }
                }
            }
            catch (Exception ex)
            {
                profile.logIt("UpdateFlightPlan: Exception " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the first other live aircraft that is above 2000 ft AGL on the same runway. It
        /// must have a velocityZ within 60, be within 7 nm and within 30 degrees of the master's
        /// nose, be within 2000 ft in altitude, and head within 45 degrees. master.assignedRunway
        /// must not be null.
        /// </summary>
        public AiAircraft GetTrafficConflict(AiAircraft master)
        {
            if (master.currentLoc != null)
            {
                foreach (AiAircraft ac in liveAI)
                {
                    if (ac.objectId != master.objectId && ac.currentLoc != null && ac.currentLoc.AltAGL > 2000
                        && Math.Abs(ac.velocityZ - master.velocityZ) < 60
                        && master.assignedRunway.Equals(ac.assignedRunway)
                        && GeoCalc.distanceFeet(master.currentLoc, ac.currentLoc) / Definitions.NmInFeet < 7)
                    {
                        double bearing = GeoCalc.degreeBearing(master.currentLoc, ac.currentLoc);
                        if (Math.Abs(GeoCalc.GetAngleBetween(master.currentLoc.Heading, bearing)) < 30
                        && Math.Abs(ac.currentLoc.Altitude - master.currentLoc.Altitude) < 2000
                        && Math.Abs(GeoCalc.GetAngleBetween(master.currentLoc.Heading, ac.currentLoc.Heading)) < 45)
                        {
                            return ac; // conflict
                        }
                    }
                }
            }
            return null; // no conflict found
        }

        /// <summary>
        /// Clears every reference to this aircraft from the live aircraft's trafficConflict, so
        /// none keeps following one that has gone.
        /// </summary>
        public void removeConflicts(AiAircraft aircraft)
        {
            foreach (AiAircraft ac in liveAI)
            {
                if (ac.trafficConflict == aircraft)
                {
                    ac.trafficConflict = null;
                }
            }
        }

        /// <summary>
        /// Builds each airport's taxi map once and caches it by ICAO. A failed build is not cached,
        /// so it is tried again on the next call. The location is only used for the first build.
        /// </summary>
        public Map GetAirportMap(string icao, GeoLocation where)
        {
            Map map = null;
            if (icao == null)
            {
                return null;
            }
            if (!this.airportMaps.TryGetValue(icao, out map))
            {
                try
                {
                    map = this.mapFactory.GenerateMapForIcao(icao, where, true);
                    this.airportMaps.Add(icao, map);
                }
                catch
                {
                    // some airports do not exist, or the scenery config is broken
                }
            }
            return map;
        }


        /// <summary>
        /// Moves an offline aircraft to the live list. It stops the offline data request, marks the
        /// aircraft LIVE and switched, and binds a native slot for once-a-second data when one is
        /// free.
        /// </summary>
        public void SwitchOfflineToLive(AiAircraft aiac)
        {
            simconnect.RequestDataOnSimObject(aiac.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT,
                    aiac.objectId, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
            aiac.mode = OPERATION_MODE.LIVE;
            aiac.switchedToLive = true;
            offlineTraffic.Remove(aiac);
            liveAI.Add(aiac);
            int freeOffset = this.GetFreeDataRequestOffset();
            if (freeOffset != -1)
            {
                aiac.baseDataRequest = MainDialog.DATA_REQUESTS.NATIVE_AI_DATA_BASE;
                aiac.dataRequestOffset = freeOffset;
                simconnect.RequestDataOnSimObject(aiac.boundDataRequest(), MainDialog.DEFINITIONS.AI_DATASTRUCT,
                    aiac.objectId, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                aiac.boundDefinition = MainDialog.DEFINITIONS.AI_DATASTRUCT;
            }
        }

    }
}
