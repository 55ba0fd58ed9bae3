/*
 * Places offline AI traffic at airports and virtual helipads through SimConnect, and wraps the
 * freeze, hold-short and view-pan events used on AI objects. DispatchOfflineTraffic fills a Map in
 * up to three passes (helicopters, military planes, GA planes), and PopulateVirtualPads does the
 * same for a list of standalone pads. Each pass counts occupied nodes, derives a target from the
 * profile percentages, may turn static aircraft into moving ones, picks a model, and builds an
 * AiAircraft that is added to aiHandler.offlineTraffic and marked INBOUND or OUTBOUND at random.
 * Every create request sent in this file is paired with one enqueue of the same AiAircraft on
 * createSimObjectFIFO, and the counter staticAircraftHexIds is shared by all passes to keep
 * generated ids distinct. Node.Occupied and Node.Static are the shared bookkeeping that later
 * passes and the static-aircraft toggle rely on.
 */
#region UsingDirectives

using System;
using Microsoft.FlightSimulator.SimConnect;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Drawing;
using System.Collections.Concurrent;
using BellaRia.OfflineTraffic;
using BellaRia.Database;

#endregion

namespace BellaRia
{
    public partial class MainDialog : Form
    {
        /// <summary>
        /// Runs the helicopter, military and GA passes in that order on one airport map. Each pass
        /// decides on its own whether it applies. The GA pass can return early, and because it is
        /// the last pass that has the same effect as leaving its loop.
        /// </summary>
        void DispatchOfflineTraffic(Map map)
        {
            // A null map or an ICAO on the ignore list leaves every node untouched.
            if (map == null) { return; }
            if (ignoreStaticIcaos.Contains(map.icao)) { return; }

            // The helicopter pass needs at least one helicopter model in the offline database and
            // a helicopter percentage above zero.
            if (profile.offlineDB.helicopters.Count > 0 && profile.OfflineTrafficPercentHelo > 0)
            {
                // helcopter pads to be filled
                List<Node> helipads = new List<Node>();
                // On military fields whose RunwayLength is below 3000, every gate is also treated
                // as a helipad. Gates are added first, so they are visited and filled before the
                // real helipads.
                if (map.isMilitary && map.RunwayLength < 3000)
                {
                    helipads.AddRange(map.Gates);
                }
                helipads.AddRange(map.Helipads);

                // Only moving helicopters count toward the target. Static ones are left out, so a
                // pad holding a static never reduces how many new helicopters are placed.
                int helosInUse = 0;
                foreach (Node hp in helipads)
                {
                    if (hp.Occupied && !hp.Static) { helosInUse++; }
                }
                // Target = pads × (heloPct × totalPct / 100) / 100. With 10 pads, heloPct 50 and
                // totalPct 40 this is 50 × 40 / 100 = 20, then 0.2, and 10 × 0.2 = 2.
                // Convert.ToInt32 rounds to nearest with ties to even, so 2.5 becomes 2.
                int desiredHelos = Convert.ToInt32(((double)helipads.Count * ((profile.OfflineTrafficPercentHelo * profile.OfflineTrafficPercent / 100.0) / 100.0)));
                // Any airport with pads gets at least one helicopter, even when the percentages
                // round the target down to zero.
                if (desiredHelos == 0 && helipads.Count > 0) { desiredHelos = 1; }

                foreach (Node p in helipads)
                {
                    // Pads within 100 feet of the user's position are never converted or filled.
                    if (GeoCalc.distanceFeet(userPosition, p.Point) < 100) { continue; }
                    // The helicopter count rises as pads are filled below, so the loop stops as
                    // soon as the target is met.
                    if (helosInUse >= desiredHelos)
                    {
                        break;
                    }
                    if (desiredHelos <= 0)
                    {
                        break;
                    }
                    // A null offliner means a model is still to be picked at random. The
                    // static-conversion test draws rnd.Next(100), which is 0..99, against a
                    // threshold with <=. A threshold of 20 therefore lets 0..20 pass, which is a
                    // 21% chance per static pad.
                    OfflineModel offliner = null;

                    // change statics to moving
                    if (p.Occupied && p.Static && rnd.Next(100) <= (profile.OfflineTrafficPercentHelo * profile.OfflineTrafficPercent / 100.0))
                    {
                        // If no AI object is found for the pad's occupant, the pad stays occupied
                        // and static, and the refill step below skips it.
                        AiAircraft changeAi = aiHandler.getAiAircraft(p.OccupiedById);
                        if (changeAi != null)
                        {
                            // The static aircraft's title, type and rotor settings are copied, so
                            // the same model returns as moving traffic on the same pad.
                            offliner = new OfflineModel();
                            offliner.title = changeAi.title;
                            offliner.icaoCode = changeAi.displayedType;
                            offliner.isMilitary = changeAi.isMilitary;
                            offliner.attachRotor = changeAi.attachRotor;
                            offliner.shiftPitch = changeAi.shiftPitch;
                            offliner.shiftX = changeAi.shiftX;
                            offliner.shiftY = changeAi.shiftY;
                            offliner.shiftZ = changeAi.shiftZ;
                            offliner.melbetraFDE = changeAi.melbetraFDE;
                            // The old static object is removed before the pad is marked free and
                            // non-static, so the pad is never held by both objects.
                            aiHandler.removeAI(p.OccupiedById, 10);
                            p.Occupied = false;
                            p.Static = false;
                            // The pad is now free, so the code below can refill it with the
                            // copied model. Static helicopters never counted, so the refill
                            // counts as one more.
                        }
                    }

                    // Only free pads are filled. A pad just freed by conversion arrives here with
                    // offliner already set, so the random pick loop below is skipped.
                    if (!p.Occupied)
                    {
                        List<OfflineModel> availableAircraft = profile.GetHelicoptersByIcao(map.icao);
                        // The number of attempts equals the model count. An empty list means zero
                        // attempts, so the list is never indexed. Picks are made with replacement,
                        // so a matching model can still be missed.
                        int triesPad = availableAircraft.Count;
                        while (offliner == null && triesPad > 0)
                        {
                            triesPad--;
                            offliner = availableAircraft[rnd.Next(availableAircraft.Count)];
                            // A purely military field (military and not civilian) rejects civilian
                            // models. A field that is both military and civilian accepts either
                            // kind.
                            if (!map.isCivillian && map.isMilitary && !offliner.isMilitary)
                            {
                                offliner = null;
                            }
                            // A non-military field rejects military models.
                            if (!map.isMilitary && offliner.isMilitary)
                            {
                                offliner = null;
                            }
                        }
                        if (offliner != null)
                        {
                            // The pad is marked occupied and counted at once, so the check at the
                            // top of the loop sees it on the next pad.
                            p.Occupied = true;
                            helosInUse++;
                            // The id is the prefix plus the shared counter, read and then
                            // incremented, so every helicopter, military and GA aircraft made in
                            // this file gets a distinct number.
                            AiAircraft aiac = new AiAircraft("LLTH", "LLTX_HELO" + (staticAircraftHexIds++), 0, offliner.title, map.Location);
                            SetOfflineCallsign("LLTH", aiac);
                            aiac.melbetraFDE = true;
                            // Rotor offsets are copied only for models with attachRotor set.
                            // Otherwise they keep the defaults of the new AiAircraft.
                            if (offliner.attachRotor)
                            {
                                aiac.attachRotor = true;
                                aiac.shiftX = offliner.shiftX;
                                aiac.shiftY = offliner.shiftY;
                                aiac.shiftZ = offliner.shiftZ;
                                aiac.shiftPitch = offliner.shiftPitch;
                            }
                            aiac.fromICAO = map.icao;
                            aiac.atcAirline = "";
                            aiac.displayedType = offliner.icaoCode;
                            aiac.isCargoPlane = false;
                            // PARKED is replaced by INBOUND or OUTBOUND just below. parkTimestamp
                            // stays as the creation time.
                            aiac.trafficState = TRAFFICSTATE.PARKED;
                            aiac.parkTimestamp = DateTime.Now;
                            aiac.isHelicopter = true;
                            aiac.isMilitary = offliner.isMilitary;
                            if (Definitions.logCreates) { profile.logIt(map.icao + " request helo " + aiac.title); }
                            // The aircraft joins offlineTraffic before its direction is chosen, so
                            // both inbound and outbound helicopters are tracked there.
                            aiHandler.offlineTraffic.Add(aiac);

                            // rnd.Next(100) < 50 covers 0..49, so half are inbound and half
                            // outbound.
                            if (rnd.Next(100) < 50)
                            {
                                if (Definitions.logCreates) { Console.WriteLine(map.icao + " helo for inbound: " + aiac.callsign + " " + aiac.title); }
                                // Inbound helicopters get no sim object here. The pad is only
                                // reserved as arrivalGate, and it was already marked occupied
                                // above.
                                aiac.trafficState = TRAFFICSTATE.INBOUND;
                                aiac.arrivalGate = p;
                            }
                            else
                            {
                                if (Definitions.logCreates) { Console.WriteLine(map.icao + " helo for outbound: " + aiac.callsign + " " + aiac.title); }
                                aiac.trafficState = TRAFFICSTATE.OUTBOUND;
                                aiac.departureGate = p;
                                // Outbound helicopters start on the pad itself, using its position
                                // and heading with OnGround set.
                                aiac.startLocation = new SIMCONNECT_DATA_INITPOSITION();
                                aiac.startLocation.Latitude = p.Point.Latitude;
                                aiac.startLocation.Longitude = p.Point.Longitude;
                                aiac.startLocation.Heading = p.Point.Heading;
                                aiac.startLocation.Altitude = 20000;
                                aiac.startLocation.OnGround = 1;
                                // Helicopters are always requested as simulated objects at the
                                // exact pad position, never as parked ATC aircraft. The matching
                                // queue entry is added right after the request.
                                aiac.isSimpleObject = true;
                                simconnect.AICreateSimulatedObject(offliner.title, aiac.startLocation, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                                createSimObjectFIFO.Enqueue(aiac);
                            }
                                
                        }
                    }
                }
            }

            // The military pass runs only on fields that are military, not civilian, and have a
            // RunwayLength above 6600.
            if (map.isMilitary && !map.isCivillian && map.RunwayLength > 6600)
            {
                // any milplanes
                int desiredMilPlanes = Convert.ToInt32((double)map.Gates.Count * (((double)profile.OfflineTrafficPercentMil * profile.OfflineTrafficPercent / 100.0) / 100.0));
                // Target = gates × (milPct × totalPct / 100) / 100. For example, 30 gates with
                // milPct 50 and totalPct 40 gives 30 × 0.2 = 6. Unlike the helicopter pass, there
                // is no minimum of one.
                int milPlanesInUse = 0;
                // Every occupied gate counts, statics included. That is why converting a static
                // below lowers the count by one.
                foreach (Node p in map.Gates)
                {
                    if (p.Occupied) { milPlanesInUse++; }
                }
                foreach (Node p in map.Gates)
                {
                    // With a target of zero, this check already stops the loop at the first gate,
                    // because the count is never below zero.
                    if (milPlanesInUse >= desiredMilPlanes)
                    {
                        break;
                    }
                    if (desiredMilPlanes <= 0)
                    {
                        break;
                    }
                    OfflineModel offliner = null;

                    // change statics to moving, only where the spot can be refilled below
                    if (p.Occupied && p.Static && !p.StrId.Contains("GATE") && GeoCalc.distanceFeet(userPosition, p.Point) >= 100
                        && rnd.Next(100) <= (profile.OfflineTrafficPercentMil * profile.OfflineTrafficPercent / 100.0))
                    {
                        AiAircraft changeAi = aiHandler.getAiAircraft(p.OccupiedById);
                        // an aircraft already gone leaves the static stand as it is
                        if (changeAi == null) { continue; }
                        offliner = new OfflineModel();
                        offliner.title = changeAi.title;
                        offliner.icaoCode = changeAi.displayedType;
                        offliner.isMilitary = changeAi.isMilitary;
                        // The static object is removed and the spot freed. Decreasing
                        // milPlanesInUse undoes its earlier count, and the refill below adds it
                        // back.
                        aiHandler.removeAI(p.OccupiedById, 11);
                        p.Occupied = false;
                        p.Static = false;
                        milPlanesInUse--;
                    }

                    // Spots near the user are checked after the conversion step, so a free spot
                    // close to the user is never filled.
                    if (GeoCalc.distanceFeet(userPosition, p.Point) < 100) { continue; }
                    // Nodes whose StrId contains "GATE" are never filled by this pass.
                    if (!p.Occupied && !p.StrId.Contains("GATE"))
                    {
                        List<OfflineModel> availableAircraft = profile.GetMilitaryPlanesByIcao(map.icao);
                        // Only military models are accepted, because map.isMilitary is always true
                        // inside this pass. An empty model list gives zero attempts.
                        int triesMil = availableAircraft.Count;
                        while (offliner == null && triesMil > 0)
                        {
                            triesMil--;
                            offliner = availableAircraft[rnd.Next(availableAircraft.Count)];
                            if (map.isMilitary && !offliner.isMilitary)
                            {
                                offliner = null;
                            }
                        }
                        if (offliner != null)
                        {
                            milPlanesInUse++;
                            p.Occupied = true;
                            // Military aircraft always use the "AIR FORCE" airline and isMilitary
                            // true, whatever the model's own flag says.
                            AiAircraft aiac = new AiAircraft("LLTZ", "LLTX_MIL" + (staticAircraftHexIds++), 0, offliner.title, map.Location);
                            SetOfflineCallsign("LLTZ", aiac);
                            aiac.fromICAO = map.icao;
                            aiac.atcAirline = "AIR FORCE";
                            aiac.isCargoPlane = false;
                            aiac.isMilitary = true;
                            aiac.trafficState = TRAFFICSTATE.PARKED;
                            aiac.parkTimestamp = DateTime.Now;
                            aiac.displayedType = offliner.icaoCode;
                            // The start position is set before the direction is chosen, so both
                            // inbound and outbound aircraft carry it. The parked-ATC request below
                            // does not use it.
                            aiac.startLocation = new SIMCONNECT_DATA_INITPOSITION();
                            aiac.startLocation.Latitude = p.Point.Latitude;
                            aiac.startLocation.Longitude = p.Point.Longitude;
                            aiac.startLocation.Heading = p.Point.Heading;
                            aiac.startLocation.Altitude = 20000;
                            aiac.startLocation.OnGround = 1;
                            if (Definitions.logCreates) { profile.logIt(map.icao + " request milplane " + aiac.title); }
                            aiHandler.offlineTraffic.Add(aiac);

                            if (rnd.Next(100) < 50)
                            {
                                if (Definitions.logCreates) { Console.WriteLine(map.icao + " mil for inbound: " + aiac.callsign + " " + aiac.title); }
                                aiac.trafficState = TRAFFICSTATE.INBOUND;
                                aiac.arrivalGate = p;
                                // The map's sloped-runway flag is copied so later handling of the
                                // arrival can consult it.
                                aiac.arrivalSloped = map.hasSlopedRunway;
                            }
                            else
                            {
                                aiac.trafficState = TRAFFICSTATE.OUTBOUND;
                                aiac.departureGate = p;
                                aiac.departureSloped = map.hasSlopedRunway;
                                // Here the queue entry is added before the create request, whereas
                                // the helicopter path adds it after.
                                createSimObjectFIFO.Enqueue(aiac);
                                // With a sloped runway the aircraft is created as a simulated
                                // object at the spot's exact position. Otherwise
                                // AICreateParkedATCAircraft lets the simulator choose a parking
                                // place at map.icao under this callsign.
                                if (map.hasSlopedRunway)
                                {
                                    simconnect.AICreateSimulatedObject(offliner.title, aiac.startLocation, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                                }
                                else
                                {
                                    simconnect.AICreateParkedATCAircraft(offliner.title, aiac.callsign, map.icao, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                                }
                                if (Definitions.logCreates) { Console.WriteLine(map.icao + " mil for outbound: " + aiac.callsign + " " + aiac.title); }

                            }
                        }
                    }
                }
            }
            // The GA pass runs only on non-military fields with fewer than 20 gates.
            if (!map.isMilitary && (map.Gates.Count < 20))
            {
                // any GA planes
                int desiredGAPlanes = Convert.ToInt32((double)map.Gates.Count * (((double)profile.OfflineTrafficPercentGA * profile.OfflineTrafficPercent / 100.0) / 100.0));
                // Target = gates × (gaPct × totalPct / 100) / 100. For example, 10 gates with
                // gaPct 30 and totalPct 50 gives 10 × 0.15 = 1.5, which Convert.ToInt32 rounds to
                // 2, ties going to even.
                int gaPlanesInUse = 0;
                // As in the military pass, statics count toward the GA total. A conversion lowers
                // the count and a refill raises it again.
                foreach (Node p in map.Gates)
                {
                    if (p.Occupied) { gaPlanesInUse++; }
                }
                foreach (Node p in map.Gates)
                {
                    if (gaPlanesInUse >= desiredGAPlanes)
                    {
                        break;
                    }
                    // This return ends the whole method. Nothing runs after the GA pass, so it
                    // acts like a break.
                    if (desiredGAPlanes <= 0)
                    {
                        return;
                    }
                    OfflineModel offliner = null;

                    // change statics to moving, only where the spot can be refilled below
                    if (p.Occupied && p.Static && !p.StrId.Contains("GATE") && GeoCalc.distanceFeet(userPosition, p.Point) >= 100
                        && rnd.Next(100) <= (profile.OfflineTrafficPercentGA *profile.OfflineTrafficPercent / 100.0))
                    {
                        AiAircraft changeAi = aiHandler.getAiAircraft(p.OccupiedById);
                        // an aircraft already gone leaves the static stand as it is
                        if (changeAi == null) { continue; }
                        offliner = new OfflineModel();
                        offliner.title = changeAi.title;
                        offliner.icaoCode = changeAi.displayedType;
                        offliner.isMilitary = changeAi.isMilitary;
                        aiHandler.removeAI(p.OccupiedById, 12);
                        p.Occupied = false;
                        p.Static = false;
                        gaPlanesInUse--;
                    }

                    if (GeoCalc.distanceFeet(userPosition, p.Point) < 100) { continue; }
                    if (!p.Occupied && !p.StrId.Contains("GATE"))
                    {
                        List<OfflineModel> availableAircraft = profile.GetGAPlanesByIcao(map.icao);
                        // GA takes a single random pick, with no military or civilian filter and
                        // no retries.
                        if (availableAircraft.Count > 0)
                        {
                            offliner = availableAircraft[rnd.Next(availableAircraft.Count)];
                            if (offliner != null)
                            {
                                // The spot is counted and marked occupied before the aircraft is
                                // built, which keeps the target check at the top of the loop
                                // current.
                                gaPlanesInUse++;
                                p.Occupied = true;
                                AiAircraft aiac = new AiAircraft("LLTG", "LLTX_GA" + (staticAircraftHexIds++), 0, offliner.title, map.Location);
                                SetOfflineCallsign("LLTG", aiac);
                                aiac.fromICAO = map.icao;
                                // GA aircraft always use the "PRIVATE" airline and isMilitary
                                // false.
                                aiac.atcAirline = "PRIVATE";
                                aiac.isCargoPlane = false;
                                aiac.isMilitary = false;
                                aiac.trafficState = TRAFFICSTATE.PARKED;
                                aiac.parkTimestamp = DateTime.Now;
                                aiac.displayedType = offliner.icaoCode;
                                aiac.startLocation = new SIMCONNECT_DATA_INITPOSITION();
                                aiac.startLocation.Latitude = p.Point.Latitude;
                                aiac.startLocation.Longitude = p.Point.Longitude;
                                aiac.startLocation.Heading = p.Point.Heading;
                                aiac.startLocation.Altitude = 20000;
                                aiac.startLocation.OnGround = 1;
                                if (Definitions.logCreates) { profile.logIt(map.icao + " request gaplane " + aiac.title); }
                                // if rnd = inbound, if rnd = outbound
                                aiHandler.offlineTraffic.Add(aiac);

                                // Same even inbound/outbound split as the other passes.
                                if (rnd.Next(100) < 50)
                                {
                                    if (Definitions.logCreates) { Console.WriteLine(map.icao + " ga for inbound: " + aiac.callsign + " " + aiac.title); }
                                    aiac.trafficState = TRAFFICSTATE.INBOUND;
                                    aiac.arrivalGate = p;
                                    aiac.arrivalSloped = map.hasSlopedRunway;
                                }
                                else
                                {
                                    aiac.trafficState = TRAFFICSTATE.OUTBOUND;
                                    aiac.departureGate = p;
                                    aiac.departureSloped = map.hasSlopedRunway;
                                    if (Definitions.logCreates) { Console.WriteLine(map.icao + " ga for outbound: " + aiac.callsign + " " + aiac.title); }
                                    // The queue entry is added before the create request, as in
                                    // the military pass.
                                    createSimObjectFIFO.Enqueue(aiac);
                                    if (map.hasSlopedRunway)
                                    {
                                        // replaceObject is set only for GA outbound aircraft
                                        // created on a sloped runway.
                                        aiac.replaceObject = true;
                                        simconnect.AICreateSimulatedObject(offliner.title, aiac.startLocation, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                                    }
                                    else
                                    {
                                        // Without a sloped runway, the simulator picks the parking
                                        // place at map.icao for this callsign.
                                        simconnect.AICreateParkedATCAircraft(offliner.title, aiac.callsign, map.icao, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills standalone pads, using each pad's StrId both as the model lookup key and as
        /// fromICAO. Unlike the airport pass, the target uses only the helicopter percentage. The
        /// overall offline percentage instead sets the chance that each placed helicopter moves
        /// rather than stays static.
        /// </summary>
        void PopulateVirtualPads(List<Node> pads)
        {
            if (profile.offlineDB.helicopters.Count > 0)
            {
                // helcopter pads to be filled
                int desiredHelo = Convert.ToInt32((double)pads.Count * ((double)profile.OfflineTrafficPercentHelo / 100.0));
                // Target = pads × heloPct / 100, with no minimum of one. For example, 8 pads at
                // heloPct 25 gives 2. The current count comes from the profile.
                int parkedHelos = profile.GetNumberOccupiedPads(pads);

                foreach (Node p in pads)
                {
                    // Reaching the target returns from the method. Pads later in the list stay
                    // empty.
                    if (parkedHelos >= desiredHelo)
                    {
                        return;
                    }
                    // Pads within 100 feet of the user's position are skipped.
                    if (GeoCalc.distanceFeet(userPosition, p.Point) < 100) { continue; }
                    if (!p.Occupied)
                    {
                        // Models are looked up by the pad's StrId rather than by an airport ICAO.
                        List<OfflineModel> availableAircraft = profile.GetHelicoptersByIcao(p.StrId);
                        int triesPad = availableAircraft.Count;
                        OfflineModel offliner = null;
                        // Bounded random picks, as in the airport helicopter pass. An empty list
                        // gives zero attempts.
                        while (offliner == null && triesPad > 0)
                        {
                            triesPad--;
                            offliner = availableAircraft[rnd.Next(availableAircraft.Count)];
                            // Matching is strict in both directions here: a military pad takes
                            // only military models, and a civilian pad only civilian ones.
                            if (p.isMilitary && !offliner.isMilitary)
                            {
                                offliner = null;
                            }
                            if (!p.isMilitary && offliner.isMilitary)
                            {
                                offliner = null;
                            }
                        }
                        if (offliner != null)
                        {
                            parkedHelos++;
                            p.Occupied = true;
                            // The AiAircraft location is the pad point itself, not an airport
                            // location.
                            AiAircraft aiac = new AiAircraft("LLTH", "LLTX_HELO" + (staticAircraftHexIds++), 0, offliner.title, p.Point);
                            SetOfflineCallsign("LLTH", aiac);
                            aiac.melbetraFDE = true;
                            if (offliner.attachRotor)
                            {
                                aiac.attachRotor = true;
                                aiac.shiftX = offliner.shiftX;
                                aiac.shiftY = offliner.shiftY;
                                aiac.shiftZ = offliner.shiftZ;
                                aiac.shiftPitch = offliner.shiftPitch;
                            }
                            aiac.fromICAO = p.StrId;
                            aiac.atcAirline = "";
                            aiac.displayedType = offliner.icaoCode;
                            aiac.isCargoPlane = false;
                            aiac.trafficState = TRAFFICSTATE.PARKED;
                            aiac.parkTimestamp = DateTime.Now;
                            aiac.isHelicopter = true;
                            aiac.isMilitary = offliner.isMilitary;
                            if (Definitions.logCreates) { profile.logIt(p.StrId + " request helo virtual " + aiac.title); }
                            // Moving traffic needs AddOfflineTraffic and a draw below
                            // OfflineTrafficPercent. At 40, draws 0..39 pass, which is a 40%
                            // chance. Any other outcome places a static helicopter instead.
                            if (profile.AddOfflineTraffic && rnd.Next(100) < profile.OfflineTrafficPercent)
                            {
                                aiHandler.offlineTraffic.Add(aiac);
                                if (rnd.Next(100) < 50)
                                {
                                    if (Definitions.logCreates) { Console.WriteLine(p.StrId + "helo inbound virtual: " + aiac.callsign + " " + aiac.title); }
                                    aiac.trafficState = TRAFFICSTATE.INBOUND;
                                    aiac.arrivalGate = p;
                                }
                                else
                                {
                                    if (Definitions.logCreates) { Console.WriteLine(p.StrId + "helo outbound virtual: " + aiac.callsign + " " + aiac.title); }
                                    aiac.trafficState = TRAFFICSTATE.OUTBOUND;
                                    aiac.departureGate = p;
                                    aiac.startLocation = new SIMCONNECT_DATA_INITPOSITION();
                                    aiac.startLocation.Latitude = p.Point.Latitude;
                                    aiac.startLocation.Longitude = p.Point.Longitude;
                                    aiac.startLocation.Heading = p.Point.Heading;
                                    aiac.startLocation.Altitude = 20000;
                                    aiac.startLocation.OnGround = 1;
                                    // The queue entry is added before the request. isSimpleObject
                                    // is set afterwards on the same object, so the queued entry
                                    // carries it too.
                                    createSimObjectFIFO.Enqueue(aiac);
                                    aiac.isSimpleObject = true;
                                    simconnect.AICreateSimulatedObject(offliner.title, aiac.startLocation, DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT);
                                }
                            }
                            else
                            {
                                // A static helicopter replaces the callsign set earlier, is not
                                // added to offlineTraffic, and is requested with
                                // CREATE_STATIC_AIRCRAFT. Its pad is kept as arrivalGate.
                                aiac.callsign = "LLTX_STATIC";
                                aiac.arrivalGate = p;
                                aiac.startLocation = new SIMCONNECT_DATA_INITPOSITION();
                                aiac.startLocation.Latitude = p.Point.Latitude;
                                aiac.startLocation.Longitude = p.Point.Longitude;
                                aiac.startLocation.Heading = p.Point.Heading;
                                aiac.startLocation.Altitude = 20000;
                                aiac.startLocation.OnGround = 1;
                                if (Definitions.logCreates) { Console.WriteLine("helo parked virtual: " + aiac.callsign + " " + aiac.title); }
                                simconnect.AICreateSimulatedObject(offliner.title, aiac.startLocation, DATA_REQUESTS.CREATE_STATIC_AIRCRAFT);
                                createSimObjectFIFO.Enqueue(aiac);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checking the box only stores the setting. Unchecking it removes every static aircraft
        /// from the simulator and clears the static list, but only while connected. With no
        /// connection, the list and the gate flags are left as they are.
        /// </summary>
        void cbStaticAc_Click(object sender, EventArgs e)
        {
            profile.AddStaticAircraft = cbStaticAc.Checked;
            if (!profile.AddStaticAircraft)
            {
                if (simconnect != null)
                {
                    foreach (AiAircraft ac in aiHandler.staticAircraft)
                    {
                        simconnect.AIRemoveObject(ac.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
                        // The object id is also dropped from staticAIObjectIds, so that set keeps
                        // matching the static list.
                        staticAIObjectIds.Remove(ac.objectId);
                        if (ac.arrivalGate != null)
                        {
                            // Both flags are cleared, so later dispatch passes see the gate as
                            // free and non-static and may fill it.
                            ac.arrivalGate.Occupied = false;
                            ac.arrivalGate.Static = false;
                        }
                    }
                    aiHandler.staticAircraft.Clear();
                }
            }
        }

        void nudStaticCount_ValueChanged(object sender, EventArgs e)
        {
            // Convert.ToInt32 on the decimal control value rounds to nearest, with ties to even.
            profile.staticAircraftPercentage = Convert.ToInt32(nudStaticCount.Value);
        }

        /// <summary>
        /// Re-creates an aircraft as a parked object. It prefers the closest hub found by
        /// GetClosestHub with the arguments 15.0 and 0, and otherwise falls back to the aircraft's
        /// destination ICAO. Nothing happens unless both an airport and its map are found.
        /// </summary>
        void parkAircraft(AiAircraft newAc)
        {
            try
            {
                // set to parked, try create
                Database.AirportInformation airport = profile.rwDB.GetClosestHub(newAc.currentLoc, 15.0, 0);
                if (airport == null)
                {
                    string icao = newAc.toICAO;
                    airport = profile.rwDB.GetAirport(icao);
                }
                if (airport != null)
                {
                    Map airportMap = GetAirportMap(airport.icao);
                    if (airportMap != null)
                    {
                        newAc.trafficState = TRAFFICSTATE.PARKED;
                        newAc.parkTimestamp = DateTime.Now;
                        newAc.landOnIcao = airport.icao;
                        newAc.startLocation = new SIMCONNECT_DATA_INITPOSITION();
                        // An aircraft with an arrival gate starts at that gate's position and
                        // heading. Otherwise it starts at the airport location, and its heading
                        // keeps the new struct's default of 0.
                        if (newAc.arrivalGate != null)
                        {
                            newAc.startLocation.Latitude = newAc.arrivalGate.Point.Latitude;
                            newAc.startLocation.Longitude = newAc.arrivalGate.Point.Longitude;
                            newAc.startLocation.Altitude = 20000;
                            newAc.startLocation.Heading = newAc.arrivalGate.Point.Heading;
                        }
                        else
                        {
                            newAc.startLocation.Latitude = airportMap.Location.Latitude;
                            newAc.startLocation.Longitude = airportMap.Location.Longitude;
                            newAc.startLocation.Altitude = 20000;
                        }

                        // OnGround is set in both cases so the object starts on the ground.
                        newAc.startLocation.OnGround = 1;
                        if(Definitions.logCreates) { profile.logIt(airportMap.icao + " request parked " + newAc.title); }
                        // Enqueue first, then request with CREATE_PARKED_AIRCRAFT, keeping the
                        // one-entry-per-request pairing.
                        createSimObjectFIFO.Enqueue(newAc);
                        if (Definitions.logCreates) { Console.WriteLine("LiveParked enqueue: " + newAc.callsign); }
                        simconnect.AICreateSimulatedObject(newAc.title, newAc.startLocation, DATA_REQUESTS.CREATE_PARKED_AIRCRAFT);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the SimConnect call, is logged with the
                // callsign and not rethrown. The aircraft may then be left in PARKED state with
                // nothing created.
                profile.logIt("parkAircraft " + newAc.callsign + ": " + ex.Message);
            }
        }

        void cbAutoConnect_Click(object sender, EventArgs e)
        {
            profile.Autostart = cbAutoConnect.Checked;
        }

        /// <summary>
        /// Stores the current state so ContinueTaxiAi can restore it, then sends the lat/lon freeze
        /// event, which toggles the freeze. It does not change isLatLonFrozen. Each call must be
        /// followed by exactly one ContinueTaxiAi: a second hold would overwrite
        /// previousTrafficState with the hold state and toggle the freeze back off.
        /// </summary>
        void HoldShortAi(AiAircraft aiac, TRAFFICSTATE state)
        {
            aiac.previousTrafficState = aiac.trafficState;
            aiac.trafficState = state;
            aiac.parkTimestamp = DateTime.Now;
            simconnect.TransmitClientEvent(aiac.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.DEFAULT);
        }
        /// <summary>
        /// Restores the state saved by HoldShortAi and sends the same toggle again, undoing that
        /// call's freeze.
        /// </summary>
        void ContinueTaxiAi(AiAircraft aiac)
        { 
            aiac.trafficState = aiac.previousTrafficState;
            simconnect.TransmitClientEvent(aiac.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.DEFAULT);
        }
        /// <summary>
        /// Each tick sends one pan step to the user view in the direction chosen by
        /// panViewDirection (0 left, 1 right, 2 up, 3 down). Values outside 0..3 send nothing.
        /// </summary>
        void panTimer_Tick(object sender, EventArgs e)
        {
            // After a disconnect there is no view to pan, and auto-spotting ends.
            if (simconnect == null)
            {
                autoSpottingOn = false;
                panTimer.Stop();
                return;
            }
            switch (panViewDirection)
            {
                default:
                    break;
                case 0:
                    // fly left
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_LEFT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    break;
                case 1:
                    // fly right
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_RIGHT, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    break;
                case 2:
                    // fly up
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_UP, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    break;
                case 3:
                    // fly down
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PAN_DOWN, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    break;
            }
        }

        /// <summary>
        /// Brings each of the three freezes to the requested state. true means frozen and false
        /// means unfrozen. The is*Frozen flags record the assumed state in the simulator, and
        /// because each event is a toggle, one is sent only when the flag differs. For example,
        /// latlon true and alt false, with only alt frozen, sends a lat/lon toggle and an alt
        /// toggle.
        /// </summary>
        public void Freeze(AiAircraft aic, bool latlon, bool alt, bool att)
        {
            if (latlon && !aic.isLatLonFrozen)
            {
                aic.isLatLonFrozen = true;
                simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
            if (alt && !aic.isAltFrozen)
            {
                aic.isAltFrozen = true;
                simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ALTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
            if (att && !aic.isAttFrozen)
            {
                aic.isAttFrozen = true;
                simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ATTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }

            // The second group undoes every freeze whose argument is false. The first group
            // already left the true ones frozen, so each axis sends at most one event per call.
            if (!latlon && aic.isLatLonFrozen)
            {
                aic.isLatLonFrozen = false;
                simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
            if (!alt && aic.isAltFrozen)
            {
                aic.isAltFrozen = false;
                simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ALTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
            if (!att && aic.isAttFrozen )
            {
                aic.isAttFrozen = false;
                simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ATTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
        }
        /// <summary>
        /// Unfreezes only the axes passed as true. A false argument leaves that axis as it is,
        /// whereas in Freeze with flags a false argument unfreezes it.
        /// </summary>
        public void UnFreeze(AiAircraft aic, bool latlon, bool alt, bool att)
        {
            if (latlon && aic.isLatLonFrozen)
            {
                aic.isLatLonFrozen = false;
                simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
            if (alt && aic.isAltFrozen)
            {
                aic.isAltFrozen = false;
                simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ALTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
            if (att && aic.isAttFrozen)
            {
                aic.isAttFrozen = false;
                simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ATTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
        }

        /// <summary>
        /// Freezes all three axes, with the same effect as calling Freeze(aic, true, true, true).
        /// Axes already flagged as frozen send nothing.
        /// </summary>
        public void Freeze(AiAircraft aic)
        {
            if (!aic.isLatLonFrozen)
            {
                aic.isLatLonFrozen = true;
                simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
            if (!aic.isAltFrozen)
            {
                aic.isAltFrozen = true;
                simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ALTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
            if (!aic.isAttFrozen)
            {
                aic.isAttFrozen = true;
                simconnect.TransmitClientEvent(aic.objectId, EVENTS.FREEZE_ATTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
        }
    }
}
