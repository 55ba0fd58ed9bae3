using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BellaRia.UserAdjustment
{
    public partial class AdjustEngineEffect : Form
    {       
        const int WM_USER_SIMCONNECT = 0x0467;
        /// <summary>
        /// Title of the exhaust effect SimObject placed behind each jet engine.
        /// </summary>
        public const string EffectTitle = "LLTX_Engine_Exhaust";

        enum DATA_REQUESTS
        {
            GET_ENGINE_POS,
            CREATE_ENGINE_EFFECT,
            REMOVE_ENGINE_EFFECT,
        };

        enum DEFINITIONS
        {
            ENG_POS_1,
            ENG_POS_2,
            ENG_POS_3,
            ENG_POS_4
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct enginePositionStruct
        {
            public SIMCONNECT_DATA_XYZ enginePos;
        }

        private SimConnect simconnect = null;

        public List<UInt32> engineEffects = new List<UInt32>();
        private AiAircraft adjustedAc;
        private Definitions profile = Definitions.Instance;
        private EngineEffectAdjustment toEdit;
        public long engineType = 0;
        public long numberOfEngines = 0;

        public AdjustEngineEffect(AiAircraft aic)
        {
            InitializeComponent();
            engineType = aic.engineType;
            numberOfEngines = aic.numberOfEngines;
            toEdit = new EngineEffectAdjustment();
            if (aic.effectsAdjust != null)
            {
                // A clone is edited so that Cancel leaves the aircraft's stored adjustment
                // untouched.
                toEdit = aic.effectsAdjust.Clone();
            } else
            {
                toEdit.title = aic.title;
                // With no existing adjustment, the folder comes from the model database looked up
                // by title.
                var model = profile.GetModelFromDatabase(aic.title);
                toEdit.aircraftFolder = model.folderName;
            }
            // The spin boxes are filled before the window exists and the Load handler opens the
            // connection, so the ValueChanged events raised here neither overwrite toEdit nor
            // touch the simulator.
            nudUD.Value = Convert.ToDecimal(toEdit.shiftY);
            nudFB.Value = Convert.ToDecimal(toEdit.shiftZ);
            nudLR.Value = Convert.ToDecimal(toEdit.shiftX);
            adjustedAc = aic;
            this.Load += new System.EventHandler(this.AdjustEngineEffect_Load);
            this.FormClosing += new FormClosingEventHandler(this.AdjustEngineEffect_FormClosing);
        }

        private void AdjustEngineEffect_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (simconnect != null)
            {
                try
                {
                    // Effects are cleared before the connection is disposed because clearing needs
                    // it still open. Errors are swallowed so the form can always close.
                    RemoveEngineEffects();
                    simconnect.Dispose();
                }
                catch { }
                simconnect = null;
            }
        }

        private void AdjustEngineEffect_Load(object sender, EventArgs e)
        {
            try
            {
                // The window handle is only valid once the form is loading, which is why the
                // connection is opened here rather than in the constructor. A failed connect
                // leaves simconnect null: the edits are then kept without effects to show them.
                simconnect = new SimConnect("LLTXAddEngineEffect", this.Handle, WM_USER_SIMCONNECT, null, 0);
                if (simconnect != null)
                {
                    initDataRequest();
                    AttachEngineEffects();
                }
            }
            catch (Exception ex)
            {
                profile.logIt("AdjustEngineEffect: " + ex.Message);
            }
        }

        /// <summary>
        /// SimConnect posts WM_USER_SIMCONNECT to this window's handle, and ReceiveMessage
        /// dispatches the handlers registered in initDataRequest. Any exception on this path closes
        /// the form.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            try
            {
                if (m.Msg == WM_USER_SIMCONNECT)
                {
                    if (simconnect != null) {
                        simconnect.ReceiveMessage();
                    }
                }
                else
                {
                    base.DefWndProc(ref m);
                }
            }
            catch
            {
                Close();
            }
        }

        private void initDataRequest()
        {
            try
            {
                // listen to connect and quit msgs
                simconnect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
                simconnect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);

                // listen to assigns
                simconnect.OnRecvAssignedObjectId += new SimConnect.RecvAssignedObjectIdEventHandler(Simconnect_OnRecvAssignedObjectId);

                // define a data structure
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_POS_1, "STRUCT ENGINE POSITION:1", "feet", SIMCONNECT_DATATYPE.XYZ, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // IMPORTANT: register it with the simconnect managed wrapper marshaller
                // if you skip this step, you will only receive a uint in the .dwData field.
                simconnect.RegisterDataDefineStruct<enginePositionStruct>(DEFINITIONS.ENG_POS_1);

                // define a data structure
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_POS_2, "STRUCT ENGINE POSITION:2", "feet", SIMCONNECT_DATATYPE.XYZ, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // IMPORTANT: register it with the simconnect managed wrapper marshaller
                // if you skip this step, you will only receive a uint in the .dwData field.
                simconnect.RegisterDataDefineStruct<enginePositionStruct>(DEFINITIONS.ENG_POS_2);

                // define a data structure
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_POS_3, "STRUCT ENGINE POSITION:3", "feet", SIMCONNECT_DATATYPE.XYZ, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // IMPORTANT: register it with the simconnect managed wrapper marshaller
                // if you skip this step, you will only receive a uint in the .dwData field.
                simconnect.RegisterDataDefineStruct<enginePositionStruct>(DEFINITIONS.ENG_POS_3);

                // define a data structure
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_POS_4, "STRUCT ENGINE POSITION:4", "feet", SIMCONNECT_DATATYPE.XYZ, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // IMPORTANT: register it with the simconnect managed wrapper marshaller
                // if you skip this step, you will only receive a uint in the .dwData field.
                simconnect.RegisterDataDefineStruct<enginePositionStruct>(DEFINITIONS.ENG_POS_4);

                // catch a simobject data request
                simconnect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);
            }
            catch { }
        }

        private void Simconnect_OnRecvAssignedObjectId(SimConnect sender, SIMCONNECT_RECV_ASSIGNED_OBJECT_ID data)
        {
            switch((DATA_REQUESTS)data.dwRequestID)
            {
                case DATA_REQUESTS.CREATE_ENGINE_EFFECT:
                    // Only CREATE_ENGINE_EFFECT replies are recorded. These object ids make up the
                    // list whose objects RemoveEngineEffects removes.
                    this.engineEffects.Add(data.dwObjectID);
                    break;
            }
        }

        private void simconnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            switch ((DATA_REQUESTS)data.dwRequestID)
            {
                case DATA_REQUESTS.GET_ENGINE_POS:

                    enginePositionStruct rd = (enginePositionStruct)data.dwData[0];
                    simconnect.AICreateSimulatedObject(EffectTitle, EffectPosition(adjustedAc.currentLoc, rd.enginePos, toEdit),
                        DATA_REQUESTS.CREATE_ENGINE_EFFECT);
                    break;
            }
        }

        void simconnect_OnRecvOpen(SimConnect sender, SIMCONNECT_RECV data)
        {
        }

        void simconnect_OnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            this.Close();
        }

        private void bApply_Click(object sender, EventArgs e)
        {
            // Only Apply hands the edited copy to the profile.
            profile.AddEngEffectAdjust(toEdit);
            Close();
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void nud_ValueChanged(object sender, EventArgs e)
        {
            // Edits are copied into toEdit once the window exists, with or without a connection,
            // so Apply saves what the spin boxes show. The effects follow only when connected.
            if (IsHandleCreated)
            {
                toEdit.shiftY = Convert.ToDouble(nudUD.Value);
                toEdit.shiftZ = Convert.ToDouble(nudFB.Value);
                toEdit.shiftX = Convert.ToDouble(nudLR.Value);
            }
            if (simconnect != null)
            {
                // Effects are rebuilt from scratch on every change rather than moved in place.
                RemoveEngineEffects();
                AttachEngineEffects();
            }
        }

        private void AttachEngineEffects()
        {
            // Only engine type 1 has its exhaust positions requested. Other types get no effects.
            switch (engineType)
            {
                case 1:
                    var req_engpos = DEFINITIONS.ENG_POS_1;

                    for (int i = 0; i < numberOfEngines; i++)
                    {
                        // Request the position of the engine exhaust
                        simconnect.RequestDataOnSimObject(DATA_REQUESTS.GET_ENGINE_POS,
                            req_engpos++,
                            adjustedAc.objectId,
                            SIMCONNECT_PERIOD.ONCE, 0, 0, 0, 0);
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Where the effect object behind one engine goes: the engine position (feet from the
        /// aircraft, x to the right, y up, z forward) in metres plus the adjustment's shift in
        /// metres (none without one), laid out from the aircraft's position and heading.
        /// </summary>
        public static SIMCONNECT_DATA_INITPOSITION EffectPosition(GeoLocation acLoc, SIMCONNECT_DATA_XYZ enginePos, EngineEffectAdjustment shift)
        {
            shift = shift ?? new EngineEffectAdjustment();
            SIMCONNECT_DATA_XYZ enginePosM;
            enginePosM.x = enginePos.x * Definitions.FeetInMeters;
            enginePosM.y = enginePos.y * Definitions.FeetInMeters;
            // Feet are converted to metres with Definitions.FeetInMeters, then z is moved
            // back by one more metre. For example, a z of -10 feet with the usual 0.3048
            // factor gives -3.048 - 1.0 = -4.048.
            enginePosM.z = enginePos.z * Definitions.FeetInMeters - 1.0;

            double forwardNm = (enginePosM.z + shift.shiftZ) / Definitions.FeetInMeters / Definitions.NmInFeet;
            double rightNm = (enginePosM.x + shift.shiftX) / Definitions.FeetInMeters / Definitions.NmInFeet;
            GeoLocation p = GeoCalc.FindPointAtDistanceFrom(acLoc, acLoc.Heading, forwardNm);
            p = GeoCalc.FindPointAtDistanceFrom(p, acLoc.Heading + 90, rightNm);

            SIMCONNECT_DATA_INITPOSITION pos;
            pos.Latitude = p.Latitude;
            pos.Longitude = p.Longitude;
            pos.Altitude = acLoc.Altitude + (enginePosM.y + shift.shiftY) / Definitions.FeetInMeters;
            pos.Pitch = 0;
            pos.Bank = 0;
            pos.Heading = acLoc.Heading;
            pos.OnGround = 0;
            pos.Airspeed = 0;
            return pos;
        }

        private void RemoveEngineEffects()
        {
            foreach (uint effectId in engineEffects)
            {
                simconnect.AIRemoveObject(effectId, DATA_REQUESTS.REMOVE_ENGINE_EFFECT);
            }
            engineEffects.Clear();
        }
    }
}
