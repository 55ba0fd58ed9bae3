using System.Windows.Forms;
using Microsoft.FlightSimulator.SimConnect;
using System.Runtime.InteropServices;
using System.IO;
using System;
using System.Collections.Generic;
using BellaRia.Database;
using BellaRia.ConfigFiles;
using System.Linq;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace BellaRia 
{
    public partial class MainDialog : Form
    {
        /// <summary>
        /// SimConnect implementation of Microsoft.FlightSimulator.SimConnect.ISimConnect.OnRecvClientData
        /// </summary>
        /// <param name="sender">Microsoft.FlightSimulator.SimConnect.SimConnect object that sent the message</param>
        /// <param name="data">Contains the received message</param>
        private void simconnect_OnRecvClientData(SimConnect sender, SIMCONNECT_RECV_CLIENT_DATA data)
        {
            DATA_REQUESTS rid = (DATA_REQUESTS)data.dwRequestID;

            if (rid == DATA_REQUESTS.REQUEST_CLIENT_KEY_EVENTS)
            {
                double dEvent = ((cdaGaugeKeyEventsStruct)data.dwData[0]).keyEvents;
                // Key event codes are sent as doubles by the gauge. 130 and 131 choose between the
                // two taxi light models.
                if (98.0 == dEvent)
                {
                    startInpDlgMinimized = true;
                    bTaxiGuide_Click(null, null);
                }
                else if (130.0 == dEvent)  // original gauge, separate TAXI and RWY LT selection
                {
                    profile.TaxilightModelIndex = 0;
                    PaintTaxiLine();
                }
                else if (131.0 == dEvent)  // modified gauge, separate TAXI and RWY LT selection
                {
                    profile.TaxilightModelIndex = 1;
                    PaintTaxiLine();
                }
                // The client data area is written back with cdaKeyEvents after every key event
                // report, whether or not the event value was recognised.
                simconnect.SetClientData(CLIENT_DATA_ID.KEY_EVENTS, DEFINITIONS.CLIENT_KEY_EVENTS, 0, 0, cdaKeyEvents);
            }
        }

        private void Simconnect_OnRecvAirportList(SimConnect sender, SIMCONNECT_RECV_AIRPORT_LIST data)
        {
            for (int i = 0; (i < (int)data.dwArraySize); i++)
            {
                string Icao = ((SIMCONNECT_DATA_FACILITY_AIRPORT)data.rgData[i]).Icao;

                if (cachedIcaos.ContainsKey(Icao))
                {
                    cachedIcaos[Icao] = DateTime.Now;
                }
                else
                {
                    cachedIcaos.Add(Icao, DateTime.Now);
                }
            }

            List<string> removeList = new List<string>();
            foreach (string icao in cachedIcaos.Keys)
            {
                // Ages each ICAO by the time since it was last reported. Airports not seen again
                // in a list for more than 30 seconds are dropped.
                TimeSpan span = new TimeSpan(DateTime.Now.Ticks - cachedIcaos[icao].Ticks);
                if (span.TotalSeconds > 30)
                    removeList.Add(icao);
            }

            // Removal is done in a second pass because removing keys from the dictionary while
            // enumerating Keys would throw.
            foreach (string icao in removeList)
                cachedIcaos.Remove(icao);
        }

        /// <summary>
        /// SimConnect implementation of Microsoft.FlightSimulator.SimConnect.ISimConnect.OnRecvSimobjectDataBytype
        /// </summary>
        /// <param name="sender">Microsoft.FlightSimulator.SimConnect.SimConnect object that sent the message</param>
        /// <param name="data">Contains the received message</param>
        private void simconnect_OnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
        {
            // While paused, AI data reports are ignored, so no new viewable objects are added
            // until the pause ends.
            if (SimPaused)
                return;

            try
            {
                DATA_REQUESTS rid = (DATA_REQUESTS)data.dwRequestID;

                if (rid == DATA_REQUESTS.REQUEST_ALL_AI_DATA)
                {
                    aiDataStruct v = (aiDataStruct)data.dwData[0];

                    // Object ID 0 and the user's own aircraft are never added, so only AI traffic
                    // can be viewed. The list is sorted after every report, whether or not it
                    // changed.
                    if (data.dwObjectID != 0 && v.isUserSim != 1)
                    {
                        if (!viewableAIObjectIds.Contains(data.dwObjectID))
                        {
                            viewableAIObjectIds.Add(data.dwObjectID);
                            
                            if (Definitions.logViewables)
                                Console.WriteLine("Added viewable AI " + data.dwObjectID);
                        }
                        viewableAIObjectIds.Sort();
                    }
                }
            }
            catch (Exception ex)
            {
                profile.logIt("Ex: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// SimConnect implementation of Microsoft.FlightSimulator.SimConnect.OnRecvOpen
        /// </summary>
        /// <param name="sender">Microsoft.FlightSimulator.SimConnect.SimConnect object that sent the message</param>
        /// <param name="data">Contains the received message</param>
        void simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
        {
            profile.simDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Prepar3D is identified by name. The version checks go from V5 down, and anything
            // without a known version tag falls back to V1 and the base folder name.
            if (data.szApplicationName.ToLower().Contains("Lockheed".ToLower()))
            {
                // Prepar3D....
                if (data.szApplicationName.ToLower().Contains("V5".ToLower()))
                {
                    actualSim = SIMULATOR.P3D_V5;
                    profile.simDocumentsPath = System.IO.Path.Combine(profile.simDocumentsPath, "Prepar3D V5 Files");
                }
                else if (data.szApplicationName.ToLower().Contains("V4".ToLower()))
                {
                    actualSim = SIMULATOR.P3D_V4;
                    profile.simDocumentsPath = System.IO.Path.Combine(profile.simDocumentsPath, "Prepar3D V4 Files");
                }
                else if (data.szApplicationName.ToLower().Contains("V3".ToLower()))
                {
                    actualSim = SIMULATOR.P3D_V3;
                    profile.simDocumentsPath = System.IO.Path.Combine(profile.simDocumentsPath, "Prepar3D V3 Files");
                }
                else if (data.szApplicationName.ToLower().Contains("V2".ToLower()))
                {
                    actualSim = SIMULATOR.P3D_V2;
                    profile.simDocumentsPath = System.IO.Path.Combine(profile.simDocumentsPath, "Prepar3D V2 Files");
                }
                else
                {
                    actualSim = SIMULATOR.P3D_V1;
                    profile.simDocumentsPath = System.IO.Path.Combine(profile.simDocumentsPath, "Prepar3D Files");
                }
            }
            else
            {
                // Builds above 61637 are treated as the later FSX edition. Both FSX branches use
                // the same documents folder and differ only in actualSim.
                if (data.dwApplicationBuildMajor > 61637)
                {
                    actualSim = SIMULATOR.FSX_SE;
                    profile.simDocumentsPath = System.IO.Path.Combine(profile.simDocumentsPath, "Flight Simulator X Files");
                }
                else
                {
                    actualSim = SIMULATOR.FSX;
                    profile.simDocumentsPath = System.IO.Path.Combine(profile.simDocumentsPath, "Flight Simulator X Files");
                }
            }

            // Only Prepar3D offers camera observers (runway cameras); the saved ones are created again.
            bRunwayCameras.Visible = actualSim != SIMULATOR.FSX && actualSim != SIMULATOR.FSX_SE;
            if (bRunwayCameras.Visible)
            {
                CreateSavedObservers();
            }

            // check if Camera.cfg is set up for Mod and hide the option if so, it is a trick so the Manual Spotting option persists during the session
            // While the camera config is not adjusted, the button is shown and the AI view is off;
            // a connect that finds it adjusted turns the AI view on.
            disableAiView = !IsCamerasCfgAdjusted();
            bEnableAiView.Visible = disableAiView;

            dsConnectionTimer.Enabled = true;
            dsConnectionTimer.Start();

            // Initial Aircraft data retrieval, also triggerd when changing the aircraft while NOT in a mission / flight
            simconnect.RequestSystemState(DATA_REQUESTS.SYSTEM_STATE, "AircraftLoaded");
        }

        /// <summary>
        /// SimConnect implementation of Microsoft.FlightSimulator.SimConnect.OnRecvQuit
        /// </summary>
        /// <param name="sender">Microsoft.FlightSimulator.SimConnect.SimConnect object that sent the message</param>
        /// <param name="data">Contains the received message</param>
        private void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            // With Autostart the whole form closes when the simulator quits. Otherwise it stays
            // open in a disconnected state.
            if (profile.Autostart)
            {
                autoShutDown = true;
                this.Close();
                return;
            }

            if (myPauseWindow != null)
            {
                myPauseWindow.Close();
                myPauseWindow = null;
            }

            // simconnect is cleared before the disconnect handler runs, so that handler sees no
            // live connection.
            simconnect = null;
            createdAi.Clear();
            this.buttonDisconnect_Click(sender, new EventArgs());

            setButtons(true, false, false, false, false, false);
        }

        public void RegisterClientDataDefineStruct<T>(Enum dwID)
        {
            simconnect.RegisterStruct<SIMCONNECT_RECV_CLIENT_DATA, T>(dwID);
        }

        private void simconnect_OnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
        {
            // Creation errors are mapped back to the oldest pending create request, which is why
            // this only runs while createSimObjectFIFO still holds entries. Exception 22 and the
            // range 31 to 37 are treated as the model or its data failing to load.
            if (data.dwException == 22 ||
                (data.dwException >= 31 && data.dwException <= 37))
            {   // "Invalid Data" "Error Airport" "Error Fuel" ...
                if (createSimObjectFIFO.Count > 0)
                {
                    AiAircraft aiWithError = aiHandler.HandleCreateError(true, data.dwException);
                    if (aiWithError != null)
                    {
                        if (Definitions.logCreates)
                            profile.logIt("Ex " + data.dwException + ": " + aiWithError.callsign + " cannot be created as AI (wrong model?): <" + aiWithError.title + "> fc:"+ (createFailures.ContainsKey(aiWithError.icao24) ? "" + createFailures[aiWithError.icao24] : "1") );

                        // remember broken models
                        if (data.dwException != 23)
                            profile.SetModelAsBroken(aiWithError.title);

                        // and remove them from our structures
                        if (createAiBuffer.TryGetValue(aiWithError.icao24, out _))
                        {
                            // Every failed creation increments createFailures for that icao24.
                            // Removing it from createAiBuffer means it can be requested again, and
                            // the count is kept across those retries.
                            createAiBuffer.Remove(aiWithError.icao24);
                            if (createFailures.ContainsKey(aiWithError.icao24))
                                createFailures[aiWithError.icao24] += 1;
                            else 
                                createFailures.Add(aiWithError.icao24, 1);
                        }
                        else if (Definitions.logCreates)
                        {
                            profile.logIt(aiWithError.callsign + " not in create buffer ");
                        }
                    }
                }
            }
            else if (data.dwException == 23)
            {   // "Invalid Flightplan"
                if (Definitions.logCreates)
                    profile.logIt("Invalid Flightplan");
            }
        }

        // is called initially once the connection to the simulator is there
        // is called every time the aircraft is changed from this point
        private void simconnect_OnRecvSystemState(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE recEvent)
        {
            // Only "AircraftLoaded" is asked for under SYSTEM_STATE; its answer is the aircraft path.
            if (recEvent.dwRequestID != (uint)DATA_REQUESTS.SYSTEM_STATE)
                return;
            // airFile is null only before the first aircraft report. That first report also stops
            // the connection timer. Later reports only request aircraft data again when the
            // aircraft file has changed; until that data is back the aircraft counts as not
            // initialized.
            if (airFile == null)
            {
                aircraftInitialized = false;
                dsConnectionTimer.Stop();
                dsConnectionTimer.Enabled = false;

                airFile = recEvent.szString;
                simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
            }
            else if (!airFile.Equals(recEvent.szString))
            {
                // there seems to be a new aircraft config, load it
                aircraftInitialized = false;
                selectedAircraftCfg = null;
                airFile = recEvent.szString;
                simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
            }
        }

        // a new user aircraft, or a new flight that may bring one, while connected
        private void simconnect_OnRecvEventFilename(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME recEvent)
        {
            switch ((EVENTS)recEvent.uEventID)
            {
                case EVENTS.AIRCRAFT_LOADED:
                    // The same aircraft loaded again stays initialized; a new one is not until
                    // its data is back.
                    if (airFile == null)
                    {
                        aircraftInitialized = false;
                        dsConnectionTimer.Stop();
                        dsConnectionTimer.Enabled = false;

                        airFile = recEvent.szFileName;
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                    }
                    else if (!airFile.Equals(recEvent.szFileName))
                    {
                        // there seems to be a new aircraft config, load it
                        aircraftInitialized = false;
                        selectedAircraftCfg = null;
                        airFile = recEvent.szFileName;
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_AC_DATA, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        // the repositioning happens in the code of requestdataonsimobject
                    }
                    break;
                // The file name is the flight's, so the aircraft it brings is asked for as a
                // system state; its reply reloads the aircraft data when the aircraft changed.
                case EVENTS.FLIGHT_LOADED:
                    simconnect.RequestSystemState(DATA_REQUESTS.SYSTEM_STATE, "AircraftLoaded");
                    break;
            }
        }

        // we listen for Remove of aircraft, used after flight is over
        private void simconnect_OnRecvEventObjectAddremove(SimConnect sender, SIMCONNECT_RECV_EVENT_OBJECT_ADDREMOVE recEvent)
        {
            string where = "";
            try
            {
                switch ((EVENTS)recEvent.uEventID)
                {
                    case EVENTS.ADDED_OBJECT:
                        where = "ADDED_OBJECT";
                        // Added objects are not tracked here. Their data is requested once and
                        // handled under REQUEST_OBJECT_CHECK.
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_OBJECT_CHECK, DEFINITIONS.CHECK_OBJECT, recEvent.dwData, SIMCONNECT_PERIOD.ONCE, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                        break;
                    case EVENTS.REMOVED_OBJECT:
                        where = "REMOVED_OBJECT";
                        uint rmObjId = recEvent.dwData;
                        if (Definitions.logCreates)
                        {
                            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + ";RM;" + rmObjId + ";");
                        }
                        // The aircraft is removed without suppression, so a plane that leaves the
                        // sim can still be created again later.
                        RemoveAiAircraft(rmObjId, false, 1);

                        if (viewableAIObjectIds.Contains(rmObjId))
                            viewableAIObjectIds.Remove(rmObjId);
                        if (staticAIObjectIds.Contains(rmObjId))
                            staticAIObjectIds.Remove(rmObjId);

                        if ((followedAi != null) && (rmObjId == followedAi.objectId))
                        {
                            followedAi = null;
                            // don't restore when a plane just drops off the sim, but species autospotting use
                            if (restoreViewedCallsign == null)
                            {
                                if (autoSpottingOn)
                                {
                                    // Setting the last switch 20 minutes back makes autospotting
                                    // pick a new aircraft at its next check instead of waiting out
                                    // its interval.
                                    lastAiSwitch = DateTime.Now.AddMinutes(-20);
                                }
                                else if (dataGridView1.Rows.Count > 0)
                                {
                                    // Without autospotting, the view jumps to a random row in the
                                    // traffic grid. This assumes that column 0 holds the object id
                                    // as a uint.
                                    int aid = rnd.Next(dataGridView1.Rows.Count);
                                    uint objectId = (uint)dataGridView1.Rows[aid].Cells[0].Value;
                                    SwitchToAiView(objectId);
                                }
                            }
                        }

                        // A ground asset observer attached to the removed object is detached, so
                        // it no longer points at an id that is gone.
                        if (groundAssetObserver != null && groundAssetObserver.attachedToId == rmObjId)
                        {
                            groundAssetObserver.targetId = 0;
                            groundAssetObserver.attachedToId = 0;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                profile.logIt("Exception in simconnect_OnRecvEventObjectAddremove" + ex.Message);
                profile.logIt("method: " + where);
                profile.logIt(ex.StackTrace);
            }
        }

        public void RemoveAiAircraft(uint objectId, bool suppress, uint who)
        {
            AiAircraft ac = aiHandler.getAiAircraft(objectId);
            if (ac != null)
            {
                ac.removeFromView(dataGridView1);
                if (Definitions.logCreates || (ac.toICAO != null && ac.toICAO.StartsWith("EDRN")))
                    profile.logIt("RemoveAiAircraft " + ac.icao24 + " " + ac.callsign);
                
                ac.ClearAttachments(simconnect);
                ac.RemoveEngineEffects(simconnect);

                aiHandler.removeConflicts(ac);
                // The removal reason passed on is 200 plus the caller code. A REMOVED_OBJECT event
                // passes 1, so it gets 201.
                aiHandler.removeAI(objectId, (uint)(200+who));
                if (ac.aifp != null) ac.aifp.DeleteFile();

                // With suppress, the icao24 is kept in removedAi until ReviveAiAircraft clears it.
                if (suppress)
                    removedAi.Add(ac.icao24);

                // Gates are released so that other traffic can use them.
                if (ac.arrivalGate != null)
                    ac.arrivalGate.Occupied = false;
                if (ac.departureGate != null)
                    ac.departureGate.Occupied = false;

                if (createAiBuffer.ContainsKey(ac.icao24))
                    createAiBuffer.Remove(ac.icao24);
            }
        }

        public void ReviveAiAircraft(string nameId)
        {
            if (removedAi.Contains(nameId))
            {
                removedAi.Remove(nameId);
            }
        }

        /// <summary>
        /// SimConnect implementation of Microsoft.FlightSimulator.SimConnect.OnRecvEvent
        /// </summary>
        /// <param name="sender">Microsoft.FlightSimulator.SimConnect.SimConnect object that sent the message</param>
        /// <param name="recEvent">Contains the received message</param>
        void simconnect_OnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT recEvent)
        {
            switch (recEvent.uEventID)
            {
                case (uint)EVENTS.PAUSE:
                    if (recEvent.dwData == 1)
                    {
                        SimPaused = true;
                        // ShowDialog blocks until the window is closed. The unpause branch or the
                        // quit handler closes it and clears the reference.
                        this.myPauseWindow = new PauseWindow();
                        this.myPauseWindow.StartPosition = FormStartPosition.CenterParent;
                        this.myPauseWindow.ShowDialog(this);
                    }
                    else
                    {
                        SimPaused = false;
                        if (this.myPauseWindow != null)
                        {
                            myPauseWindow.Close();
                            myPauseWindow = null;
                        }
                    }
                    break;

                case (uint)EVENTS.SIMSTART:
                    // a flight starts: its user aircraft is asked for like at connect
                    simconnect.RequestSystemState(DATA_REQUESTS.SYSTEM_STATE, "AircraftLoaded");
                    break;

                case (uint)EVENTS.CRASHED:
                    {
                        // Setting the last METAR time a minute back makes the next weather refresh
                        // come early after a crash.
                        if (profile.AutoRefreshWeather)
                            this.lastMetar = DateTime.Now.AddMinutes(-1);

                        RemoveAllObjects();
                    }
                    break;

                case (uint)EVENTS.ZOOM_IN:
                    {
                        zoomsteps++;
                    }
                    break;

                case (uint)EVENTS.ZOOM_OUT:
                    {
                        zoomsteps--;
                    }
                    break;

                case (uint)EVENTS.COM_RADIO:
                    {
                        ComsMenuClicked((SIMCONNECT_TEXT_RESULT)recEvent.dwData);
                        // "Next" shows the following page
                        if (reopenMenu)
                        {
                            reopenMenu = false;
                            FrequencySelectionMenu();
                        }
                    }
                    break;

                case (uint)MENU_EVENTS.SHOW_FREQUENCIES:
                    {
                        InitFrequenciesList();
                        FrequencySelectionMenu();
                    }
                    break;

                case (uint)MENU_EVENTS.SHOW_FLIGHT_INFO:
                    {
                        // Shows nothing when the last selected id no longer matches a tracked AI
                        // aircraft.
                        AiAircraft act = aiHandler.getAiAircraft(lastSelectedId);
                        if (null == act)
                            break;

                        ShowInfoText(act);
                    }
                    break;

                case (uint)EVENTS.MIXTURE_SET:
                    // Only when the user aircraft is initialized and PreventEngineShutdown is on
                    // is a mixture set to 0 answered by writing back the saved combustion data. A
                    // saved mixture of 0 means there is nothing to restore.
                    if( aircraftInitialized )
                        if(profile.PreventEngineShutdown )
                        { 
                            if (recEvent.dwData == 0 && restoreCombustion.mixture_1 != 0)
                            {
                                if (Definitions.logCreates)
                                    profile.logIt("received mixture set " + recEvent.dwData + ", current val: " + restoreCombustion.mixture_1 + " | " + restoreCombustion.combustion_1);
                                simconnect.SetDataOnSimObject(DEFINITIONS.ENG_COMBUSTION, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_DATA_SET_FLAG.DEFAULT, restoreCombustion);
                                CombustionRestored = true;
                                // Arms a single elevator restore. The next ELEVATOR_SET event uses
                                // it and clears it.
                                RestoreElevator = true;
                            }
                        }
                    break;

                case (uint)EVENTS.ELEVATOR_SET:
                    {
                        if (Definitions.logCreates)
                            profile.logIt("received elevator set, current val: " + restoreElevator.elevatorPosition);
                        if (RestoreElevator)
                        {
                            RestoreElevator = false;
                            simconnect.SetDataOnSimObject(DEFINITIONS.CONTROL_SURFACES, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_DATA_SET_FLAG.DEFAULT, restoreElevator);
                        }
                        break;
                    }
            }
        }
        private void InitFrequenciesList()
        {
            allFrequencies.Clear();
            foreach (string icao in profile.rwDB.GetAirportsInRange(userPosition, 10.0))
            {
                foreach (ComRadioInformation comRadio in profile.rwDB.GetComRadiosForAirport(icao))
                {
                    allFrequencies.Add(comRadio);
                }
            }
            // Resets paging, so every menu pick begins the list again from the first
            // frequency within 10 units of the user position.
            lastMenuEntry = 0;
        }

        private void FrequencySelectionMenu()
        {
            int cnt = 0;
            int all = 0;
            int i = lastMenuEntry;
            int j = 0;
            menuFrequencies.Clear();
            // The entries are null separated, with the title and the prompt as the first two
            // strings.
            menuText.text = "LLTX" + '\0' + "COM:" + '\0';
            foreach (ComRadioInformation comRadio in allFrequencies)
            {   // skip the already listed ones
                all++;
                // Skips the entries already shown on earlier pages. j counts every entry, and
                // lastMenuEntry holds how many have been shown so far.
                if (j++ < i)
                    continue;

                string comEntry = comRadio.icao + " " + comRadio.TypeStr + ": " + comRadio.frequency.ToString("F3", profile.numberFormat) + '\0';
                // The whole menu string, title and terminators included, is capped below 246
                // characters. A page can therefore hold fewer than 9 entries if the names are
                // long. lastMenuEntry only moves forward for the entries that were actually added,
                // so the next page starts at the first entry that was left out.
                if (menuText.text.Length + comEntry.Length >= 246)
                    break;
                menuText.text = menuText.text + comEntry;
                menuFrequencies.Add(comRadio.frequency);
                cnt++;
                lastMenuEntry++;
                if (cnt == 9)
                    break;
            }
            // lastMenuEntry counts the entries shown on this and the earlier pages, not one left
            // out for want of room. If it is below the total, more pages remain. Padding with "."
            // up to 9 entries keeps "Next" on the tenth selection, which is where ComsMenuClicked
            // expects MENU_SELECT_10.
            if (lastMenuEntry < allFrequencies.Count)
            {   // fill the remaining space and add a next option
                for (int k = cnt; k < 9; k++)
                {
                    menuText.text = menuText.text + '.' + '\0';
                }
                menuText.text = menuText.text + "Next" + '\0';
            }

            // The text ends with an extra '\0' after the last entry's own terminator, giving a
            // double null that marks the end of the list of null-separated strings.
            menuText.text = menuText.text + '\0';
            // the pick comes back as COM_RADIO
            simconnect.Text(SIMCONNECT_TEXT_TYPE.MENU, 0, EVENTS.COM_RADIO, menuText);
        }

        private void ComsMenuClicked(SIMCONNECT_TEXT_RESULT result)
        {
            double newFreq = 0;
            switch (result)
            {
                case SIMCONNECT_TEXT_RESULT.MENU_SELECT_1:
                    if (menuFrequencies.Count >= 1)
                        newFreq = menuFrequencies[0];
                    break;
                case SIMCONNECT_TEXT_RESULT.MENU_SELECT_2:
                    if (menuFrequencies.Count >= 2)
                        newFreq = menuFrequencies[1];
                    break;
                case SIMCONNECT_TEXT_RESULT.MENU_SELECT_3:
                    if (menuFrequencies.Count >= 3)
                        newFreq = menuFrequencies[2];
                    break;
                case SIMCONNECT_TEXT_RESULT.MENU_SELECT_4:
                    if (menuFrequencies.Count >= 4)
                        newFreq = menuFrequencies[3];
                    break;
                case SIMCONNECT_TEXT_RESULT.MENU_SELECT_5:
                    if (menuFrequencies.Count >= 5)
                        newFreq = menuFrequencies[4];
                    break;
                case SIMCONNECT_TEXT_RESULT.MENU_SELECT_6:
                    if (menuFrequencies.Count >= 6)
                        newFreq = menuFrequencies[5];
                    break;
                case SIMCONNECT_TEXT_RESULT.MENU_SELECT_7:
                    if (menuFrequencies.Count >= 7)
                        newFreq = menuFrequencies[6];
                    break;
                case SIMCONNECT_TEXT_RESULT.MENU_SELECT_8:
                    if (menuFrequencies.Count >= 8)
                        newFreq = menuFrequencies[7];
                    break;
                case SIMCONNECT_TEXT_RESULT.MENU_SELECT_9:
                    if (menuFrequencies.Count >= 9)
                        newFreq = menuFrequencies[8];
                    break;
                // The tenth slot is "Next" only when FrequencySelectionMenu padded the page.
                // Otherwise, with fewer entries, it is only a flag and no frequency is set.
                case SIMCONNECT_TEXT_RESULT.MENU_SELECT_10:
                    reopenMenu = true;
                    break;
            }
            // Zero means nothing was picked: either the "Next" entry, or a slot number past the
            // end of menuFrequencies. The radio is then left as it is.
            if (newFreq != 0)
            {
                // Frequencies are stored in MHz with three decimals. Times 100 gives 12345 from
                // 123.450, and the BCD form 0x12345 is what COM_RADIO_SET takes. The leading 1 and
                // the last digit are dropped by the shift, so the third decimal is lost.
                newFreq = newFreq * 100; // because it is bcd encoded shifted by 2
                // Convert.ToUInt32 rounds to the nearest integer, so floating point error such as
                // 12344.999... still gives 12345 rather than being cut down to 12344.
                simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.COM_RADIO_SET, Dec2Bcd(Convert.ToUInt32(newFreq)), NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.DEFAULT);
            }
        }

        private uint Dec2Bcd(UInt32 DecNum)
        {
            return HornerScheme(DecNum, 10, 16);
        }

        /// <summary>
        /// Builds the result digit by digit: each decimal digit of Num is placed in its own 4-bit
        /// nibble because every quotient level is multiplied by Factor (16) instead of Divider
        /// (10). Example: 12345 becomes 0x12345. Recursion stops when both quotient and remainder
        /// are zero, so an input of 0 returns 0.
        /// </summary>
        private uint HornerScheme(UInt32 Num, UInt32 Divider, UInt32 Factor)
        {
            UInt32 Remainder = 0;
            UInt32 Quotient = 0;
            UInt32 Result = 0;

            Remainder = Num % Divider;
            Quotient = Num / Divider;

            if ((Quotient != 0) || (Remainder != 0))
            {
                Result = Result + HornerScheme(Quotient, Divider, Factor) * Factor + Remainder;
            }
            return Result;
        }


        /// <summary>
        /// The main data loop. Every data reply on a single object arrives here and goes on by
        /// its request id: the user aircraft per frame and per second, the user aircraft's title
        /// and files, objects the simulator added, and the per-object polls of the AI aircraft.
        /// </summary>
        private void simconnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            uint rid = data.dwRequestID;
            try
            {
                if (rid == (uint)DATA_REQUESTS.USER_DATA_LOOP)
                {
                    UserDataLoop((acPositionStruct)data.dwData[0]);
                }
                else if (rid == (uint)DATA_REQUESTS.ONE_SECOND_LOOP)
                {
                    oneSecStruct = (acPositionStruct)data.dwData[0];
                    OneSecondLoop();
                }
                else if (rid == (uint)DATA_REQUESTS.CHANGE_VIEW_LOOP)
                {
                    ChangeViewLoop();
                }
                else if (rid == (uint)DATA_REQUESTS.REQUEST_TIME)
                {
                    simTime = (timeStruct)data.dwData[0];
                }
                else if (rid == (uint)DATA_REQUESTS.REQUEST_AC_DATA)
                {
                    ReadUserAircraft((acStruct)data.dwData[0]);
                }
                else if (rid == (uint)DATA_REQUESTS.REQUEST_OBJECT_CHECK)
                {
                    CheckAddedObject(data.dwObjectID, (checkObjectStruct)data.dwData[0]);
                }
                else if (rid == (uint)DATA_REQUESTS.GET_ENGINE_POS)
                {
                    PlaceEngineEffect(data.dwObjectID, (enginePositionStruct)data.dwData[0]);
                }
                else if (createdObjectRequests.Contains(rid))
                {
                    CreatedObjectData(data);
                }
                else if (data.dwDefineID == (uint)DEFINITIONS.AI_DATASTRUCT &&
                    ((rid >= (uint)DATA_REQUESTS.NATIVE_AI_DATA_BASE && rid <= (uint)DATA_REQUESTS.NATIVE_AI_DATA_END) ||
                     (rid >= (uint)DATA_REQUESTS.OFFLINE_AI_DATA_BASE && rid <= (uint)DATA_REQUESTS.OFFLINE_AI_DATA_END) ||
                     (rid >= (uint)DATA_REQUESTS.FSX_HELO_DATA_BASE && rid <= (uint)DATA_REQUESTS.FSX_HELO_DATA_END)))
                {
                    UpdateAiAircraft(data.dwObjectID, (aiDataStruct)data.dwData[0]);
                    // the helicopters this client flies itself move on with each frame
                    if (rid >= (uint)DATA_REQUESTS.FSX_HELO_DATA_BASE && rid <= (uint)DATA_REQUESTS.FSX_HELO_DATA_END && aiHandler != null)
                    {
                        aiHandler.FlyFsxHelo(aiHandler.getAiAircraft(data.dwObjectID));
                    }
                }
            }
            catch (Exception ex)
            {
                profile.logIt("simconnect_OnRecvSimobjectData " + rid + ": " + ex.Message);
                profile.logIt(ex.StackTrace);
            }
        }

        /// <summary>
        /// Per visual frame: the user aircraft's position.
        /// </summary>
        private void UserDataLoop(acPositionStruct v)
        {
            userPositionStr = v;
            GeoLocation pos = new GeoLocation(v.latitude, v.longitude, v.altitude);
            pos.AltAGL = v.altAGL;
            pos.Heading = GeoCalc.RadiansToDegrees(v.heading);
            pos.GroundSpeed = v.speed;
            pos.AirSpeed = v.ias;
            pos.VerticalSpeed = v.vs * 60;
            pos.OnGround = (uint)v.onGround;
            userPosition = pos;
            globalWindDirection = v.windDir;
        }

        /// <summary>
        /// Per second: the user position goes to the data client, a complete batch of flights
        /// from it is taken into the aircraft (aged first, obsolete ones removed after), one
        /// ready aircraft at a time gets its flight details on a background worker, and the
        /// counters are shown.
        /// </summary>
        private void OneSecondLoop()
        {
            if (myOnlineClient != null)
            {
                _userPosition.Enqueue(userPosition.clone());
            }
            WeatherTimeLoop();
            if (aiHandler == null)
            {
                return;
            }
            AiViewLoop();
            // The client fills _aircraftList with a whole batch before it sets the signal.
            if (_signal.WaitOne(0))
            {
                // the airports the simulator holds around the user, for IsAirportInCache
                simconnect.RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE.AIRPORT, DATA_REQUESTS.REQUEST_AIRPORT_LIST);
                PrepareForUpdate();
                int count = 0;
                OnlineAircraft ola;
                while (_aircraftList.TryDequeue(out ola))
                {
                    count++;
                    // one flight that fails must not cost the rest of the batch
                    try
                    {
                        UpdateFromFeed(ola);
                    }
                    catch (Exception ex)
                    {
                        profile.logIt("UpdateFromFeed " + ola.icao24 + ": " + ex.Message);
                    }
                }
                numAircraft = count;
                RemoveObsolete();
            }
            OfflineTrafficLoop();
            if (!backgroundWorkerRunning && NumReady() > 0 && myOnlineClient != null)
            {
                foreach (AiAircraft ac in createAiBuffer.Values)
                {
                    if (ac.requestCreate)
                    {
                        ac.requestCreate = false;
                        ac.liveryRequested = true;
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
                        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
                        myBackWorkers.Add(worker);
                        lbnumbw.Text = myBackWorkers.Count.ToString();
                        backgroundWorkerRunning = true;
                        worker.RunWorkerAsync(new OnlineTypeWorkerObject() { onlineClient = myOnlineClient, createAc = ac });
                        break;
                    }
                }
            }
            labelTotalFlights.Text = aiHandler.ActiveAircraft.ToString();
            labelAllFlights.Text = numAircraft.ToString();
            lbMyFlightData.Text = capturedAircraft == null ? "" : capturedAircraft.callsign + " " + (capturedAircraft.airline != null ? capturedAircraft.airline.Name : "") + " " + capturedAircraft.fromICAO + "-" + capturedAircraft.toICAO;
            GeLiveLoop();
        }

        /// <summary>
        /// One flight of the feed. A created aircraft takes the report as its next waypoint. A
        /// new one waits in createAiBuffer until AddWaypoint finds it ready (live mode) or at once
        /// (the modes that fly a plan), then requestCreate hands it to the background worker.
        /// Removed and deleted flights stay out.
        /// </summary>
        private void UpdateFromFeed(OnlineAircraft ola)
        {
            if (ola.icao24 == null || ola.position == null || removedAi.Contains(ola.icao24) || deletedAi.Contains(ola.icao24))
            {
                return;
            }
            AiAircraft ac = aiHandler.getAiAircraft(ola.icao24);
            if (ac != null)
            {
                if (ac.RefreshData(ola) == 1 && ac.mode == OPERATION_MODE.SIMAI)
                {
                    aiHandler.UpdateFlightPlan(ac, true);
                }
                ac.AddWaypoint(ola, FeedAirportMap(ac, ola));
                return;
            }
            if (!createAiBuffer.TryGetValue(ola.icao24, out ac))
            {
                ac = aiHandler.GetNewAiAircraft((int)profile.mode, ola.position.clone(), ola.callsign, ola.icao24, ola.type,
                    profile.GetAirlineForFlight(ola.callsign), ola.flightnumber, ola.tailnumber);
                if (ac == null)
                {
                    return;
                }
                ac.InitFlightData(ola);
                createAiBuffer.Add(ola.icao24, ac);
            }
            if (!ac.requestCreate && !ac.liveryRequested)
            {
                if (ac.AddWaypoint(ola, FeedAirportMap(ac, ola)) || profile.mode != OPERATION_MODE.LIVE)
                {
                    ac.requestCreate = true;
                }
            }
        }

        /// <summary>
        /// The departure airport's map for a flight reported on the ground (its taxi route is
        /// built on it), else null.
        /// </summary>
        private Database.Map FeedAirportMap(AiAircraft ac, OnlineAircraft ola)
        {
            if (ola.position.OnGround == 1 && ac.fromICAO != null)
            {
                return GetAirportMap(ac.fromICAO);
            }
            return null;
        }

        /// <summary>
        /// The poll of one AI aircraft: its simulator position, its grid row, and in live mode
        /// the waypoints the feed brought since the last poll.
        /// </summary>
        private void UpdateAiAircraft(uint objectId, aiDataStruct v)
        {
            AiAircraft ac = aiHandler == null ? null : aiHandler.getAiAircraft(objectId);
            if (ac == null)
            {
                return;
            }
            GeoLocation loc = new GeoLocation(v.latitude, v.longitude, v.altitude);
            loc.AltAGL = v.altAGL;
            loc.Heading = GeoCalc.RadiansToDegrees(v.heading);
            loc.GroundSpeed = v.groundSpeed;
            loc.AirSpeed = v.ias;
            loc.VerticalSpeed = v.vs * 60;
            loc.OnGround = (uint)v.isOnGround;
            ac.currentLoc = loc;
            ac.aiTrafficState = v.trafficState;
            // the engines the exhaust effects are placed behind
            ac.engineType = v.engineType;
            ac.numberOfEngines = v.numberOfEngs;
            if (profile.ShowEngineExhaust)
            {
                ac.AttachEngineEffects(simconnect);
            }
            if (ac.mode == OPERATION_MODE.LIVE && ac.newData && ac.trafficState != TRAFFICSTATE.PARKED)
            {
                ac.newData = false;
                if (ac.trafficState == TRAFFICSTATE.TAKEOFF_ROLL)
                {
                    aiHandler.SendWaypointListToPlane(ac);
                }
                else if (ac.trafficState != TRAFFICSTATE.PUSHBACK_START)
                {
                    aiHandler.SendWaypointsToPlane(ac);
                }
            }
            ac.addToView(dataGridView1, userPosition, loc, 'L');
            aiHandler.CheckHybridSwitch(ac);
        }

        /// <summary>
        /// The user aircraft's title and engine state, its aircraft.cfg and the simulator's
        /// cameras.cfg with the view categories the AI view steps through.
        /// </summary>
        private void ReadUserAircraft(acStruct v)
        {
            aircraftName = v;
            restoreCombustion.throttle_1 = v.throttle_1;
            restoreCombustion.throttle_2 = v.throttle_2;
            restoreCombustion.throttle_3 = v.throttle_3;
            restoreCombustion.throttle_4 = v.throttle_4;
            restoreCombustion.mixture_1 = v.mixture_1;
            restoreCombustion.mixture_2 = v.mixture_2;
            restoreCombustion.mixture_3 = v.mixture_3;
            restoreCombustion.mixture_4 = v.mixture_4;
            restoreCombustion.combustion_1 = v.combustion_1;
            restoreCombustion.combustion_2 = v.combustion_2;
            restoreCombustion.combustion_3 = v.combustion_3;
            restoreCombustion.combustion_4 = v.combustion_4;
            restoreElevator.elevatorPosition = v.elevatorPosition;
            try
            {
                string air = airFile;
                // The simulator may name the .air file relative to its own folder.
                if (air != null && !Path.IsPathRooted(air) && !string.IsNullOrEmpty(profile.SimObjectsDir))
                {
                    air = Path.Combine(Path.GetDirectoryName(profile.SimObjectsDir.TrimEnd('\\', '/')), air);
                }
                string aircraftCfg = air == null ? null : Path.Combine(Path.GetDirectoryName(air), "aircraft.cfg");
                if (aircraftCfg != null && File.Exists(aircraftCfg))
                {
                    selectedAircraftCfg = new AircraftCfg(aircraftCfg);
                    selectedCamerasCfg = new CamerasCfg(aircraftCfg);
                }
                camerasCfgFileName = SimCamerasCfgPath();
                if (File.Exists(camerasCfgFileName))
                {
                    categories = new CamerasCfg(camerasCfgFileName).categories;
                }
            }
            catch (Exception ex)
            {
                profile.logIt("aircraft files of " + airFile + ": " + ex.Message);
            }
            profile.logIt("user aircraft <" + v.title + "> " + airFile + ", " + categories.Count + " view categories in " + camerasCfgFileName);
            aircraftInitialized = true;
        }

        /// <summary>
        /// An object the simulator added. With RemoveDefault, aircraft that this program did not
        /// create (the simulator's own traffic) are removed again.
        /// </summary>
        private void CheckAddedObject(uint objectId, checkObjectStruct v)
        {
            if (!profile.RemoveDefault || v.isUserSim == 1 || aiHandler == null)
            {
                return;
            }
            if (!v.category.Equals("Airplane", StringComparison.OrdinalIgnoreCase) && !v.category.Equals("Helicopter", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            if (aiHandler.getAiAircraft(objectId) != null || staticAIObjectIds.Contains(objectId) || GetDataPool.ContainsKey(objectId))
            {
                return;
            }
            // Own aircraft whose id is not bound yet, and chasers, carry the titles of pending
            // creates.
            foreach (AiAircraft ac in createSimObjectFIFO)
            {
                if (v.title.Equals(ac.title))
                {
                    return;
                }
            }
            foreach (AiAircraft ac in aiHandler.liveAI.Concat(aiHandler.offlineTraffic))
            {
                if (ac.chaserObjectId == objectId)
                {
                    return;
                }
            }
            if (CreateAiChaserFiFo.Count > 0)
            {
                return;
            }
            if (Definitions.logRemoves)
            {
                profile.logIt("remove default AI " + objectId + " " + v.title);
            }
            simconnect.AIRemoveObject(objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            viewableAIObjectIds.Remove(objectId);
        }

        private void ShowInfoText( AiAircraft selectedAc )
        {            
            // The '\0' ends the string for SimConnect. The text scrolls for 10 seconds.
            infoText.text = "" +
                selectedAc.callsign.ToString() + " " + selectedAc.airline.Name + " " + selectedAc.DisplayedType() +
                " " +
                selectedAc.fromICAO + "-" + selectedAc.toICAO +           
                '\0';
            simconnect.Text(SIMCONNECT_TEXT_TYPE.SCROLL_GREEN, 10, EVENTS.DISPLAY_INFO, infoText);
        }
    }
}
