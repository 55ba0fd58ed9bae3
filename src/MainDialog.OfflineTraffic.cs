using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.FlightSimulator.SimConnect;
using BellaRia.Database;
using BellaRia.OfflineTraffic;

namespace BellaRia
{
    /// <summary>
    /// Offline and static traffic at the airports near the user: the per-second step that fills
    /// their gates and pads, lets the offline aircraft depart and arrive and parks the arrived
    /// ones, and the data replies of the objects it created.
    /// </summary>
    public partial class MainDialog : Form
    {
        /// <summary>Airports and virtual pads within this many nm of the user get traffic.</summary>
        private const double OfflineRangeNm = 20;
        /// <summary>Seconds between two fills of the nearby airports.</summary>
        private const int OfflineFillSeconds = 30;
        /// <summary>Seconds a parked offline aircraft waits at least before it departs.</summary>
        private const int OfflineDepartSeconds = 60;
        /// <summary>Model of the rotor object put on helicopters whose model has no turning rotor.</summary>
        public const string RotorModel = "LLTX_Rotor";
        /// <summary>Distance of the pushback tug ahead of the aircraft position, in feet.</summary>
        private const double TugDistanceFeet = 40;

        /// <summary>The data replies of the objects created for offline and static traffic.</summary>
        private static readonly uint[] createdObjectRequests =
        {
            (uint)DATA_REQUESTS.REQUEST_STATIC_AIRCRAFT_DATA, (uint)DATA_REQUESTS.REQUEST_PARKED_AIRCRAFT_DATA,
            (uint)DATA_REQUESTS.REQUEST_OFFLINE_AIRCRAFT_DATA, (uint)DATA_REQUESTS.REPLACE_OFFLINE_AIRCRAFT_DATA,
            (uint)DATA_REQUESTS.REQUEST_OFFLINE_ENROUTE_AIRCRAFT_DATA, (uint)DATA_REQUESTS.CREATE_HELIPAD_OBJECT_DATA
        };

        private int offlineSeconds;
        private int offlineAirportIndex;

        /// <summary>
        /// Per second: every OfflineFillSeconds the nearby airports and virtual pads are filled,
        /// then waiting offline aircraft depart or arrive, arrived ones are parked and far ones
        /// removed. With SpreadOutCreates one airport is filled per pass and one aircraft set off
        /// per second.
        /// </summary>
        private void OfflineTrafficLoop()
        {
            if (simconnect == null || aiHandler == null || userPosition == null)
            {
                return;
            }
            if (offlineSeconds++ % OfflineFillSeconds == 0)
            {
                FillNearbyAirports();
            }
            DispatchWaitingOffline();
            ParkArrivedAircraft();
        }

        private void FillNearbyAirports()
        {
            List<Map> maps = new List<Map>();
            foreach (string icao in profile.rwDB.GetAirportsInRange(userPosition, OfflineRangeNm))
            {
                Map map = GetAirportMap(icao);
                if (map != null)
                {
                    maps.Add(map);
                }
            }
            if (profile.SpreadOutCreates && maps.Count > 1)
            {
                maps = new List<Map>() { maps[offlineAirportIndex++ % maps.Count] };
            }
            foreach (Map map in maps)
            {
                // statics first: the offline pass may turn some of them into moving traffic
                if (profile.AddStaticAircraft)
                {
                    AddStaticAircraft(map);
                }
                if (profile.AddOfflineTraffic)
                {
                    DispatchOfflineTraffic(map);
                }
            }
            List<Node> pads = new List<Node>();
            foreach (VirtualHelipad vh in profile.offlineDB.virtualHelipads)
            {
                if (GeoCalc.distanceFeet(userPosition, vh.Node.Point) / Definitions.NmInFeet <= OfflineRangeNm)
                {
                    pads.Add(vh.Node);
                    if (vh.Node.showsPadObject && !vh.padObjectCreated)
                    {
                        // the pad object's id comes with CREATE_HELIPAD_OBJECT_DATA, in this order;
                        // a pad from an earlier connection is created again
                        vh.padObjectCreated = true;
                        vh.objectId = 0;
                        activePadObjects.Remove(vh);
                        activePadObjects.Add(vh);
                        SIMCONNECT_DATA_INITPOSITION pos = new SIMCONNECT_DATA_INITPOSITION();
                        pos.Latitude = vh.latitude;
                        pos.Longitude = vh.longitude;
                        pos.Altitude = vh.altitude;
                        pos.Heading = vh.headingDegrees;
                        pos.OnGround = 1;
                        simconnect.AICreateSimulatedObject("LLTX_Helipad_" + vh.padObjectType, pos, DATA_REQUESTS.CREATE_HELIPAD_OBJECT);
                    }
                }
            }
            // without offline traffic the pads get static helicopters only
            if (pads.Count > 0 && (profile.AddOfflineTraffic || (profile.AddStaticAircraft && profile.StaticHelos)))
            {
                PopulateVirtualPads(pads);
            }
        }

        /// <summary>
        /// Fills staticAircraftPercentage percent of the airport's stands with parked aircraft of
        /// the chosen sources: airliners from the model database at gates that fit their span
        /// (by the gates' airline codes with StaticByGateCodes), GA or military planes on the
        /// other stands, and helicopters on the pads.
        /// </summary>
        private void AddStaticAircraft(Map map)
        {
            if (ignoreStaticIcaos.Contains(map.icao))
            {
                return;
            }
            int desired = Convert.ToInt32(map.Gates.Count * profile.staticAircraftPercentage / 100.0);
            int inUse = map.Gates.Count(g => g.Occupied);
            List<AiModel> airliners = profile.StaticAirliners ? StaticAirlinerModels() : new List<AiModel>();
            for (int tries = map.Gates.Count; inUse < desired && tries > 0; tries--)
            {
                Node gate = null;
                if (airliners.Count > 0 && rnd.Next(100) < 70)
                {
                    gate = PlaceStaticAirliner(map, airliners);
                }
                if (gate == null)
                {
                    gate = PlaceStaticOffline(map);
                }
                if (gate != null)
                {
                    inUse++;
                }
            }
            if (profile.StaticHelos && profile.offlineDB.helicopters.Count > 0)
            {
                int desiredHelos = Convert.ToInt32(map.Helipads.Count * profile.staticAircraftPercentage / 100.0);
                int helosInUse = map.Helipads.Count(h => h.Occupied);
                foreach (Node pad in map.Helipads.Where(h => !h.Occupied).ToList())
                {
                    List<OfflineModel> helos = profile.GetHelicoptersByIcao(map.icao).Where(h => h.isMilitary == (map.isMilitary && !map.isCivillian)).ToList();
                    if (helosInUse >= desiredHelos || helos.Count == 0 || GeoCalc.distanceFeet(userPosition, pad.Point) < 100)
                    {
                        continue;
                    }
                    OfflineModel helo = helos[rnd.Next(helos.Count)];
                    AiAircraft ac = CreateStaticAircraft(map, pad, helo.title, helo.icaoCode, "", 0, helo.isMilitary);
                    ac.isHelicopter = true;
                    ac.attachRotor = helo.attachRotor;
                    ac.shiftX = helo.shiftX;
                    ac.shiftY = helo.shiftY;
                    ac.shiftZ = helo.shiftZ;
                    ac.shiftPitch = helo.shiftPitch;
                    helosInUse++;
                }
            }
        }

        /// <summary>
        /// The model database entries that can be parked: installed and not marked broken.
        /// </summary>
        private List<AiModel> StaticAirlinerModels()
        {
            List<AiModel> res = new List<AiModel>();
            if (profile.aiDB == null || profile.aiDB.models == null)
            {
                return res;
            }
            foreach (AiModel am in profile.aiDB.models)
            {
                try
                {
                    if (profile.IsAircraftTitleValid(am.modelName) && (profile.aiDB.brokenModels == null || !profile.aiDB.brokenModels.Contains(am.modelName)))
                    {
                        res.Add(am);
                    }
                }
                catch
                {
                    // no installed models known (not connected yet)
                }
            }
            return res;
        }

        /// <summary>
        /// One airliner at a gate that fits its span. With StaticByGateCodes the airline is taken
        /// from a free gate's airline codes and its models are preferred. Returns the gate, or
        /// null when no gate fits.
        /// </summary>
        private Node PlaceStaticAirliner(Map map, List<AiModel> models)
        {
            List<AiModel> candidates = models;
            if (profile.StaticByGateCodes)
            {
                List<Node> coded = map.Gates.Where(g => !g.Occupied && !string.IsNullOrEmpty(g.IcaoCodes)).ToList();
                if (coded.Count > 0)
                {
                    string[] codes = coded[rnd.Next(coded.Count)].IcaoCodes.ToUpper().Split('|');
                    string code = codes[rnd.Next(codes.Length)];
                    List<AiModel> ofAirline = models.Where(m => code.Equals(m.airlineMapping)).ToList();
                    if (ofAirline.Count > 0)
                    {
                        candidates = ofAirline;
                    }
                }
            }
            AiModel model = candidates[rnd.Next(candidates.Count)];
            // wingSpan is in feet, the gates' radius in metres
            double spanMeters = model.wingSpan * Definitions.FeetInMeters;
            Node gate = map.GetClosestGate(map.Location, userPosition, spanMeters, model.airlineMapping, false, true, model.IsCargoPlane);
            if (gate == null)
            {
                return null;
            }
            string type = model.typeMappings != null && model.typeMappings.Count > 0 ? model.typeMappings[0] : "";
            CreateStaticAircraft(map, gate, model.modelName, type, model.airlineMapping, spanMeters, false).isCargoPlane = model.IsCargoPlane;
            return gate;
        }

        /// <summary>
        /// One GA plane (civil fields) or military plane (military fields) on a free stand that is
        /// not a gate, from the offline models. Returns the stand, or null.
        /// </summary>
        private Node PlaceStaticOffline(Map map)
        {
            bool military = map.isMilitary && !map.isCivillian;
            if ((military && !profile.StaticMilitary) || (!military && !profile.StaticGA))
            {
                return null;
            }
            List<OfflineModel> models = military ? profile.GetMilitaryPlanesByIcao(map.icao) : profile.GetGAPlanesByIcao(map.icao);
            List<Node> stands = map.Gates.Where(g => !g.Occupied && !g.StrId.Contains("GATE") && GeoCalc.distanceFeet(userPosition, g.Point) >= 100).ToList();
            if (models.Count == 0 || stands.Count == 0)
            {
                return null;
            }
            OfflineModel model = models[rnd.Next(models.Count)];
            Node stand = stands[rnd.Next(stands.Count)];
            CreateStaticAircraft(map, stand, model.title, model.icaoCode, military ? "AIR FORCE" : "PRIVATE", 0, military);
            return stand;
        }

        /// <summary>
        /// Creates a static aircraft on the stand's point; its data reply moves it onto the tee
        /// that fits its span (MoveToParkingPoint).
        /// </summary>
        private AiAircraft CreateStaticAircraft(Map map, Node stand, string title, string type, string airline, double spanMeters, bool military)
        {
            AiAircraft ac = new AiAircraft("LLTX_STATIC", "LLTX_STATIC" + (staticAircraftHexIds++), 0, title, stand.Point);
            ac.fromICAO = map.icao;
            ac.landOnIcao = map.icao;
            ac.atcAirline = airline;
            ac.displayedType = type;
            ac.isMilitary = military;
            ac.trafficState = TRAFFICSTATE.PARKED;
            ac.parkTimestamp = DateTime.Now;
            ac.arrivalGate = stand;
            stand.Occupied = true;
            stand.Static = true;
            ac.startLocation = new SIMCONNECT_DATA_INITPOSITION();
            ac.startLocation.Latitude = stand.Point.Latitude;
            ac.startLocation.Longitude = stand.Point.Longitude;
            ac.startLocation.Heading = stand.Point.Heading;
            ac.startLocation.Altitude = 20000;
            ac.startLocation.OnGround = 1;
            if (Definitions.logCreates) { profile.logIt(map.icao + " request static " + title + " at " + stand.StrId); }
            createSimObjectFIFO.Enqueue(ac);
            simconnect.AICreateSimulatedObject(title, ac.startLocation, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
            return ac;
        }

        /// <summary>
        /// Sets off the offline aircraft that wait: parked outbound ones after OfflineDepartSeconds
        /// (each second with a chance of one in ten), inbound ones that are not created yet with
        /// the same chance. Departed offline aircraft out of range are removed.
        /// </summary>
        private void DispatchWaitingOffline()
        {
            foreach (AiAircraft ac in aiHandler.offlineTraffic.ToList())
            {
                // departed aircraft leave the traffic once they are out of range
                if (ac.objectId != 0 && ac.departureGate != null && ac.trafficState == TRAFFICSTATE.ENROUTE && ac.currentLoc != null
                    && GeoCalc.distanceFeet(userPosition, ac.currentLoc) / Definitions.NmInFeet > profile.RadarRange)
                {
                    RemoveAiAircraft(ac.objectId, false, 40);
                    continue;
                }
                if (rnd.Next(10) != 0)
                {
                    continue;
                }
                if (ac.trafficState == TRAFFICSTATE.OUTBOUND && ac.objectId != 0 && (DateTime.Now - ac.parkTimestamp).TotalSeconds > OfflineDepartSeconds)
                {
                    if (ac.replaceObject && !ac.isHelicopter)
                    {
                        ReplaceOfflineObject(ac);
                    }
                    else
                    {
                        DepartOffline(ac);
                    }
                }
                else if (ac.trafficState == TRAFFICSTATE.INBOUND && ac.objectId == 0)
                {
                    aiHandler.DispatchOfflineTrafficInbound(ac, globalWindDirection);
                    if (ac.aifp == null || !createSimObjectFIFO.Contains(ac))
                    {
                        // no origin found: the gate is given back
                        aiHandler.offlineTraffic.Remove(ac);
                        ac.arrivalGate.Occupied = false;
                    }
                }
                else
                {
                    continue;
                }
                if (profile.SpreadOutCreates)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The outbound plan of a parked offline aircraft. A helicopter gets its plan as a waypoint
        /// list, unless this client flies it itself (melbetraFDE, AiHandler.FlyFsxHelo). Without a
        /// destination it stays parked and tries again.
        /// </summary>
        private void DepartOffline(AiAircraft ac)
        {
            aiHandler.DispatchOfflineTrafficOutbound(ac, globalWindDirection);
            if (ac.aifp == null)
            {
                ac.parkTimestamp = DateTime.Now;
                return;
            }
            if (ac.attachedObjectId != 0)
            {
                simconnect.AIRemoveObject(ac.attachedObjectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                ac.attachedObjectId = 0;
            }
            if (ac.trafficState == TRAFFICSTATE.OUTBOUND)
            {
                if (ac.helipadLoc != null && !ac.melbetraFDE)
                {
                    aiHandler.ChangeFlightplanIntoWpListAGL(ac);
                }
                ac.trafficState = TRAFFICSTATE.ENROUTE;
            }
            if (Definitions.logCreates) { profile.logIt(ac.callsign + " departs " + ac.fromICAO + "-" + ac.toICAO); }
        }

        /// <summary>
        /// A parked simple object that cannot move is replaced by an aircraft at the same spot;
        /// its data reply sets it off.
        /// </summary>
        private void ReplaceOfflineObject(AiAircraft ac)
        {
            uint old = ac.objectId;
            ac.objectId = 0;
            ac.replaceObject = false;
            staticAIObjectIds.Remove(old);
            simconnect.AIRemoveObject(old, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            createSimObjectFIFO.Enqueue(ac);
            simconnect.AICreateNonATCAircraft(ac.title, ac.callsign, ac.startLocation, DATA_REQUESTS.REPLACE_OFFLINE_AIRCRAFT);
        }

        /// <summary>
        /// Arriving aircraft (offline ones en route to their gate, live ones taxiing in) that stand
        /// still on the ground near their arrival gate are removed and created again parked there.
        /// Where no airport is found for the gate (a virtual pad) the aircraft stays as it is.
        /// </summary>
        private void ParkArrivedAircraft()
        {
            foreach (AiAircraft ac in aiHandler.offlineTraffic.Concat(aiHandler.liveAI).ToList())
            {
                // an offline arrival that stopped anywhere on its field counts, a live one only
                // close to its gate (it may just hold on the taxiway)
                bool offline = ac.trafficState == TRAFFICSTATE.ENROUTE && aiHandler.offlineTraffic.Contains(ac);
                if ((!offline && ac.trafficState != TRAFFICSTATE.TAXI_IN) || ac.objectId == 0 || ac.arrivalGate == null || ac.currentLoc == null
                    || ac.currentLoc.OnGround != 1 || ac.currentLoc.GroundSpeed > 1
                    || GeoCalc.distanceFeet(ac.currentLoc, ac.arrivalGate.Point) > (offline ? Definitions.NmInFeet : 1000))
                {
                    continue;
                }
                // the moving object goes once the parked one is requested
                uint moving = ac.objectId;
                parkAircraft(ac);
                if (ac.trafficState == TRAFFICSTATE.PARKED)
                {
                    ac.removeFromView(dataGridView1);
                    aiHandler.removeAI(moving, 14);
                }
            }
        }

        /// <summary>
        /// The first data reply of an object created for offline or static traffic: the object id
        /// is bound to its aircraft, which goes into its list and onto its stand or pad.
        /// </summary>
        private void CreatedObjectData(SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            uint rid = data.dwRequestID;
            uint id = data.dwObjectID;
            if (rid == (uint)DATA_REQUESTS.CREATE_HELIPAD_OBJECT_DATA)
            {
                VirtualHelipad vh = activePadObjects.FirstOrDefault(p => p.objectId == 0);
                if (vh != null)
                {
                    vh.objectId = id;
                    MoveToParkingPoint(id, vh.Node, vh.Node.Point, 0);
                }
                return;
            }
            AiAircraft ac;
            if (!GetDataPool.TryGetValue(id, out ac))
            {
                return;
            }
            GetDataPool.Remove(id);
            ac.objectId = id;
            if (rid == (uint)DATA_REQUESTS.REQUEST_STATIC_AIRCRAFT_DATA || rid == (uint)DATA_REQUESTS.REQUEST_PARKED_AIRCRAFT_DATA)
            {
                aiHandler.staticAircraft.Add(ac);
                PlaceOnStand(ac, ac.arrivalGate);
            }
            else if (rid == (uint)DATA_REQUESTS.REPLACE_OFFLINE_AIRCRAFT_DATA)
            {
                DepartOffline(ac);
            }
            else if (rid == (uint)DATA_REQUESTS.REQUEST_OFFLINE_AIRCRAFT_DATA)
            {
                ac.parkTimestamp = DateTime.Now;
                PlaceOnStand(ac, ac.departureGate);
            }
            else if (ac.melbetraFDE)
            {
                // en route, flown by this client from now on like the outbound ones: per frame
                // from the helo request range (AiHandler.FlyFsxHelo)
                ac.CreateTimestamp = DateTime.Now;
                int offset = aiHandler.GetFreeFsxHeloDataRequestOffset();
                if (offset != -1)
                {
                    ac.baseDataRequest = DATA_REQUESTS.FSX_HELO_DATA_BASE;
                    ac.dataRequestOffset = offset;
                    ac.boundDefinition = DEFINITIONS.AI_DATASTRUCT;
                    simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, id, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                }
            }
            else
            {
                // en route: polled like the other offline traffic; the aircraft outside ATC fly
                // their plan as waypoints
                int offset = aiHandler.GetFreeOfflineDataRequestOffset();
                if (offset != -1)
                {
                    ac.baseDataRequest = DATA_REQUESTS.OFFLINE_AI_DATA_BASE;
                    ac.dataRequestOffset = offset;
                    ac.boundDefinition = DEFINITIONS.AI_DATASTRUCT;
                    simconnect.RequestDataOnSimObject(ac.boundDataRequest(), DEFINITIONS.AI_DATASTRUCT, id, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                }
                if (ac.isHelicopter && ac.helipadLoc != null)
                {
                    aiHandler.ChangeFlightplanIntoWpListAGL(ac);
                }
                else if (ac.arrivalSloped && ac.aifp != null)
                {
                    aiHandler.ChangeFlightplanIntoWpListMSL(ac);
                }
            }
        }

        /// <summary>
        /// Puts a parked object onto its stand: a pad or virtual pad takes its own point and
        /// height, a gate the tee that fits the model's span. Helicopters get their rotor.
        /// </summary>
        private void PlaceOnStand(AiAircraft ac, Node stand)
        {
            if (stand == null)
            {
                return;
            }
            stand.Occupied = true;
            stand.OccupiedById = ac.objectId;
            stand.Static = ac.trafficState == TRAFFICSTATE.PARKED;
            if (stand.map == null || ac.isHelicopter)
            {
                MoveToParkingPoint(ac.objectId, stand, stand.Point, 0);
            }
            else
            {
                AiModel model = profile.aiDB == null ? null : profile.GetModelFromDatabase(ac.title);
                double span = model == null ? 0 : model.wingSpan * Definitions.FeetInMeters;
                MoveToParkingPoint(ac.objectId, stand, GetParkingPoint(stand, span, 0), 0);
            }
            if (ac.isHelicopter && ac.attachRotor)
            {
                AttachRotor(ac);
            }
        }
    }
}
