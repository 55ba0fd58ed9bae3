/*
 * Drives the taxi guide, the runway observer cameras, pushback tugs and helicopter rotors, and
 * small helpers for offline traffic and the time label. The taxi guide button finds nearby
 * airports and opens the input dialog. ShowTaxiRoute then turns a chosen route into lamp positions
 * in lampLocs, and PaintTaxiLine swaps the old lights for new ones. Camera dialog events create,
 * aim and move observers kept in observers. Tugs and rotors are queued in AttachToAiFiFo before
 * their creation request is sent. PublishGaugeData should follow any change to taxiGuideDlg, so
 * the gauge sees whether the dialog is open.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Microsoft.FlightSimulator.SimConnect;

using BellaRia;
using BellaRia.Database;
using System.Data.SQLite;
using BellaRia.RunwayCam;
using BellaRia.OfflineTraffic;

namespace BellaRia
{
    public partial class MainDialog : Form
	{
		/// <summary>
		/// Each freeze flag is cleared before its toggle event is sent, so the flag mirrors the
		/// state that the toggle produces. A toggle is sent only for axes recorded as frozen,
		/// because sending one for an unfrozen axis would freeze it instead.
		/// </summary>
		public void UnFreeze(AiAircraft aic) {
			if (aic.isLatLonFrozen) {
				aic.isLatLonFrozen = false;
				this.simconnect.TransmitClientEvent (aic.objectId, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1,
					NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
			if (aic.isAltFrozen) {
				aic.isAltFrozen = false;
				this.simconnect.TransmitClientEvent (aic.objectId, EVENTS.FREEZE_ALTITUDE_TOGGLE, 1,
					NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
			}
			if (aic.isAttFrozen) {
				aic.isAttFrozen = false;
				this.simconnect.TransmitClientEvent (aic.objectId, EVENTS.FREEZE_ATTITUDE_TOGGLE, 1,
					NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
			}
		}

		/// <summary>
		/// The checkbox state goes straight into the profile; nothing else changes here.
		/// </summary>
		private void cbHeliMil_Click(object sender, EventArgs e)
		{
            this.profile.AddOfflineTraffic = this.cbHeliMil.Checked;
		}

		private void nudMilCount_ValueChanged(object sender, EventArgs e)
		{
			// The NumericUpDown decimal is converted to double and stored unchanged in the
			// profile.
			this.profile.OfflineTrafficPercent = Convert.ToDouble(this.nudMilCount.Value);
		}

		/// <summary>
		/// Tries each request id from CREATE_AI_CHASER_BASE upward and returns the first one that
		/// no offline aircraft holds as chaserCreateRequest. Example: if base and base+1 are held,
		/// it returns base+2. The cost is ids times aircraft.
		/// </summary>
		public DATA_REQUESTS GetFreeAiChaserCreateRequest()
		{
			DATA_REQUESTS retVal = DATA_REQUESTS.CREATE_AI_CHASER_BASE;
			// The bound is inclusive, so CREATE_AI_CHASER_END itself can be handed out; every
			// integer between base and end is treated as an id.
			for (int i = 0; (int)retVal + i <= (int)DATA_REQUESTS.CREATE_AI_CHASER_END; ++i)
			{
				bool isInUse = false;
				foreach (AiAircraft aic in this.aiHandler.offlineTraffic)
				{
					if ((int)aic.chaserCreateRequest == (int)retVal + i)
					{
						isInUse = true;
						break;
					}
				}
				if (!isInUse)
					return (DATA_REQUESTS)((int)retVal + i);
			}
			// Every id in the range is held.
			return DATA_REQUESTS.NO_REQUEST;
		}

		/// <summary>
		/// Same scan over the loop-request range, checking only chaserLoopRequest, so the two pools
		/// are allocated independently.
		/// </summary>
		public DATA_REQUESTS GetFreeAiChaserLoopRequest()
		{
			DATA_REQUESTS retVal = DATA_REQUESTS.AI_CHASER_LOOP_BASE;
			for (int i = 0; (int)retVal + i <= (int)DATA_REQUESTS.AI_CHASER_LOOP_END; ++i)
			{
				bool isInUse = false;
				foreach (AiAircraft aic in this.aiHandler.offlineTraffic)
				{
					if ((int)aic.chaserLoopRequest == (int)retVal + i)
					{
						isInUse = true;
						break;
					}
				}
				if (!isInUse)
					return (DATA_REQUESTS)((int)retVal + i);
			}
			return DATA_REQUESTS.NO_REQUEST;
		}


		/// <summary>
		/// Positive input passes through after clamping. Example: 20000 becomes 16383, and -20000
		/// becomes -16383 before the negative mapping below.
		/// </summary>
		uint EncodeInt(int val)
		{
			if(val > 16383)
				val = 16383;
			if (val < -16383)
				val = -16383;
			if (val >= 0)
				return Convert.ToUInt32(val);
			// Negative values map to their two's-complement bit pattern as an unsigned 32-bit
			// value: 4294967296 + val is 2^32 + val, so -1 gives 4294967295.
			// Input is first clamped to plus or minus 16383.
			return Convert.ToUInt32(4294967296L + val);
		}


		/// <summary>
		/// Damps the new rate only when its sign is opposite to the previous one, scaling it by one
		/// over the distance between the two. Example: rate1 = -100, rate2 = 100 gives wp = 1/200
		/// and 0.5, which Convert.ToInt32 rounds to even, 0. Same signs or a zero return rate2
		/// unchanged.
		/// </summary>
		int DampenRate(int rate1, int rate2)
		{
			if (rate1 < 0 && rate2 > 0)
			{
				double wp = 1D / (rate2 - rate1);
				if (wp > 1)
					wp = 0.15;
				return Convert.ToInt32(rate2 * wp);
			}
			// Mirror case. Example: rate1 = 50, rate2 = -30 gives wp = 1/80 and -0.375, which
			// rounds to 0. The new rate is scaled here too.
			if (rate1 > 0 && rate2 < 0)
			{
				double wp = 1D / (rate1 - rate2);
				if (wp > 1)
					wp = 0.15;
				return Convert.ToInt32(rate2 * wp);
			}
			return rate2;
		}


		/// <summary>
		/// Only the part above 10000 is cut to a fifth. Example: 15000 gives 10000 + 5000 * 0.2 =
		/// 11000. Negative rates are returned unchanged.
		/// </summary>
		int LinearizeRate(int rate)
		{
			if (rate > 10000)
			{
				double linearized = rate - 10000;
				linearized = 10000 + linearized * 0.2;
				return Convert.ToInt32(linearized);
			}
			return rate;
		}

		/// <summary>
		/// Attached to the settings dialogs' FormClosed; closing them triggers nothing further
		/// here.
		/// </summary>
		private void LiveModeSettings_FormClosed(object sender, FormClosedEventArgs e)
		{
        }

		private void SimAiSettings_FormClosed(object sender, FormClosedEventArgs e)
		{
        }

		/// <summary>
		/// ShowDialog blocks until the settings dialog is closed, and it is centred over this form.
		/// </summary>
		private void bLiveSettings_Click(object sender, EventArgs e)
		{
			LiveModeSettings lsg = new LiveModeSettings();
			lsg.FormClosed += new FormClosedEventHandler(LiveModeSettings_FormClosed);
			lsg.StartPosition = FormStartPosition.CenterParent;
			lsg.ShowDialog(this);
		}

		private void bHybridSettings_Click(object sender, EventArgs e)
		{
			HybridModeSettings lsg = new HybridModeSettings();
			lsg.FormClosed += new FormClosedEventHandler(LiveModeSettings_FormClosed);
			lsg.StartPosition = FormStartPosition.CenterParent;
			lsg.ShowDialog(this);
		}

		private void bSimAiSettings_Click(object sender, EventArgs e)
		{
			SimAISettings ssg = new SimAISettings();
			ssg.FormClosed += new FormClosedEventHandler(SimAiSettings_FormClosed);
			ssg.StartPosition = FormStartPosition.CenterParent;
			ssg.ShowDialog(this);
		}

		private void bStaticSettings_Click(object sender, EventArgs e)
		{
			// The dialog result is not read; the dialog's own code applies any choice.
			new ParkingSourceChoice() { StartPosition = FormStartPosition.CenterParent}.ShowDialog(this);
		}

		private void bGASettings_Click(object sender, EventArgs e)
		{
			OfflineTrafficPercentages percentagesDlg = new OfflineTrafficPercentages() { StartPosition = FormStartPosition.CenterParent };
			percentagesDlg.ShowDialog(this);
        }

		private void rbHybridMode_CheckedChanged(object sender, EventArgs e)
		{
			// CheckedChanged also fires when the button is unchecked, and that case is ignored
			// here.
			if(rbHybridMode.Checked)
			{
				profile.mode = OPERATION_MODE.HYBRID;
                // emulate a disconnect /connect, the connect 5 s later
                ReconnectForMode();
            }
        }


		/// <summary>
		/// TryDequeue on the concurrent queue takes at most one aircraft. Only on success is the
		/// profile's model entry for that title reset. On false, returnAc is null.
		/// </summary>
		public bool DequeueCreatedAc(out AiAircraft returnAc)
		{
			if (createSimObjectFIFO.TryDequeue(out returnAc))
			{
				profile.ResetModel(returnAc.title);
				return true;
			}
			return false;
		}




		/// <summary>
		/// Nothing is added while no user position is known.
		/// </summary>
		public void AppendCurrentRoute()
        {
            if (userPosition != null)
                this.currentRoute.Add(userPosition.clone());
        }


		/// <summary>
		/// There are three outcomes. With exactly one airport in range, the input dialog opens at
		/// once. With several, a selection window appears, whose selection creates the dialog and
		/// whose closing shows it. With none, nothing happens.
		/// </summary>
		private void bTaxiGuide_Click(object sender, EventArgs e)
		{
            List<string> values = this.profile.rwDB.GetAirportsInRange(userPosition, 2.0);
            if(values.Count == 1)
			{
				this.taxiGuideDlg = new TaxiGuide.InputDialog(userPosition, values[0], startInpDlgMinimized);
                // taxiGuideDlg is already set, so the published dialogOpen flag is 1.
                Instance.PublishGaugeData();
				// The minimized start is used once; later dialogs open normal.
				startInpDlgMinimized = false;
				this.taxiGuideDlg.FormClosing += new FormClosingEventHandler(InpDlg_FormClosing);
				this.taxiGuideDlg.StartPosition = FormStartPosition.CenterParent;
				this.taxiGuideDlg.Show();
			}
			else if (values.Count > 0)
			{
				TaxiGuide.AirportSelection tals = new TaxiGuide.AirportSelection(values) { StartPosition = FormStartPosition.CenterParent };
				tals.OnItemSelected += new TaxiGuide.AirportSelection.SelectionDelegate(Tals_OnItemSelected);
				tals.FormClosed += new FormClosedEventHandler(Tals_FormClosed);
				tals.Show();
			}
		}

		/// <summary>
		/// Shows the dialog created by Tals_OnItemSelected. It does nothing if no dialog exists
		/// when the selection window closes.
		/// </summary>
		private void Tals_FormClosed(object sender, FormClosedEventArgs e)
		{
			if(this.taxiGuideDlg != null)
			{
				Instance.PublishGaugeData();
				startInpDlgMinimized = false;
				this.taxiGuideDlg.FormClosing += new FormClosingEventHandler(InpDlg_FormClosing);
				this.taxiGuideDlg.StartPosition = FormStartPosition.CenterParent;
				this.taxiGuideDlg.Show();
			}
		}

		/// <summary>
		/// The dialog is only constructed here; Tals_FormClosed shows it.
		/// </summary>
		private void Tals_OnItemSelected(string _args)
		{
			this.taxiGuideDlg = new TaxiGuide.InputDialog(userPosition, _args, startInpDlgMinimized);
		}

		/// <summary>
		/// Removes every taxi light and empties the id list. taxiGuideDlg is cleared before
		/// publishing, so the gauge reads dialogOpen 0.
		/// </summary>
		private void InpDlg_FormClosing(object sender, FormClosingEventArgs e)
		{
            foreach (uint taxilightId in this.taxilightIds)
            {
                this.simconnect.AIRemoveObject(taxilightId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            }
			this.taxilightIds.Clear();

            this.taxiGuideDlg = null;
			Instance.PublishGaugeData();
		}


		/// <summary>
		/// Builds lampLocs from an edge list. Before each edge after the first, a shortest path
		/// bridges from the previous edge's connected node to this edge's source node, and then the
		/// edge's own lamps follow. The lights are only drawn at the end, by PaintTaxiLine.
		/// </summary>
		internal void ShowTaxiRoute(Map airport, List<Edge> edges)
		{
			Edge last = null;
			this.lampLocs.Clear();

            foreach (Edge e in edges)
			{
				if(last != null)
				{
					// The search state is reset before new start and end nodes are set for each
					// bridge.
					airport.Reset(false);
					airport.EndNode = last.ConnectedNode;
					airport.StartNode = e.SourceNode;

					List<GeoLocation> points = taxiRoutSearcher.GetShortestPath(airport);
					points.Reverse();

					// With fill-in, each path point except the last is added, followed by its fill
					// lamps. Paths with fewer than two points go to the else branch whole.
					if (profile.FillInTaxilights && points.Count >= 2)
					{
						GeoLocation last2 = points[0];
						for (int i = 1; i < points.Count; ++i)
						{
                            this.lampLocs.Add(last2);

                            // Convert.ToInt32 rounds to nearest, so 680 ft with FillInDistance 65
                            // gives 10.46 and then 10.
                            double distTotal = GeoCalc.distanceFeet(last2, points[i]);
							double degBearing = GeoCalc.degreeBearing(last2, points[i]);
							// Example: a 650 ft leg with FillInDistance 65 gives 10, so up to 9
							// fill lamps are added, each FillInDistance (converted to NM) apart.
							int fillInLamps = Convert.ToInt32(distTotal / profile.FillInDistance);
							GeoLocation fill = last2.clone();

							for (int j = 0; j < fillInLamps - 1; ++j)
							{
								// Stops placing fills once the next point is closer than
								// FillInDistance.
								if (GeoCalc.distanceFeet(fill, points[i]) >= profile.FillInDistance)
								{
									fill = GeoCalc.FindPointAtDistanceFrom(fill, degBearing, profile.FillInDistance / Definitions.NmInFeet);
									this.lampLocs.Add(fill.clone());
                                }
							}
							last2 = points[i].clone();
						}
					}
					else
						this.lampLocs.AddRange(points);
				}

				this.lampLocs.AddRange(GetLampsForEdge(e));
				last = e;
			}

			// A final edge of Type 3 records its connected node's point in myGate.
			if (last != null && last.Type == 3)
				myGate = last.ConnectedNode.Point.clone();

			PaintTaxiLine();
		}


		/// <summary>
		/// Removes every previously created light and clears their ids, then sends one
		/// TAXILIGHT_CREATE request per lamp location. The ids of the new lights are not collected
		/// here.
		/// </summary>
		private void PaintTaxiLine()
		{
			foreach(uint taxilightId in this.taxilightIds)
			{
				this.simconnect.AIRemoveObject(taxilightId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
            }

			this.taxilightIds.Clear();
			
			foreach(GeoLocation loc in this.lampLocs)
			{
				SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION();

				position.Latitude = loc.Latitude;
				position.Longitude = loc.Longitude;
				position.Altitude = 20000.0D;	//Default start-altitude
				position.OnGround = 1;			// set aircraft on ground

				this.simconnect.AICreateSimulatedObject(profile.TaxilightModel, position, DATA_REQUESTS.TAXILIGHT_CREATE);
            }
		}


		/// <summary>
		/// Returns the source point, the fill lamps if both ends exist and fill-in is on, then the
		/// connected point. Example: a 200 ft edge with FillInDistance 65 gives 3, so two fills at
		/// 65 and 130 ft. With no nodes, the list is empty.
		/// </summary>
		private List<GeoLocation> GetLampsForEdge(Edge loc)
		{
			List<GeoLocation> retVal = new List<GeoLocation>();
			if(loc.SourceNode != null)
				retVal.Add(loc.SourceNode.Point.clone());
			if (loc.ConnectedNode != null)
			{
				if (loc.SourceNode != null && profile.FillInTaxilights)
				{
					double distTotal = GeoCalc.distanceFeet(loc.SourceNode.Point, loc.ConnectedNode.Point);
					double degBearing = GeoCalc.degreeBearing(loc.SourceNode.Point, loc.ConnectedNode.Point);

					int fillInLamps = Convert.ToInt32(distTotal / profile.FillInDistance);
					GeoLocation fill = loc.SourceNode.Point.clone();

					for (int i = 0; i < fillInLamps - 1; ++i)
					{
						if (GeoCalc.distanceFeet(fill, loc.ConnectedNode.Point) >= profile.FillInDistance)
						{
							fill = GeoCalc.FindPointAtDistanceFrom(fill, degBearing, profile.FillInDistance / Definitions.NmInFeet);
							retVal.Add(fill.clone());
						}
					}
				}
				retVal.Add(loc.ConnectedNode.Point.clone());
			}
			return retVal;
		}


		/// <summary>
		/// Copies the gauge port, lamp model index and dialog-open flag into cdaGaugeData and
		/// writes them to the GAUGE_DATA client data area.
		/// </summary>
		public void PublishGaugeData()
		{
			this.cdaGaugeData.socketport = this.profile.GaugeServerPort;
			this.cdaGaugeData.lamptype = this.profile.TaxilightModelIndex;
			this.cdaGaugeData.dialogOpen = (this.taxiGuideDlg == null ? 0 : 1);

			this.simconnect.SetClientData(CLIENT_DATA_ID.GAUGE_DATA, DEFINITIONS.CLIENT_GAUGE_DATA,
                SIMCONNECT_CLIENT_DATA_SET_FLAG.DEFAULT, 0, this.cdaGaugeData);
		}


		public void ReloadAircraft()
		{
            // Sent to the user object with data 0.
            this.simconnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, EVENTS.RELOAD_USER_AIRCRAFT,
                0, NOTIFICATION_GROUPS.GROUP_SYSTEMS, SIMCONNECT_EVENT_FLAG.DEFAULT);
        }


		private void bEnableAiView_Click(object sender, EventArgs e)
		{
			// Disconnects first, then adjusts the camera configuration; sender and args are passed
			// as null.
			buttonDisconnect_Click(null, null);

            AdjustCamerasCfg();
        }


		/// <summary>
		/// Draws random four-digit flight numbers until the prefix plus number matches no offline
		/// traffic callsign. After 10000 draws the last one is kept even if taken. A null prefix
		/// concatenates as empty.
		/// </summary>
		private void SetOfflineCallsign(string prefix, AiAircraft offlineAc)
		{
			bool unused = false;
			string csign = prefix == null ? "" : prefix;
			// This first draw is replaced inside the loop, which always runs at least once.
			int fltnr = rnd.Next(10000);
			for (int tries = 0; !unused && tries < 10000; tries++)
			{
				fltnr = rnd.Next(10000);
				csign = prefix + Definitions.make4Digits(fltnr);
				unused = true;
				foreach (AiAircraft aic in aiHandler.offlineTraffic)
				{
					if (aic.callsign.Equals(csign))
					{
						unused = false;
						break;
					}
				}
			}
			// The flight number is plain integer text, so 42 becomes "42", while the callsign uses
			// make4Digits.
			offlineAc.flightnumber = "" + fltnr;
			offlineAc.callsign = csign;
		}

		private void bRunwayCameras_Click(object sender, EventArgs e)
        {
            // Each of the six dialog events is routed to a handler below, and the dialog is modal.
            RunwayCameras dlg = new RunwayCameras(this.observers) { StartPosition = FormStartPosition.CenterParent };
            dlg.OnCreateObservers += new RunwayCameras.CreateObsDelegate(Dlg_OnCreateObservers);
            dlg.OnObsFovChange += new RunwayCameras.ObsFovDelegate(Dlg_OnObsFovChange);
            dlg.OnObsPositionChange += new RunwayCameras.ObsPositionDelegate(Dlg_OnObsPositionChange);
            dlg.OnResetObsTracking += new RunwayCameras.ResetObsTracking(Dlg_OnResetObsTracking);
            dlg.OnObsSelected += new RunwayCameras.ObsSelected(Dlg_OnObsSelected);
            dlg.OnOffsetObsTracking += new RunwayCameras.OffsetObsTracking(Dlg_OnOffsetObsTracking);
            dlg.ShowDialog(this);
        }

        /// <summary>
        /// Without a tracker, this only requests one and returns. Otherwise, each observer aimed at
        /// the user is re-aimed at the tracker, and observers on other targets keep them.
        /// </summary>
        private void Dlg_OnOffsetObsTracking()
        {
            if(this.attachedTrackerid == 0)
            {
                this.AttachObserverTracker();
                return;
            }
            foreach (Observer obs in this.observers)
            {
                if (obs.targetId == SimConnect.SIMCONNECT_OBJECT_ID_USER)
                {
                    obs.targetId = attachedTrackerid;
                    this.SetObserverTrack(obs);
                }
            }
        }

        /// <summary>
        /// The selected camera takes the main view, and it follows the AI aircraft the view is
        /// switched to (SwitchToAiView).
        /// </summary>
        private void Dlg_OnObsSelected(Observer _args)
        {
            this.trackingObserver = _args;
            if (this.simconnect != null)
                this.simconnect.ChangeView(_args.szName);
        }

        /// <summary>
        /// Points every observer back at the user aircraft.
        /// </summary>
        private void Dlg_OnResetObsTracking()
        {
            foreach (Observer obs in this.observers)
            {
                obs.targetId = SimConnect.SIMCONNECT_OBJECT_ID_USER;
                this.SetObserverTrack(obs);
            }

        }

        /// <summary>
        /// Moves the simulator observer to the position ObserverPosition computes for it.
        /// </summary>
        private void Dlg_OnObsPositionChange(Observer _args)
        {
            if (this.simconnect != null)
                this.simconnect.ObserverSetPosition(_args.szName, this.ObserverPosition(_args));
        }

        /// <summary>
        /// The vertical field is the horizontal one times vAspect over hAspect. Example: 60 at 16:9
        /// gives 33.75.
        /// </summary>
        private void Dlg_OnObsFovChange(Observer _args)
        {
            if (this.simconnect != null)
                this.simconnect.ObserverSetFieldOfView(_args.szName, (float)_args.foV, (float)(_args.foV * _args.vAspect / _args.hAspect));
        }

        /// <summary>
        /// Observer names act as keys, so candidates whose name already exists are skipped. A
        /// repeated name in _args is skipped after its first creation. If simconnect is null,
        /// nothing is added, so a later call tries again.
        /// </summary>
        private void Dlg_OnCreateObservers(List<Observer> _args)
        {
			foreach(Observer candidateObs in _args)
			{
				bool doCreate = true;
				foreach(Observer obs in this.observers)
				{
					if (obs.szName.Equals(candidateObs.szName))
					{
						doCreate = false;
						break;
					}
				}
				if (doCreate)
				{
					candidateObs.targetId = SimConnect.SIMCONNECT_OBJECT_ID_USER;
					this.CreateObserver(candidateObs);
                }
			}
               
        }

        /// <summary>
        /// Creates the observer in the simulator, lists it in observers and aims it at its target.
        /// </summary>
        private void CreateObserver(Observer obs)
        {
			if (this.simconnect == null)
				return;
			this.SimConnectCreateObserver(obs);
			// This guard keeps a re-created observer from being listed twice.
			if (!this.observers.Contains(obs))
				this.observers.Add(obs);
			this.SetObserverTrack(obs);
        }


        /// <summary>
        /// Puts the ground asset camera on the object attached to the followed AI aircraft (its
        /// tug), looking at the aircraft.
        /// </summary>
        private void CreateGroundAssetObserver()
        {
			if (this.simconnect == null)
				return;
			if (this.followedAi == null || this.followedAi.attachedObjectId == 0)
				return;
			// The ground asset observer is created once, at the user position. Later calls only
			// reattach and retarget it.
			if (this.groundAssetObserver == null)
			{
				this.groundAssetObserver = new Observer(Definitions.GROUND_ASSET_OBSERVER, this.userPosition.clone());
				this.SimConnectCreateObserver(this.groundAssetObserver);
			}
			this.groundAssetObserver.attachedToId = this.followedAi.attachedObjectId;
			this.groundAssetObserver.targetId = this.followedAi.objectId;
			// 3 m above the object's centre
			this.simconnect.ObserverAttachToEntityOn(this.groundAssetObserver.szName, this.groundAssetObserver.attachedToId, new SIMCONNECT_DATA_XYZ() { x = 0, y = 3, z = 0 });
			this.SetObserverTrack(this.groundAssetObserver);
		}


        /// <summary>
        /// TELLURIAN regime with RotateOnTarget set, so the camera turns toward whatever
        /// SetObserverTrack aims it at. Its heading starts from ownLoc and its vertical field is
        /// derived as in Dlg_OnObsFovChange.
        /// </summary>
        private void SimConnectCreateObserver(Observer obs)
        {
			SIMCONNECT_DATA_OBSERVER data = new SIMCONNECT_DATA_OBSERVER();
			data.Position = this.ObserverPosition(obs);
			data.Rotation = new SIMCONNECT_DATA_PBH() { Pitch = 0, Bank = 0, Heading = (float)obs.ownLoc.Heading };
			data.Regime = (uint)SIMCONNECT_OBSERVER_REGIME.TELLURIAN;
			data.RotateOnTarget = true;
			data.FocusFixed = false;
			data.FocalLength = 50;
			data.FieldOfViewH = (float)obs.foV;
			data.FieldOfViewV = (float)(obs.foV * obs.vAspect / obs.hAspect);
			// the dialog's steps: 10 ft, 1 degree
			data.LinearStep = (float)(10 * Definitions.FeetInMeters);
			data.AngularStep = 1;
			this.simconnect.CreateObserver(obs.szName, data);
        }


		private void SetObserverTrack(Observer obs)
        {
			if (this.simconnect == null)
				return;
			// The observer follows the object id in targetId.
			this.simconnect.ObserverTrackEntityOn(obs.szName, obs.targetId);
        }


        /// <summary>
        /// Removes every pad object and resets each pad's id and flag, so it can be created again,
        /// before emptying the list.
        /// </summary>
        public void ClearAllPads()
        {
            foreach (VirtualHelipad vhp in this.activePadObjects)
            {
				this.simconnect.AIRemoveObject(vhp.objectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
				vhp.objectId = 0;
				vhp.padObjectCreated = false;
			}
            this.activePadObjects.Clear();
        }


        /// <summary>
        /// Puts the rotor object on a helicopter standing on its pad, shifted and pitched by the
        /// model's rotor shifts; its id arrives as ATTACH_AI_OBJECT (attachedObjectId).
        /// </summary>
        void AttachRotor(AiAircraft helo)
        {
			if (this.simconnect == null)
				return;
			// The altitude comes from the departure gate, else the arrival gate, else 0.
			Node pad = helo.departureGate ?? helo.arrivalGate;
			GeoLocation loc = new GeoLocation(helo.startLocation.Latitude, helo.startLocation.Longitude, pad == null ? 0 : pad.Point.Altitude);
			// The aircraft is queued before the request, so the queue order follows the order of
			// ATTACH_AI_OBJECT requests.
			this.AttachToAiFiFo.Add(helo);
			this.simconnect.AICreateSimulatedObject(RotorModel,
				AddRotorDlg.RotorPosition(loc, helo.startLocation.Heading, helo.shiftX, helo.shiftY, helo.shiftZ, helo.shiftPitch),
				DATA_REQUESTS.ATTACH_AI_OBJECT);
	    }


		void AttachAiTracker(AiAircraft acft)
		{
			if (this.simconnect == null)
				return;
		}


		void AttachTug(AiAircraft airliner)
		{
			Map current = GetAirportMap(airliner.fromICAO);

			if (current == null || simconnect == null || !profile.ShowPushbackTug || airliner.attachedObjectId != 0)
            {
				airliner.attachedObjectId= 0;
				return;
            }
			// the tug stands at the nose, facing the aircraft; its id arrives as ATTACH_AI_OBJECT
			GeoLocation loc = airliner.currentLoc ?? airliner.departureGate.Point;
			double heading = airliner.currentLoc != null ? airliner.currentLoc.Heading : airliner.departureGate.Point.Heading;
			GeoLocation nose = GeoCalc.FindPointAtDistanceFrom(loc, heading, TugDistanceFeet / Definitions.NmInFeet);
			SIMCONNECT_DATA_INITPOSITION pos = new SIMCONNECT_DATA_INITPOSITION();
			pos.Latitude = nose.Latitude;
			pos.Longitude = nose.Longitude;
			pos.Altitude = 20000;
			// Faces the aircraft. Example: heading 90 gives 270, and 270 gives 90.
			pos.Heading = (heading + 180) % 360;
			pos.OnGround = 1;
			this.AttachToAiFiFo.Add(airliner);
			this.simconnect.AICreateSimulatedObject(current.tugmodel, pos, DATA_REQUESTS.ATTACH_AI_OBJECT);
        }


        /// <summary>
        /// Keeps the tug at the nose of the aircraft as it turns during the pushback.
        /// </summary>
        void TurnTug(AiAircraft airliner)
        {
			if (airliner == null ||  this.simconnect == null)
				return;
			if (airliner.attachedObjectId == 0 || airliner.currentLoc == null)
				return;
			double heading = airliner.currentLoc.Heading;
			GeoLocation nose = GeoCalc.FindPointAtDistanceFrom(airliner.currentLoc, heading, TugDistanceFeet / Definitions.NmInFeet);
			repositionStruct repos = new repositionStruct();
			repos.latitude = nose.Latitude;
			repos.longitude = nose.Longitude;
			repos.altitude = airliner.currentLoc.Altitude;
			// Unlike the creation position, the reposition struct takes the heading in radians.
			repos.heading = GeoCalc.DegreesToRadians((heading + 180) % 360);
			repos.onGround = 1;
			this.simconnect.SetDataOnSimObject(DEFINITIONS.REPOSITION_STRUCT, airliner.attachedObjectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, repos);
        }


        /// <summary>
        /// Places the tracker 200 ft ahead of the user aircraft; its id arrives as
        /// ATTACH_TRACKER_OBJECT, and the observers aimed at the user then aim at it.
        /// </summary>
        public void AttachObserverTracker()
        {
			if (simconnect == null)
				return;
			GeoLocation ahead = GeoCalc.FindPointAtDistanceFrom(userPosition, userPosition.Heading, 200D / Definitions.NmInFeet);
			SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION();
			position.Latitude = ahead.Latitude;
			position.Longitude = ahead.Longitude;
			position.Altitude = 20000.0D;
			position.Heading = userPosition.Heading;
			position.OnGround = 1;
			// The tracker uses the taxi light model.
			simconnect.AICreateSimulatedObject(profile.TaxilightModel, position, DATA_REQUESTS.ATTACH_TRACKER_OBJECT);
        }


        void ReleaseTug(AiAircraft aircraft)
        {
            if (aircraft.attachedObjectId == 0)
                return;
			// the tug leaves with the end of the pushback
			if (this.simconnect != null)
				this.simconnect.AIRemoveObject(aircraft.attachedObjectId, DATA_REQUESTS.REQUEST_GENERIC_REMOVE);
			// Cleared even when simconnect is null, so the aircraft no longer counts as having a
			// tug.
			aircraft.attachedObjectId = 0;
        }


        /// <summary>
        /// Returns the arrival gate of the first static aircraft at the new aircraft's airport, as
        /// origin or landing ICAO, with the same displayed type and airline. It first copies that
        /// aircraft's title, type and cargo flag onto newAc. Returns null when none matches.
        /// </summary>
        public Node GetGateWithAircraft(AiAircraft newAc)
        {
            foreach (AiAircraft statAi in aiHandler.staticAircraft)
            {
				if ( (statAi.fromICAO != null && statAi.fromICAO.Equals(newAc.runwayPoint.icao)
					 || statAi.landOnIcao != null && statAi.landOnIcao.Equals(newAc.runwayPoint.icao))
                    && statAi.displayedType != null && statAi.displayedType.Equals(newAc.displayedType)
                    && (statAi.atcAirline != null && statAi.atcAirline.Equals(newAc.atcAirline))
               )
                {
                    if (Definitions.logCreates)
                        Console.WriteLine("Found static partner");
                    newAc.title = statAi.title;
                    newAc.atcAirline = statAi.atcAirline;
                    newAc.displayedType = statAi.displayedType;
                    newAc.isCargoPlane = statAi.isCargoPlane;
                    return statAi.arrivalGate;
                }
            }
			return null;
        }


        /// <summary>
        /// Each tick counts as one second. While the offset is above 900, every tick calls
        /// GetCurrentTime, and the label is updated on every tick.
        /// </summary>
        private void utcTimer_Tick(object sender, EventArgs e)
		{
			utcOffsetSeconds += 1;

			if (utcOffsetSeconds > 900)
				GetCurrentTime();

			SetTimeLabel();
		}


		private void SetTimeLabel()
		{
			// simTime.time is in seconds. Example: 45296 gives 12 h and (45296 - 43200) / 60 = 34
			// min, so "12:34".
			int hours = simTime.time / 60 / 60;
			int mins = (simTime.time - hours * 60 * 60) / 60;
			DateTime currentUTC = dateTimeUtc.AddSeconds(utcOffsetSeconds);

			// Shows UTC on the left and sim time on the right.
			this.lbTime.Text = currentUTC.Hour.ToString("D2") + ":" + currentUTC.Minute.ToString("D2")
				+ " / " + hours.ToString("D2") + ":" + mins.ToString("D2");
		}


        private void lbMyFlightData_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a right click with a captured aircraft opens the menu, at the click point
            // within the list box.
            if (e.Button == System.Windows.Forms.MouseButtons.Right && this.capturedAircraft != null)
            {
                myFlightContextmenu.Show(lbMyFlightData, new Point(e.X, e.Y));
            }
        }


        private void reviveRealFlightToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (capturedAircraft != null)
            {
                // Removes the captured aircraft's icao24 from deletedAi and then drops the
                // capture.
                if (deletedAi.Contains(capturedAircraft.icao24))
                    deletedAi.Remove(capturedAircraft.icao24);
				capturedAircraft = null;
            }
        }


		public void ClearUserRoute()
		{
			currentRoute.Clear();
		}


		/// <summary>
		/// Gives the opposite runway end: the number plus 18, wrapped past 36, with L and R
		/// swapped. Example: 09L becomes 27R, and 27 becomes 09.
		/// Labels without leading digits are returned unchanged.
		/// </summary>
		private string ReverseRunwayLabel(string rwid)
		{
			string numstr = new string(rwid.TakeWhile(c => char.IsDigit(c)).ToArray());
			if(numstr.Length == 0)
				return rwid;

			string addShort = "";
			if (numstr.Length < rwid.Length)
				addShort = rwid.Substring(numstr.Length);

			// Only leading digits are parsed. Example: 36 gives 54 and wraps to 18, while 18 gives
			// 36 unwrapped. Any suffix besides L or R is kept, so 18C gives 36C.
			int num = int.Parse(numstr);
			num += 18;
			if (num > 36)
				num -= 36;
			if(addShort.Length > 0)
			{
				if (addShort.Equals("L"))
					addShort = "R";
				else if (addShort.Equals("R"))
					addShort = "L";
			}
			return num.ToString("00") + addShort;
		}


		protected override void Dispose(bool disposing)
		{
			// The designer components are released only on an explicit dispose.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

    }
}
