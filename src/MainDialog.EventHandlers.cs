/*
 * Handles the main form's AI traffic events: placing parked aircraft at gate stop positions,
 * finishing live-feed downloads on background workers, matching SimConnect's assigned object ids
 * to queued aircraft, and the grid's right-click menu for following, replacing, deleting or
 * claiming an aircraft. Feed updates call PrepareForUpdate to age every live aircraft, and
 * RemoveObsolete then drops ground aircraft whose age counter has reached 15. Creation requests
 * queue aircraft in lists; simconnect_OnRecvAssignedObjectId takes each from the front as its
 * object id arrives and sends the follow-up data requests. The menu stores the row's object id
 * when it opens, the click handler copies it, and SwitchToAiView moves the simulator's views by
 * that id's position in the sorted viewable list.
 */
using BellaRia.Database;
using BellaRia.RunwayCam;
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace BellaRia
{
    public partial class MainDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Returns the point ahead of the gate along its heading at the last tee set on the node,
        /// checking Tee4, Tee3 and Tee2 in turn and falling back to Tee1. No tee correction is
        /// added here, unlike GetParkingPoint.
        /// </summary>
        private GeoLocation GetDeepestTeePoint(Node gateNode, double wingSpan, double pushbackOffsetZ)
        {
            double tee = gateNode.Tee1;

            // A tee value of 0 counts as not set, so the highest non-zero tee from Tee4 down is
            // taken.
            if (gateNode.Tee4 != 0)
            {
                tee = gateNode.Tee4;
            }
            else if (gateNode.Tee3 != 0)
            {
                tee = gateNode.Tee3;
            }
            else if (gateNode.Tee2 != 0)
            {
                tee = gateNode.Tee2;
            }

            // The tee is multiplied by MetersInFeet and divided by NmInFeet to get the distance
            // that FindPointAtDistanceFrom takes.
            double dmeters = tee * Definitions.MetersInFeet;
            double dnm = dmeters / Definitions.NmInFeet;

            return GeoCalc.FindPointAtDistanceFrom(gateNode.Point, gateNode.Point.Heading, dnm);
        }

        /*
         * sets the exact parking position for the aircraft according to its wingspan and the tees available
         */
        public GeoLocation GetParkingPoint(Node gateNode, double wingSpanMeters, double pushbackOffsetZ)
        {
            // Tee1 is the default and stays in use when Tee2, Tee3 and Tee4 are all zero.
            double tee = gateNode.Tee1;

            if (gateNode.Tee4 != 0)
            {
                // The gate diameter (twice Radius) is split into one band per tee, and the
                // wingspan picks the band. Example: Radius 40 with four tees gives seg 20, so a 35
                // m wingspan is over 20 but not over 40 and takes Tee2.
                double seg = (gateNode.Radius * 2) / 4;
                if (wingSpanMeters <= seg) { tee = gateNode.Tee1; }
                else if (wingSpanMeters <= (seg * 2)) { tee = gateNode.Tee2; }
                else if (wingSpanMeters <= (seg * 3)) { tee = gateNode.Tee3; }
                else { tee = gateNode.Tee4; }
            }
            else if (gateNode.Tee3 != 0)
            {
                // With three tees and Radius 40, seg is 80/3, about 26.7, so a 35 m wingspan is at
                // most 53.3 and takes Tee2. A span over 53.3 takes Tee3.
                double seg = (gateNode.Radius * 2) / 3;
                if (wingSpanMeters <= seg) { tee = gateNode.Tee1; }
                else if (wingSpanMeters <= (seg * 2)) { tee = gateNode.Tee2; }
                else { tee = gateNode.Tee3; }
            }
            else if (gateNode.Tee2 != 0)
            {
                // With two tees the split is at the radius itself. At Radius 40, any wingspan up
                // to 40 takes Tee1 and a larger one takes Tee2.
                double seg = (gateNode.Radius * 2) / 2;
                if (wingSpanMeters <= seg) { tee = gateNode.Tee1; }
                else { tee = gateNode.Tee2; }
            }

            // The per-airport correction from the profile is added after the tee is chosen, so it
            // shifts every tee at that airport by the same amount.
            tee += profile.GetTeeCorrection(gateNode.map.icao);

            // A tee that is zero or negative after correction means there is no stop position, and
            // the gate point is returned as it is.
            if (tee > 0)
            {
                double dmeters = tee * Definitions.MetersInFeet;
                double dnm = dmeters / Definitions.NmInFeet;

                // This first step moves forward from the gate along its heading by the tee
                // distance.
                GeoLocation pp = GeoCalc.FindPointAtDistanceFrom(gateNode.Point, gateNode.Point.Heading, dnm);
                // pushbackOffsetZ is negated and divided only by NmInFeet, without the
                // MetersInFeet factor, so a positive offset moves the point back against the gate
                // heading.
                GeoLocation pp2 = GeoCalc.FindPointAtDistanceFrom(pp, gateNode.Point.Heading, -pushbackOffsetZ / Definitions.NmInFeet);
                return pp2;
            }
            else
            {
                // A clone is returned so the caller cannot change the node's own Point. The
                // pushback offset is not applied on this path.
                return gateNode.Point.clone();
            }
        }

        /*
         * sets suggested parking position into the request buffer
         */
        private void MoveToParkingPoint(uint objectId, Node gateNode, GeoLocation teeLoc, double pitch)
        {
            // Only latitude and longitude come from the tee point. Altitude and heading come from
            // the gate node, so the aircraft sits level with the gate and faces along its heading.
            repositionStruct repos = new repositionStruct();
            repos.latitude = teeLoc.Latitude;
            repos.longitude = teeLoc.Longitude;

            repos.altitude = gateNode.Point.Altitude;
            // The gate heading is in degrees and the reposition struct takes radians, hence the
            // conversion.
            repos.heading = GeoCalc.DegreesToRadians(gateNode.Point.Heading);
            repos.pitch = pitch;
            repos.onGround = 1;

            // The struct is written straight onto the given sim object through the
            // REPOSITION_STRUCT data definition.
            simconnect.SetDataOnSimObject(DEFINITIONS.REPOSITION_STRUCT, objectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, repos);
        }

        /*
         * determines the number of data requests we can send
         */
        private int NumReady()
        {
            int num = 0;
            // Only aircraft flagged requestCreate are counted. Other entries in createAiBuffer do
            // not count.
            foreach (AiAircraft ac in createAiBuffer.Values)
            {
                if (ac.requestCreate)
                {
                    num++;
                }
            }

            return num;
        }

        /*
         * 
         * Background Worker for Melbetra
         * o- we want to keep updating flights from live feed, so we need to do that in a separate thread
         */

        BackgroundWorker myWorker;

        /*
         * single background worker for time critical online feed download from network
         */
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. If anything throws, including a null argument after the
            // failed cast, the exception is swallowed and Result stays null, so the completed
            // handler takes its failure branch.
            try
            {
                OnlineTypeWorkerObject obj = (e.Argument as OnlineTypeWorkerObject);
                // GetFlightData fills the passed aircraft in place, and that same object is handed
                // back as the result.
                obj.onlineClient.GetFlightData(obj.createAc);
                e.Result = obj.createAc;
            }
            catch
            { }
        }

        /// <summary>
        /// Raised when a feed download ends. A successful result passes through model choice and
        /// then dispatch, and every result ends with the worker's removal and the running flag
        /// cleared.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null Result covers both a swallowed exception in DoWork and an argument that was
            // not an OnlineTypeWorkerObject.
            if (e != null && e.Result != null && e.Error == null)
            {
                AiAircraft ac = e.Result as AiAircraft;

                if (Definitions.logCreates) { Console.WriteLine("Data received: " + ac.callsign + ": " + ac.displayedType + " " + ac.title); }

                // With no title from the feed, the displayed type is cleared, and the airline and
                // model are resolved from the callsign through the profile's database.
                if (ac.title == null)
                {
                    ac.displayedType = null;
                    ac.airline = profile.GetAirlineForFlight(ac.callsign);
                    profile.GetModelFromDatabase(ac);
                }

                // A model the user chose for this transponder code (Change model) wins.
                Icao24Assignment fixedModel = profile.GetModelForIcao24(ac.icao24);
                // The user's choice replaces whatever title the feed or the database lookup gave,
                // and it clears modelNotFound so the aircraft is dispatched.
                if (fixedModel != null)
                {
                    ac.title = fixedModel.title;
                    ac.modelNotFound = false;
                }

                // Aircraft without a model go into removedAi by icao24 and are not dispatched.
                if (ac.modelNotFound)
                {
                    removedAi.Add(ac.icao24);
                }
                else
                {
                    // When dispatch fails, the icao24 is recorded in removedAi and the entry
                    // leaves the create buffer.
                    if (!aiHandler.dispatchAiAircraft(ac))
                    {
                        removedAi.Add(ac.icao24);
                        RemoveFromCreateBuffer(ac.icao24, 3);
                        if (Definitions.logCreates) { profile.logIt("BW couldn't dispatch: " + ac.title + " " + ac.callsign); }
                    }
                }

                // The label is only refreshed on success, so after a failure it can show one
                // worker more until the next success.
                myBackWorkers.Remove(((sender as BackgroundWorker)));
                lbnumbw.Text = myBackWorkers.Count.ToString();
            }
            else
            {
                myBackWorkers.Remove(((sender as BackgroundWorker)));
            }
            // Cleared after a failed or empty result too, so the next flight gets its worker.
            backgroundWorkerRunning = false;
        }

        public void PrepareForUpdate()
        {
            // Outside LIVE mode nothing is aged, so RemoveObsolete then only finds aircraft whose
            // counters reached 15 earlier.
            if (profile.mode == OPERATION_MODE.LIVE)
            {
                foreach (AiAircraft ac in aiHandler.liveAI)
                {
                    // Each call adds one to every live aircraft's counter. RemoveObsolete removes
                    // ground aircraft once the counter reaches 15.
                    ac.obsoleteCount++;
                }
            }
        }

        /*
         * every interval we remove obsolete ai - this will happen every x seconds of periodic client update
         */
        public void RemoveObsolete()
        {
            // The removals are collected first and made after the loop, so liveAI is not
            // enumerated while RemoveAiAircraft runs.
            List<AiAircraft> removeList = new List<AiAircraft>();
            foreach (AiAircraft ac in aiHandler.liveAI)
            {
                // Aircraft that are ENROUTE, LANDING or SIMAI_ENROUTE are never removed here,
                // however old their counter is. Only LIVE-mode aircraft in other states qualify.
                if (ac.mode == OPERATION_MODE.LIVE && ac.trafficState != TRAFFICSTATE.ENROUTE && ac.trafficState != TRAFFICSTATE.LANDING && ac.trafficState != TRAFFICSTATE.SIMAI_ENROUTE)
                {
                    // The aircraft is removed when obsoleteCount is 15 or more, for example after
                    // 15 PrepareForUpdate calls with no reset of the counter.
                    if (ac.obsoleteCount >= 15)
                    {
                        removeList.Add(ac);
                    }
                }
            }
            foreach (AiAircraft ac in removeList)
            {
                RemoveAiAircraft(ac.objectId, false, 32);
            }
        }

        /// <summary>
        /// SimConnect calls this with the object id it gave to an earlier creation request. The
        /// request id picks the branch, and most branches take the matching aircraft from the front
        /// of a list, so replies have to arrive in the same order the aircraft were queued.
        /// </summary>
        void simconnect_OnRecvAssignedObjectId(SimConnect sender, SIMCONNECT_RECV_ASSIGNED_OBJECT_ID data)
        {
            try
            {
                AiAircraft ac;
                // Chaser request ids form a range between CREATE_AI_CHASER_BASE and
                // CREATE_AI_CHASER_END and are checked before the switch, which only handles
                // single ids.
                if (data.dwRequestID >= (uint)DATA_REQUESTS.CREATE_AI_CHASER_BASE && data.dwRequestID <= (uint)DATA_REQUESTS.CREATE_AI_CHASER_END)
                {
                    // A chaser counts as viewable, which lets SwitchToAiView give it a sub-view
                    // position.
                    if (!viewableAIObjectIds.Contains(data.dwObjectID))
                    { viewableAIObjectIds.Add(data.dwObjectID); }

                    ac = CreateAiChaserFiFo[0];
                    CreateAiChaserFiFo.RemoveAt(0);

                    ac.chaserObjectId = data.dwObjectID;
                    // The chaser starts at the aircraft's current position.
                    ac.chaserPosition = ac.currentLoc.clone();

                    // The chaser is put into slew mode, and a free loop request id gets its
                    // position every sim frame.
                    simconnect.TransmitClientEvent(ac.chaserObjectId, EVENTS.SLEW_ON, 1, NOTIFICATION_GROUPS.GROUP_SLEW, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                    ac.chaserTimer = DateTime.Now;
                    ac.chaserLoopRequest = GetFreeAiChaserLoopRequest();
                    simconnect.RequestDataOnSimObject(ac.chaserLoopRequest, DEFINITIONS.AC_POSITIONSTRUCT, ac.chaserObjectId, SIMCONNECT_PERIOD.SIM_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

                    return;
                }

                switch (data.dwRequestID)
                {
                    // Markers and taxi lights only have their ids recorded, in their own lists.
                    case (uint)DATA_REQUESTS.MARKER_CREATE:
                        markerIds.Add(data.dwObjectID);
                        break;

                    case (uint)DATA_REQUESTS.TAXILIGHT_CREATE:
                        taxilightIds.Add(data.dwObjectID);
                        break;

                    case (uint)DATA_REQUESTS.CREATE_LIVE_AIRCRAFT:
                        aiHandler.createWaypointsForAi(data.dwObjectID);
                        break;

                    case (uint)DATA_REQUESTS.CREATE_SIMAI_AIRCRAFT:
                        aiHandler.assignIdToAi(data.dwObjectID);
                        break;

                    case (uint)DATA_REQUESTS.SWITCH_TO_LIVE_AIRCRAFT:
                        aiHandler.SwitchToLiveAi(data.dwObjectID);
                        break;

                    case (uint)DATA_REQUESTS.SWITCH_TO_SIMAI_AIRCRAFT:
                        aiHandler.SwitchToSimAi(data.dwObjectID);
                        break;

                    case (uint)DATA_REQUESTS.CREATE_STATIC_AIRCRAFT:
                        // When DequeueCreatedAc gives back no aircraft, the id is left untracked
                        // and no data request is sent.
                        if (!DequeueCreatedAc(out ac)) { break; }
                        if (Definitions.logCreates) { Console.WriteLine("Created static " + ac.callsign + " " + ac.title + " " + ac.landOnIcao); }

                        // GetDataPool links the new object id to its aircraft until the one-time
                        // data request below is answered.
                        GetDataPool.Add(data.dwObjectID, ac);

                        // Static aircraft go into staticAIObjectIds and are taken out of
                        // viewableAIObjectIds, so the camera never cycles to them.
                        if (!staticAIObjectIds.Contains(data.dwObjectID))
                        {
                            staticAIObjectIds.Add(data.dwObjectID);
                        }
                        if (viewableAIObjectIds.Contains(data.dwObjectID))
                        {
                            viewableAIObjectIds.Remove(data.dwObjectID);
                        }

                        // This CHECK_OBJECT request is sent once, under
                        // REQUEST_STATIC_AIRCRAFT_DATA.
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_STATIC_AIRCRAFT_DATA, DEFINITIONS.CHECK_OBJECT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        break;

                    case (uint)DATA_REQUESTS.CREATE_PARKED_AIRCRAFT:
                        if (!DequeueCreatedAc(out ac)) { break; }
                        if (Definitions.logCreates) { Console.WriteLine("Created parked " + ac.callsign); }


                        // Parked aircraft get the same static and not-viewable treatment as static
                        // ones, followed by their own one-time CHECK_OBJECT request.
                        if (!staticAIObjectIds.Contains(data.dwObjectID))
                        {
                            staticAIObjectIds.Add(data.dwObjectID);
                        }
                        if (viewableAIObjectIds.Contains(data.dwObjectID))
                        {
                            viewableAIObjectIds.Remove(data.dwObjectID);
                        }

                        GetDataPool.Add(data.dwObjectID, ac);

                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_PARKED_AIRCRAFT_DATA, DEFINITIONS.CHECK_OBJECT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

                        break;

                    case (uint)DATA_REQUESTS.CREATE_OFFLINE_AIRCRAFT:
                        if (!DequeueCreatedAc(out ac)) { break; }
                        if (Definitions.logCreates) { Console.WriteLine("Created offline " + ac.callsign); }

                        GetDataPool.Add(data.dwObjectID, ac);

                        // Only simple objects become static here. A full offline aircraft stays
                        // out of staticAIObjectIds.
                        if (ac.isSimpleObject && !staticAIObjectIds.Contains(data.dwObjectID))
                        {
                            // simple parked objects are stored as we don't need a time to live feature
                            // they will survive
                            if (viewableAIObjectIds.Contains(data.dwObjectID)) { viewableAIObjectIds.Remove(data.dwObjectID); }

                            staticAIObjectIds.Add(data.dwObjectID);
                        }

                        // Offline aircraft ask for AI_DATASTRUCT rather than CHECK_OBJECT.
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_OFFLINE_AIRCRAFT_DATA, DEFINITIONS.AI_DATASTRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

                        break;

                    case (uint)DATA_REQUESTS.REPLACE_OFFLINE_AIRCRAFT:
                        if (!DequeueCreatedAc(out ac)) { break; }
                        if (Definitions.logCreates) { Console.WriteLine("Replaced offline " + ac.callsign); }

                        GetDataPool.Add(data.dwObjectID, ac);

                        // This works like the create branch, except the id is added to
                        // staticAIObjectIds only when it is not already there, and the reply comes
                        // under its own request id.
                        if (ac.isSimpleObject)
                        {
                            // simple parked objects are stored as we don't need a time to live feature
                            // they will survive
                            if (!staticAIObjectIds.Contains(data.dwObjectID)) { staticAIObjectIds.Add(data.dwObjectID); }

                            if (viewableAIObjectIds.Contains(data.dwObjectID)) { viewableAIObjectIds.Remove(data.dwObjectID); }
                        }

                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REPLACE_OFFLINE_AIRCRAFT_DATA, DEFINITIONS.AI_DATASTRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        break;

                    case (uint)DATA_REQUESTS.CREATE_OFFLINE_ENROUTE_AIRCRAFT:
                        if (!DequeueCreatedAc(out ac)) { break; }
                        if (Definitions.logCreates) { Console.WriteLine("Created offline enroute " + ac.callsign); }

                        // Enroute offline aircraft are never made static, so they keep whatever
                        // viewable state they had.
                        GetDataPool.Add(data.dwObjectID, ac);

                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_OFFLINE_ENROUTE_AIRCRAFT_DATA, DEFINITIONS.AI_DATASTRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

                        break;

                    case (uint)DATA_REQUESTS.CREATE_HELIPAD_OBJECT:
                        // A helipad object only gets a one-time REPOSITION_STRUCT request, with no
                        // aircraft linked to it here.
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.CREATE_HELIPAD_OBJECT_DATA, DEFINITIONS.REPOSITION_STRUCT, data.dwObjectID, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);

                        break;

                    case (uint)DATA_REQUESTS.ATTACH_AI_OBJECT:
                        // The attached object belongs to the oldest aircraft waiting in
                        // AttachToAiFiFo.
                        AiAircraft attachAircraft = AttachToAiFiFo[0];
                        AttachToAiFiFo.RemoveAt(0);
                        attachAircraft.attachedObjectId = data.dwObjectID;

                        break;


                    case (uint)DATA_REQUESTS.CREATE_GROUND_OBJECT:
                        // The ground object's altitude is frozen first. Then its id goes to the
                        // oldest aircraft in CreateGroundForAiFiFo.
                        simconnect.TransmitClientEvent(data.dwObjectID, EVENTS.FREEZE_ALTITUDE_TOGGLE, 1, NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
                        AiAircraft groundObjectAircraft = CreateGroundForAiFiFo[0];
                        CreateGroundForAiFiFo.RemoveAt(0);
                        groundObjectAircraft.groundObjects.Add(data.dwObjectID);
                        // Once a real id has been added, the 99999 entry is dropped from the
                        // aircraft's groundObjects.
                        if (groundObjectAircraft.groundObjects.Contains(99999))
                        {
                            groundObjectAircraft.groundObjects.Remove(99999);
                        }

                        break;

                    case (uint)DATA_REQUESTS.CREATE_AI_TRACKER:
                        aiTrackerObjectId = data.dwObjectID;

                        break;

                    case (uint)DATA_REQUESTS.CREATE_ENGINE_EFFECT:
                        // Engine effect ids are added to the oldest waiting aircraft's
                        // engineEffects list.
                        AiAircraft effectAircraft = CreateEngineEffectFiFo[0];
                        CreateEngineEffectFiFo.RemoveAt(0);
                        effectAircraft.engineEffects.Add(data.dwObjectID);
                        break;

                    case (uint)DATA_REQUESTS.ATTACH_TRACKER_OBJECT:
                        attachedTrackerid = data.dwObjectID;
                        // Observers aimed at the user aircraft are moved onto the new tracker
                        // object, and their track is set again.
                        foreach (Observer observer in observers)
                        {
                            if (observer.targetId == (uint)SimConnect.SIMCONNECT_OBJECT_ID_USER)
                            {
                                observer.targetId = attachedTrackerid;
                                SetObserverTrack(observer);
                            }
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                profile.logIt("simconnect_OnRecvAssignedObjectId  EXCEPTION!");
                profile.logIt(ex.GetType().ToString());
                profile.logIt(ex.Message);
                profile.logIt(ex.StackTrace);
                // An exception whose stack trace passes through InteropServices.Marshal leads to a
                // disconnect, using the disconnect button's handler.
                if (ex.StackTrace.Contains("InteropServices.Marshal"))
                {
                    this.buttonDisconnect_Click(null, null);
                }
            }
        }

        private void dataGridView1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The menu is emptied and detached on every press, so a left click or a click outside
            // any row leaves no menu.
            listboxContextMenu.Items.Clear();
            dataGridView1.ContextMenuStrip = null;

            if (e.Button == MouseButtons.Right)
            {
                int currentMouseOverRow = dataGridView1.HitTest(e.X, e.Y).RowIndex;
                if (currentMouseOverRow >= 0)
                {
                    dataGridView1.ClearSelection();
                    dataGridView1.Rows[currentMouseOverRow].Selected = true;
                    // Cell 0 of each row holds the aircraft's object id, and the click handler
                    // acts on it later.
                    menuPreSelectedId = Convert.ToUInt32(dataGridView1.Rows[currentMouseOverRow].Cells[0].Value);

                    // View items need an existing cameras config file, ShowAiTraffic turned off
                    // and disableAiView unset.
                    if (File.Exists(camerasCfgFileName) && !profile.ShowAiTraffic && !disableAiView)
                    {
                        // The click handler compares item texts as exact strings, so any label
                        // changed here has to be changed there too.
                        listboxContextMenu.Items.Add("Follow AI");
                        if (followedAi != null) { listboxContextMenu.Items.Add("Stop following"); }
                        if (autotuneRadios) { listboxContextMenu.Items.Add("Stop autotune"); } else { listboxContextMenu.Items.Add("Autotune radios"); }
                        if (autoSpottingOn)
                        {
                            listboxContextMenu.Items.Add("Stop AutoSpotting");
                        }
                        else
                        {
                            listboxContextMenu.Items.Add("Start AutoSpotting");
                        }
                    }

                    // Feed-based items are left out for offline aircraft.
                    if (!aiHandler.IsOfflineId(menuPreSelectedId))
                    {
                        listboxContextMenu.Items.Add("Show on FlightRadar24");
                        listboxContextMenu.Items.Add("Change model");
                        listboxContextMenu.Items.Add("Refresh data");
                    }

                    // Adjustments are kept by the model's folder, so only a model of the database can be adjusted.
                    if (profile.ShowEngineExhaust && followedAi != null && menuPreSelectedId == followedAi.objectId
                        && profile.GetModelFromDatabase(followedAi.title) != null)
                    {
                        listboxContextMenu.Items.Add("Adjust exhaust effects");
                    }

                    listboxContextMenu.Items.Add("Systems");
                    listboxContextMenu.Items.Add("Delete");
                    // These last three items appear for every row.
                    listboxContextMenu.Items.Add("This is my flight");

                    dataGridView1.ContextMenuStrip = listboxContextMenu;
                    listboxContextMenu.Show(dataGridView1, new Point(e.X, e.Y));
                }
            }
        }

        private void listboxContextMenu_Click(object sender, ToolStripItemClickedEventArgs e)
        {
            // The id stored when the menu opened is copied, so each branch below works on that
            // row's aircraft.
            menuSelectedId = menuPreSelectedId;

            if (e.ClickedItem.Text.Equals("Change model"))
            {
                AircraftFinder.Instance.StartPosition = FormStartPosition.CenterParent;

                // getAiAircraft may return null for an aircraft that has already gone, and that
                // result is passed on to the dialog as it is.
                AircraftFinder.Instance.Initialize(aiHandler.getAiAircraft(menuSelectedId));

                AircraftFinder.Instance.ShowDialog(this);
            }

            if (e.ClickedItem.Text.Equals("Systems"))
            {
                SystemHandler.Instance.StartPosition = FormStartPosition.CenterParent;

                SystemHandler.Instance.Initialize(simconnect, aiHandler.getAiAircraft(menuSelectedId));

                SystemHandler.Instance.ShowDialog(this);
            }

            if (e.ClickedItem.Text.Equals("This is my flight"))
            {
                AiAircraft selectedAc = aiHandler.getAiAircraft(menuSelectedId);
                if (selectedAc != null)
                {
                    // if it was deleted, forgive
                    if (capturedAircraft != null)
                    {
                        // The aircraft claimed before is taken off deletedAi, so the feed can
                        // create it again.
                        if (deletedAi.Contains(capturedAircraft.icao24)) { deletedAi.Remove(capturedAircraft.icao24); }
                    }

                    flightInfoStruct flightInfo = new flightInfoStruct();

                    flightInfo.atcId = selectedAc.callsign;

                    // The callsign is split only when the airline has a real ICAO code other than
                    // "N/A" and the callsign is longer than it. Example: ICAO "ABC", airline
                    // Callsign "ALPHA", aircraft callsign "ABC123" gives atcAirline "Alpha" and
                    // flightNumber "123".
                    if (selectedAc.airline != null && selectedAc.airline.ICAO != null && !selectedAc.airline.ICAO.Equals("N/A") && selectedAc.callsign != null && selectedAc.callsign.Length > selectedAc.airline.ICAO.Length)
                    {
                        if (selectedAc.airline.Callsign != null && selectedAc.airline.Callsign.Length > 1)
                        {
                            // Only the first letter is kept as given and the rest is lowercased. A
                            // callsign of one letter or fewer falls back to the airline name.
                            flightInfo.atcAirline = selectedAc.airline.Callsign.Substring(0, 1) + selectedAc.airline.Callsign.Substring(1).ToLower();
                        }
                        else
                        {
                            flightInfo.atcAirline = selectedAc.airline.Name;
                        }
                        flightInfo.flightNumber = selectedAc.callsign.Substring(selectedAc.airline.ICAO.Length);
                    }
                    else
                    {
                        // Without a usable airline, the aircraft's own ATC airline and flight
                        // number are used.
                        flightInfo.atcAirline = selectedAc.atcAirline;
                        flightInfo.flightNumber = selectedAc.flightnumber;
                    }

                    // The identity is written to the user's aircraft before the AI copy is
                    // removed.
                    simconnect.SetDataOnSimObject(DEFINITIONS.AC_FLIGHTDATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_DATA_SET_FLAG.DEFAULT, flightInfo);

                    RemoveAiAircraft(selectedAc.objectId, false, 444);

                    capturedAircraft = selectedAc;
                    // The claimed aircraft's icao24 goes into deletedAi so the feed does not
                    // recreate it, and it is remembered so a later claim can release it.
                    deletedAi.Add(selectedAc.icao24);                       
                }
            }

            if (e.ClickedItem.Text.Equals("Stop autotune"))
            {
                autotuneRadios = false;
            }

            if (e.ClickedItem.Text.Equals("Autotune radios"))
            {
                autotuneRadios = true;
            }

            if (e.ClickedItem.Text.Equals("Delete"))
            {
                AiAircraft selectedAc = aiHandler.getAiAircraft(menuSelectedId);

                if (selectedAc != null)
                {
                    // The icao24 goes in deletedAi so that feed updates do not recreate an
                    // aircraft the user deleted. RemoveAiAircraft also takes its attachments,
                    // effects, gates and grid row.
                    RemoveAiAircraft(menuSelectedId, false, 7);
                    deletedAi.Add(selectedAc.icao24);
                }
            }

            if (e.ClickedItem.Text.Equals("Stop following"))
            {
                // The selection and followed aircraft are cleared, and the view returns to the
                // user's cockpit, the virtual one when the cameras config has one.
                menuSelectedId = 0;
                followedAi = null;

                if (selectedCamerasCfg.vcfound)
                {
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.VIEW_VIRTUAL_COCKPIT_FORWARD, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                }
                else
                {
                    simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.VIEW_COCKPIT_FORWARD, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                }
            }

            if (e.ClickedItem.Text.Equals("Refresh data"))
            {
                AiAircraft selectedAc = aiHandler.getAiAircraft(menuSelectedId);

                if (selectedAc != null)
                {
                    RefreshAircraft(selectedAc.objectId);
                }
            }

            if (e.ClickedItem.Text.Equals("Show on FlightRadar24"))
            {
                try
                {
                    AiAircraft selectedAc = aiHandler.getAiAircraft(menuSelectedId);
                    if (selectedAc != null)
                    {
                        // The map is centred ahead of the real-world position along its heading by
                        // (4 × GroundSpeed)/3600. For example, a GroundSpeed of 450 gives 0.5.
                        GeoLocation frLock = GeoCalc.FindPointAtDistanceFrom(selectedAc.realWorldLoc, selectedAc.realWorldLoc.Heading, ((4.0 * selectedAc.currentLoc.GroundSpeed) / 60) / 60);
                        // The coordinates are rounded to two decimals and formatted with the
                        // configured culture. The final path part is "11".
                        string frUrl = "https://www.flightradar24.com/" + Math.Round(frLock.Latitude, 2).ToString("F2", Definitions.Instance.culture) + "," + Math.Round(frLock.Longitude, 2).ToString("F2", Definitions.Instance.culture) + "/" + "11";
                        profile.logIt("FlightRadar24 " + selectedAc.callsign + ": " + frUrl);
                        // A browser that fails to start is logged here and reported in a message
                        // box.
                        Process.Start(frUrl);
                    }
                }
                catch (Exception ex)
                {
                    profile.logIt("FlightRadar24: " + ex.Message);
                    MessageBox.Show("Unable to open default browser!");
                }
            }

            if (e.ClickedItem.Text.Equals("Follow AI"))
            {
                lastAiSwitch = DateTime.Now;
                restoreViewedCallsign = null;

                // Following by hand ends auto-spotting and stops its pan timer.
                if (autoSpottingOn)
                {
                    autoSpottingOn = false;
                    panTimer.Stop();
                }

                AiAircraft selectedAc = aiHandler.getAiAircraft(menuSelectedId);

                // The aircraft may have gone since the menu opened. Helicopters are viewed
                // through their chaser object.
                if (selectedAc == null)
                {
                    return;
                }
                if (selectedAc.isHelicopter)
                {
                    SwitchToAiView(selectedAc.chaserObjectId);
                }
                else
                {
                    SwitchToAiView(selectedAc.objectId);
                }
            }

            if (e.ClickedItem.Text.Equals("Start AutoSpotting"))
            {

                // Auto-spotting only starts once this dialog closes with OK, in
                // AtspselDlg_FormClosed.
                AutoSpotSelection asl = new AutoSpotSelection();
                asl.FormClosed += AtspselDlg_FormClosed;
                asl.StartPosition = FormStartPosition.CenterParent;
                asl.ShowDialog(this);

            }

            if (e.ClickedItem.Text.Equals("Stop AutoSpotting"))
            {
                autoSpottingOn = false;
                panTimer.Stop();
            }

            if (e.ClickedItem.Text.Equals("Adjust exhaust effects"))
            {
                AiAircraft selectedAc = aiHandler.getAiAircraft(menuSelectedId);

                if (selectedAc != null)
                {
                    // The existing effects are removed before the dialog opens. engineEffectsEdit
                    // stays set until the dialog closes.
                    selectedAc.RemoveEngineEffects(simconnect);
                    selectedAc.engineEffectsEdit = true;

                    UserAdjustment.AdjustEngineEffect adjustDlg = new UserAdjustment.AdjustEngineEffect(selectedAc);
                    adjustDlg.FormClosed += AdjEffDlg_FormClosed;
                    adjustDlg.StartPosition = FormStartPosition.CenterParent;
                    adjustDlg.ShowDialog(this);
                }
            }
        }

        private void AdjEffDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            // On close, the edit state and effects are cleared on every live and offline aircraft,
            // not just the one that was adjusted.
            foreach (AiAircraft aiAircraft in aiHandler.liveAI)
            {
                aiAircraft.effectsAdjust = null;
                aiAircraft.engineEffectsEdit = false;
                aiAircraft.RemoveEngineEffects(simconnect);
            }

            foreach (AiAircraft aiAircraft in aiHandler.offlineTraffic)
            {
                aiAircraft.effectsAdjust = null;
                aiAircraft.engineEffectsEdit = false;
                aiAircraft.RemoveEngineEffects(simconnect);
            }
        }

        private void aiItemDropDownItem_Click(object sender, ToolStripItemClickedEventArgs e)
        {
            // This only records the chosen row's id.
            menuSelectedId = menuPreSelectedId;
        }

        private void AtspselDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Cancel starts nothing.
            if (((Form)sender).DialogResult != DialogResult.OK)
            {
                return;
            }
            // The switch time is reset so the auto-spotting timer counts from now.
            lastAiSwitch = DateTime.Now;

            autoSpottingOn = true;
            // The first pan direction is one of four, chosen at random. panTimer drifts the view
            // that way until auto-spotting stops.
            panViewDirection = rnd.Next(4);
            panTimer.Start();

            AiAircraft selectedAc = aiHandler.getAiAircraft(menuSelectedId);

            // The aircraft may have gone while the dialog was open; auto-spotting then picks
            // the next one at once.
            if (selectedAc == null)
            {
                // Back-dating the switch by 20 minutes makes the next auto-spotting check treat a
                // switch as due.
                lastAiSwitch = DateTime.Now.AddMinutes(-20);
                return;
            }
            if (selectedAc.isHelicopter)
            {
                SwitchToAiView(selectedAc.chaserObjectId);
            }
            else
            {
                SwitchToAiView(selectedAc.objectId);
            }
        }

        /// <summary>
        /// The simulator's AI sub-views are treated as following the viewable object ids in
        /// ascending order. The view is moved by the difference between the old and new positions
        /// in that list, after cycling the view category.
        /// </summary>
        private void SwitchToAiView(uint objectId)
        {
            uint followedId = 0;
            int oldAiView = -1;
            int newAiView = -1;

            int currAiView = 0;
            // The list is sorted so that an id's index is its sub-view position.
            viewableAIObjectIds.Sort();

            foreach (uint v in viewableAIObjectIds)
            {
                // If objectId is not in the list, followedId and newAiView keep 0 and -1, and
                // GetViewedAircraft gets 0.
                if (v == objectId) { followedId = v; newAiView = currAiView; }
                if (v == lastSelectedId) { oldAiView = currAiView; }
                currAiView++;
            }

            // lastSelectedId is updated even when the id was not found, so the next switch
            // measures its steps from this id.
            lastSelectedId = objectId;
            // a helicopter is viewed through its chaser object
            followedAi = GetViewedAircraft(followedId);
            if (followedAi != null)
            {
                int i;
                for (i = 0; i < dataGridView1.Rows.Count; i++)
                {
                    // The grid row is matched by comparing the object id as text against cell 0.
                    // Cell 1 becomes current so the row scrolls into view.
                    if (dataGridView1.Rows[i].Cells[0].Value.ToString().Equals(followedAi.objectId.ToString()))
                    {
                        dataGridView1.Rows[i].Selected = true;
                        dataGridView1.CurrentCell = dataGridView1.Rows[i].Cells[1];
                        break;
                    }
                }
                lastAiSwitch = DateTime.Now;

                // With a tracking observer, the observer is just pointed at the object and no view
                // events are sent.
                if (trackingObserver != null)
                {
                    trackingObserver.targetId = objectId;
                    SetObserverTrack(trackingObserver);
                }
                else
                {
                    // The view is reset to the cockpit first, and the category and sub-view steps
                    // below count from that view.
                    if (selectedCamerasCfg.vcfound)
                    {
                        simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.VIEW_VIRTUAL_COCKPIT_FORWARD, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    }
                    else
                    {
                        simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.VIEW_COCKPIT_FORWARD, 1, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    }

                    int num_active_cats = 0;
                    bool airview_cycleHidden = false;
                    bool airview_found = false;
                    // num_active_cats counts non-hidden categories listed before "Airtraffic". The
                    // loop stops at "Airtraffic", so categories after it are not counted.
                    foreach (ConfigFiles.Category c in categories)
                    {
                        if (c.catName.Equals("Airtraffic"))
                        {
                            airview_cycleHidden = c.cycleHidden;
                            airview_found = true;
                            break;
                        }
                        else
                        {
                            if (!c.cycleHidden)
                            {
                                num_active_cats++;
                            }
                        }
                    }

                    // if the airview category is hidden, it cannot be accessed. In that case., we do not switch the view category.
                    if (!airview_cycleHidden)
                    {
                        // only if the airview category was found, cycle the categories
                        if (airview_found) 
                        {
                            // One VIEW_MODE event is sent for each counted category. None are sent
                            // when "Airtraffic" is hidden or missing.
                            for (int x = 0; x < num_active_cats; x++)
                            {
                                simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.VIEW_MODE, 0, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                            }
                        } 
                    }

                    int subViewCycles = newAiView;
                    // Without a previous view (-1) the step count starts from the first sub view.
                    // The number of steps can be negative, and then PREV_SUB_VIEW is sent instead.
                    if (oldAiView >= 0)
                    {
                        // Example: sorted ids [5, 9, 12] with 12 selected before (index 2) and 5
                        // now (index 0) gives -2, so PREV_SUB_VIEW is sent twice. With no previous
                        // id, selecting 12 sends NEXT_SUB_VIEW twice.
                        subViewCycles = newAiView - oldAiView;
                    }

                    if (subViewCycles > 0)
                    {
                        for (int x = 0; x < subViewCycles; x++)
                        {
                            simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.NEXT_SUB_VIEW, 0, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                        }
                    }
                    if (subViewCycles < 0)
                    {
                        for (int x = subViewCycles; x < 0; x++)
                        {
                            simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.PREV_SUB_VIEW, 0, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
                        }
                    }

                    // The view animation counters restart for the new aircraft.
                    viewProcess = 0;
                    viewFrames = 0;
                    if (autoSpottingOn)
                    {

                        // Pan left or right is a 50/50 choice.
                        viewLeft = true;
                        viewRight = false;
                        if (rnd.Next(100) < 50) { viewLeft = false; viewRight = true; }

                        viewUp = true;
                        viewDown = false;

                        // When AutoSpotPreferLanding is set, the view always pans up. Otherwise up
                        // or down is another 50/50 choice.
                        if (!profile.AutoSpotPreferLanding)
                        {
                            if (rnd.Next(100) < 50) { viewUp = false; viewDown = true; }
                        }

                        zoomIn = false;
                        zoomOut = true;

                        // Zoom out is chosen nine times in ten, and zoom in one time in ten.
                        if (rnd.Next(100) < 10)
                        {
                            zoomIn = true;
                            zoomOut = false;
                        }
                    }

                    // The user's position is then requested every visual frame under
                    // CHANGE_VIEW_LOOP.
                    simconnect.RequestDataOnSimObject(DATA_REQUESTS.CHANGE_VIEW_LOOP, DEFINITIONS.AC_LLASTRUCT, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                }
            }
        }

        public void RemoveAllObjects()
        {
            aiHandler.RemoveAllAi();
            // their rows go with them: the removal events find no aircraft any more
            dataGridView1.Rows.Clear();
        }
    }
}
