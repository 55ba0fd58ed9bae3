using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BellaRia.Database;
using Microsoft.FlightSimulator.SimConnect;

namespace BellaRia
{
    public partial class MainDialog : Form
    {
        /// <summary>Frames the simulator is given to show the new aircraft before the camera moves.</summary>
        private const int ViewSettleFrames = 10;
        /// <summary>Frames one sideways swing of the auto-spotting camera lasts; up or down takes half.</summary>
        private const int ViewPanFrames = 30;
        /// <summary>Zoom steps, counted by zoomsteps, beyond which the auto-spotting camera zooms no further.</summary>
        private const int ViewZoomLimit = 8;
        /// <summary>Frames the current step of the view-change loop has run.</summary>
        private int viewFrames = 0;
        /// <summary>The COM frequency autotune set last, so that it is sent only when it changes.</summary>
        private double autotunedFrequency = 0;

        /// <summary>
        /// The aircraft shown by a viewed object: the aircraft itself, or the helicopter whose
        /// chaser object it is.
        /// </summary>
        private AiAircraft GetViewedAircraft(uint viewedId)
        {
            AiAircraft ac = aiHandler.getAiAircraft(viewedId);
            if (ac == null && viewedId != 0)
            {
                ac = aiHandler.liveAI.Concat(aiHandler.offlineTraffic).FirstOrDefault(a => a.isHelicopter && a.chaserObjectId == viewedId);
            }
            return ac;
        }

        /// <summary>
        /// CHANGE_VIEW_LOOP, once a frame after SwitchToAiView. viewProcess walks through the
        /// camera moves: 0 lets the new view settle and centres it (Follow AI ends there);
        /// auto-spotting then swings the camera left (1) or right (2), then up (3) or down (4)
        /// while it zooms in or out, and panTimer keeps it drifting after the loop ends.
        /// </summary>
        private void ChangeViewLoop()
        {
            if (simconnect == null)
            {
                return;
            }
            viewFrames++;
            switch (viewProcess)
            {
                case 0:
                    if (viewFrames < ViewSettleFrames)
                    {
                        return;
                    }
                    SendViewEvent(EVENTS.PAN_RESET);
                    if (autoSpottingOn)
                    {
                        NextViewProcess(viewLeft ? 1 : 2);
                    }
                    else
                    {
                        StopChangeViewLoop();
                    }
                    break;
                case 1:
                case 2:
                    SendViewEvent(viewProcess == 1 ? EVENTS.PAN_LEFT : EVENTS.PAN_RIGHT);
                    if (viewFrames >= ViewPanFrames)
                    {
                        NextViewProcess(viewUp ? 3 : 4);
                    }
                    break;
                default:
                    SendViewEvent(viewProcess == 3 ? EVENTS.PAN_UP : EVENTS.PAN_DOWN);
                    // zoomsteps counts the zoom events the simulator reports, the user's included
                    if (zoomIn && zoomsteps < ViewZoomLimit)
                    {
                        SendViewEvent(EVENTS.ZOOM_IN);
                    }
                    else if (zoomOut && zoomsteps > -ViewZoomLimit)
                    {
                        SendViewEvent(EVENTS.ZOOM_OUT);
                    }
                    if (viewFrames >= ViewPanFrames / 2)
                    {
                        StopChangeViewLoop();
                    }
                    break;
            }
        }

        private void NextViewProcess(int process)
        {
            viewProcess = process;
            viewFrames = 0;
        }

        private void StopChangeViewLoop()
        {
            NextViewProcess(0);
            simconnect.RequestDataOnSimObject(DATA_REQUESTS.CHANGE_VIEW_LOOP, DEFINITIONS.AC_LLASTRUCT, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
        }

        private void SendViewEvent(EVENTS viewEvent)
        {
            simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, viewEvent, 0, NOTIFICATION_GROUPS.GROUP_VIEW, SIMCONNECT_EVENT_FLAG.DEFAULT);
        }

        /// <summary>
        /// Per second: the viewable aircraft are collected, auto-spotting moves the view to
        /// another aircraft once AutoSpotMinutes have passed, and autotune sets COM1 to the
        /// followed aircraft's airport.
        /// </summary>
        private void AiViewLoop()
        {
            // The simulator's aircraft, which the views step through, are collected again every
            // MainRefreshClock seconds (the request answers once).
            if ((DateTime.Now - triggerDataCollection).TotalSeconds >= profile.MainRefreshClock)
            {
                triggerDataCollection = DateTime.Now;
                simconnect.RequestDataOnSimObjectType(DATA_REQUESTS.REQUEST_ALL_AI_DATA, DEFINITIONS.AI_DATASTRUCT, Convert.ToUInt32(148159), SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT);
            }
            if (autoSpottingOn && (DateTime.Now - lastAiSwitch).TotalMinutes >= profile.AutoSpotMinutes)
            {
                lastAiSwitch = DateTime.Now;
                AiAircraft next = PickAutoSpotAircraft();
                if (next != null)
                {
                    panViewDirection = rnd.Next(4);
                    SwitchToAiView(next.isHelicopter ? next.chaserObjectId : next.objectId);
                }
            }
            if (autotuneRadios && followedAi != null)
            {
                AutotuneRadios(followedAi);
            }
        }

        /// <summary>
        /// The next aircraft for auto-spotting, at random among the viewable ones other than the
        /// followed one: from the preferred phases (landing, take-off, pushback and parking) when
        /// any is in one, else from the rest. Parked aircraft are left out, and taxiing ones unless
        /// AutoSpotIncludeTaxi is set.
        /// </summary>
        private AiAircraft PickAutoSpotAircraft()
        {
            List<AiAircraft> preferred = new List<AiAircraft>();
            List<AiAircraft> others = new List<AiAircraft>();
            foreach (AiAircraft ac in aiHandler.liveAI.Concat(aiHandler.offlineTraffic))
            {
                uint viewedId = ac.isHelicopter ? ac.chaserObjectId : ac.objectId;
                if (ac == followedAi || !viewableAIObjectIds.Contains(viewedId))
                {
                    continue;
                }
                switch (ac.trafficState)
                {
                    case TRAFFICSTATE.PARKED:
                        break;
                    case TRAFFICSTATE.LANDING:
                    case TRAFFICSTATE.TOUCHDOWN_PREPARED:
                    case TRAFFICSTATE.TOUCHDOWN_SET:
                        (profile.AutoSpotPreferLanding ? preferred : others).Add(ac);
                        break;
                    case TRAFFICSTATE.TAKEOFF:
                    case TRAFFICSTATE.TAKEOFF_ROLL:
                        (profile.AutoSpotPreferTakeoff ? preferred : others).Add(ac);
                        break;
                    case TRAFFICSTATE.PUSHBACK_START:
                    case TRAFFICSTATE.TAXI_IN:
                        if (profile.AutoSpotPreferPushPark)
                        {
                            preferred.Add(ac);
                        }
                        else if (profile.AutoSpotIncludeTaxi)
                        {
                            others.Add(ac);
                        }
                        break;
                    case TRAFFICSTATE.TAXI_LIVE:
                    case TRAFFICSTATE.HOLD_FOR_AI:
                    case TRAFFICSTATE.HOLD_FOR_USER:
                        if (profile.AutoSpotIncludeTaxi)
                        {
                            others.Add(ac);
                        }
                        break;
                    default:
                        others.Add(ac);
                        break;
                }
            }
            List<AiAircraft> pick = preferred.Count > 0 ? preferred : others;
            return pick.Count > 0 ? pick[rnd.Next(pick.Count)] : null;
        }

        /// <summary>
        /// Tunes COM1 to the frequency the aircraft talks to: ground while it moves on the ground,
        /// tower on the runway, of its departure airport before take-off and of its arrival airport
        /// after landing; a parked aircraft, of the airport it was parked at. In the air the radio
        /// is left as it is.
        /// </summary>
        private void AutotuneRadios(AiAircraft ac)
        {
            string icao;
            int[] types;
            switch (ac.trafficState)
            {
                case TRAFFICSTATE.PARKED:
                case TRAFFICSTATE.PUSHBACK_START:
                case TRAFFICSTATE.TAXI_LIVE:
                case TRAFFICSTATE.HOLD_FOR_AI:
                case TRAFFICSTATE.HOLD_FOR_USER:
                    icao = ac.trafficState == TRAFFICSTATE.PARKED && ac.landOnIcao != null ? ac.landOnIcao : ac.fromICAO;
                    types = new int[] { 5, 6, 4, 3 };   // GROUND, TOWER, CTAF, UNICOM
                    break;
                case TRAFFICSTATE.TAKEOFF:
                case TRAFFICSTATE.TAKEOFF_ROLL:
                    icao = ac.fromICAO;
                    types = new int[] { 6, 4, 3 };
                    break;
                case TRAFFICSTATE.LANDING:
                case TRAFFICSTATE.TOUCHDOWN_PREPARED:
                case TRAFFICSTATE.TOUCHDOWN_SET:
                    icao = ac.toICAO;
                    types = new int[] { 6, 4, 3 };
                    break;
                case TRAFFICSTATE.TAXI_IN:
                    icao = ac.toICAO;
                    types = new int[] { 5, 6, 4, 3 };
                    break;
                default:
                    return;
            }
            if (icao == null || profile.rwDB == null)
            {
                return;
            }
            List<ComRadioInformation> radios = profile.rwDB.GetComRadiosForAirport(icao);
            foreach (int type in types)
            {
                ComRadioInformation radio = radios.FirstOrDefault(r => r.type == type);
                if (radio != null)
                {
                    if (radio.frequency != autotunedFrequency)
                    {
                        autotunedFrequency = radio.frequency;
                        profile.logIt("Autotune COM1 " + radio.icao + " " + radio.TypeStr + " " + radio.frequency.ToString("F3", profile.numberFormat) + " for " + ac.callsign);
                        // the BCD form of ComsMenuClicked
                        simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.COM_RADIO_SET, Dec2Bcd(Convert.ToUInt32(radio.frequency * 100)), NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.DEFAULT);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Makes the "Airtraffic" view category of the simulator's cameras.cfg reachable by view
        /// cycling, which the AI view needs. The simulator reads the file when it starts.
        /// </summary>
        private void AdjustCamerasCfg()
        {
            string fileName = SimCamerasCfgPath();
            try
            {
                if (PatchCamerasCfg(fileName))
                {
                    profile.logIt("cameras.cfg adjusted for the AI view: " + fileName);
                    MessageBox.Show("The AI view was added to " + fileName + ".\nRestart the simulator to use it.");
                }
                bEnableAiView.Visible = !IsCamerasCfgAdjusted();
            }
            catch (Exception ex)
            {
                profile.logIt("cameras.cfg " + fileName + ": " + ex.Message);
                MessageBox.Show("Unable to adjust " + fileName + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the "Airtraffic" category in view cycling, adding a camera for it when the file
        /// has none, and writes the file. False, and nothing written, when it is shown already.
        /// </summary>
        internal static bool PatchCamerasCfg(string fileName)
        {
            ConfigFiles.CamerasCfg cfg = new ConfigFiles.CamerasCfg(fileName);
            ConfigFiles.Category cat = cfg.GetCategory("Airtraffic");
            if (cat != null && !cat.cycleHidden)
            {
                return false;
            }
            if (cat != null)
            {
                cfg.SetCycleHidden(cat.catName, false);
            }
            else
            {
                cfg.AddCameraDefinition(new List<string>
                {
                    "Title = Air Traffic",
                    "Guid = " + Guid.NewGuid().ToString("B").ToUpper(),
                    "Description = Views of the AI traffic",
                    "Origin = Center",
                    "Category = Airtraffic",
                    "InstancedBased = Yes",
                    "CycleHidden = No",
                    "Track = FlatChase",
                    "SnapPbhAdjust = Swivel",
                    "SnapPbhReturn = False",
                    "PanPbhAdjust = Swivel",
                    "PanPbhReturn = False",
                    "ShowAxis = FALSE",
                    "AllowZoom = TRUE",
                    "InitialZoom = 0.5",
                    "SmoothZoomTime = 2.0",
                    "ShowWeather = Yes",
                    "XyzAdjust = TRUE",
                    "ClipMode = Normal",
                    "CategoryCameraIndex = 0"
                });
            }
            cfg.Write();
            return true;
        }

        /// <summary>
        /// Fetches the flight's details (route, type) again from the online client on a background
        /// worker; the aircraft takes them when the worker is done.
        /// </summary>
        private void RefreshAircraft(uint objectId)
        {
            AiAircraft ac = aiHandler.getAiAircraft(objectId);
            if (ac == null || myOnlineClient == null)
            {
                profile.logIt("Refresh data: no " + (ac == null ? "aircraft " + objectId : "online client"));
                return;
            }
            // A fresh copy is asked for, so the client fetches everything again and the live
            // aircraft is changed only on the UI thread.
            AiAircraft query = new AiAircraft(ac.callsign, ac.icao24, 0, ac.title, new GeoLocation(0, 0));
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(refreshWorker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(refreshWorker_RunWorkerCompleted);
            worker.RunWorkerAsync(new OnlineTypeWorkerObject() { onlineClient = myOnlineClient, createAc = query });
        }

        private void refreshWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            OnlineTypeWorkerObject obj = e.Argument as OnlineTypeWorkerObject;
            obj.onlineClient.GetFlightData(obj.createAc);
            e.Result = obj.createAc;
        }

        private void refreshWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                profile.logIt("Refresh data: " + e.Error.Message);
                return;
            }
            AiAircraft query = e.Result as AiAircraft;
            AiAircraft ac = aiHandler == null ? null : aiHandler.getAiAircraft(query.icao24);
            if (ac == null)
            {
                return;
            }
            if (query.fromICAO != null && query.toICAO != null && (!query.fromICAO.Equals(ac.fromICAO) || !query.toICAO.Equals(ac.toICAO)))
            {
                ac.fromICAO = query.fromICAO;
                ac.fromDescription = query.fromDescription;
                ac.toICAO = query.toICAO;
                ac.toDescription = query.toDescription;
                ac.departure = null;
                ac.arrival = null;
            }
            if (!string.IsNullOrEmpty(query.displayedType))
            {
                ac.displayedType = query.displayedType;
            }
            ac.airline = profile.GetAirlineForFlight(ac.callsign);
            profile.logIt("Refresh data " + ac.callsign + ": " + ac.fromICAO + "-" + ac.toICAO + " " + ac.DisplayedType());
        }
    }
}
