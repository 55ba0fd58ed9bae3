using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;
using System.Collections.Generic;
using Microsoft.FlightSimulator.SimConnect;
using System.Collections.Concurrent;

namespace BellaRia
{
    public partial class MainDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Passed to the SimConnect constructor as the notification message and tested again in
        /// DefWndProc. Both places must use this same value, or SimConnect packets never reach
        /// ReceiveMessage.
        /// </summary>
        private const int WM_USER_SIMCONNECT = 838;

        /// <summary>
        /// the simconnect object. currently only one allowed per Melbetra instance
        /// </summary>
        private SimConnect simconnect = null;

        public bool SimPaused = false;

        private veloStruct fullVeloStr;
        private zveloStruct slowDownStr;
        private holdLineStruct turnStr;
        private turnStruct rudderStr;
        private aiDataStruct aiDataStr;
        private acPositionStruct acPositionStr;
        private acPositionStruct userPositionStr;
        private acPositionStruct oneSecStruct;
        private static MainDialog instance;
        public bool SimConnectActive = false;

        public SIMULATOR actualSim;


        public AiHandler aiHandler;

        /// <summary>
        /// currently selected aircraft in the menu
        /// </summary>
        public uint menuPreSelectedId = 0;

        /// <summary>
        /// selected aircraft from the previous seleciton
        /// </summary>
        public uint menuSelectedId = 0;

        /// <summary>
        /// simObjectId of the last followed AI
        /// </summary>
        public uint lastSelectedId = 0;

        /// <summary>
        /// the AI aircraft currently followed
        /// </summary>
        public AiAircraft followedAi = null;

        /// <summary>
        /// remembers whether the view was force restored
        /// </summary>
        private string restoreViewedCallsign;

        /// <summary>
        /// spotting mode bool
        /// </summary>
        private bool autoSpottingOn;

        /// <summary>
        /// just a timer to control the spotting mode
        /// </summary>
        private DateTime lastAiSwitch;

        /// <summary>
        /// exteral view panning direction (0 = left)
        /// </summary>
        private int panViewDirection;

        private Metar closestMetar;
        private bool aircraftInitialized;
        private int errorTimeout;
        private bool autoShutDown;

        /// <summary>
        /// helper. keeps in which direction to turn the view
        /// </summary>
        private System.Windows.Forms.Timer panTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// position of own aircraft set in mainrefreshtimer
        /// </summary>
        public GeoLocation userPosition = new GeoLocation(0, 0);

        private Dictionary<string, Metar> allMetars = new Dictionary<string, Metar>();

        /// <summary>
        /// timer to reconnect to sim after connection error
        /// </summary>
        private System.Windows.Forms.Timer simConnectionTimer = new System.Windows.Forms.Timer();

        private System.Windows.Forms.Timer dsConnectionTimer = new System.Windows.Forms.Timer();

        public List<BellaRia.ConfigFiles.Category> categories = new List<BellaRia.ConfigFiles.Category>();

        /// <summary>
        /// These queues are shared with background threads, hence the concurrent collections.
        /// </summary>
        public readonly ConcurrentQueue<GeoLocation> _userPosition = new ConcurrentQueue<GeoLocation>();
        public readonly ConcurrentQueue<OnlineAircraft> _aircraftList = new ConcurrentQueue<OnlineAircraft>();
        /// <summary>
        /// Created signalled, so the first wait on it returns without a prior Set.
        /// </summary>
        public readonly AutoResetEvent _signal = new AutoResetEvent(true);

        private NoaaClient noaaClient = new NoaaClient();
        private GoogleTimeClient googleTimeClient = new GoogleTimeClient();

        /// <summary>
        /// list of active ai objects
        /// </summary>
        private List<uint> viewableAIObjectIds = new List<uint>();

        private List<uint> staticAIObjectIds = new List<uint>();

        /// <summary>
        /// queue to verify if first data request actually was valid
        /// </summary>
        private ConcurrentQueue<uint> verifyAIObjectIds = new ConcurrentQueue<uint>();

        /// <summary>
        /// list of background workers
        /// </summary>
        private List<BackgroundWorker> myBackWorkers = new List<BackgroundWorker>();


        public readonly ConcurrentQueue<AiAircraft> _RouteRequestQueue = new ConcurrentQueue<AiAircraft>();
        public readonly ConcurrentQueue<AiAircraft> _RouteResultQueue = new ConcurrentQueue<AiAircraft>();

        private Definitions profile = Definitions.Instance;

        private OnlineClientSC myOnlineClient = null;
        private Thread onlineClientThread;

        public List<GeoLocation> currentRoute = new List<GeoLocation>();


        private double flightAwareCost = 0;
        private int cycleCounter = 0;
        private int numAircraft = 0;

        private DateTime lastMetar = new DateTime();
        private Dictionary<string, Database.Map> airportMaps = new Dictionary<string, Database.Map>();


        public string airFile;                                    //name of the aircraft.cfg file to load models
        private string camerasCfgFileName;                        //name of the cameras.cfg file to clone from
        public BellaRia.ConfigFiles.AircraftCfg selectedAircraftCfg;        //a reference to an aircraft that can be
        public BellaRia.ConfigFiles.CamerasCfg selectedCamerasCfg;          //cloned and used for an ai model

        /// <summary>
        /// struct that holds the Simulators selected aircraft name to follow view as external in VC mode
        /// </summary>
        public acStruct aircraftName;

        /// <summary>
        /// the waiting dialog in RT mode waiting for the data to show on map
        /// </summary>
        private OnlineClient.WaitForRealTraffic waitdlg = null;
        /// <summary>
        /// Marked volatile so a write on one thread is seen by reads on another.
        /// </summary>
        public volatile bool _closeWaitDlg = false;

        private KML.KmlHandler kmlHandler;
        public bool geLiveActive = false;
        private int geCounter = 0;

        /// <summary>
        /// holds the last position in the background thread.
        /// </summary>
        private GeoLocation lastUserPosition;
        private bool firstCall;

        private bool belowAiThreshold;

        private List<string> ignoreStaticIcaos = new List<string>();

        /// <summary>
        /// store ai objects where data request has benn sent but no data have bee rcvd yet
        /// </summary>
        private Dictionary<uint, AiAircraft> GetDataPool = new Dictionary<uint, AiAircraft>();

        private Dictionary<string, DateTime> cachedIcaos = new Dictionary<string, DateTime>();

        /// <summary>
        /// moniotr when last data collection has been started to avoid collecting to frequently
        /// </summary>
        private DateTime triggerDataCollection;

        public ConcurrentQueue<AiAircraft> createSimObjectFIFO = new ConcurrentQueue<AiAircraft>();
        public List<string> removedAi = new List<string>();

        public bool suspended = false;
        private bool backgroundWorkerRunning = false;

        private System.Threading.Thread routeFinderThread;

        private DateTime AppendRouteCounter;

        public List<string> deletedAi = new List<string>();
        public List<string> createdAi = new List<string>();

        /// <summary>
        /// this fifo queue will be used to attach a ifr tracker object to a just created ai
        /// </summary>
        public List<AiAircraft> CreateAiChaserFiFo = new List<AiAircraft>();
        private Dictionary<string, AiAircraft> createAiBuffer = new Dictionary<string, AiAircraft>();


        private List<BellaRia.OfflineTraffic.VirtualHelipad> activePadObjects = new List<BellaRia.OfflineTraffic.VirtualHelipad>();
        private List<BellaRia.OfflineTraffic.VirtualHelipad> createPadFiFo = new List<BellaRia.OfflineTraffic.VirtualHelipad>();


        private OnlineClient.RouteFinderSC RouteFinderWindow = null;

        public int localTime = 0;
        private timeStruct simTime;
        private Random rnd;
        private int simFrames = 0;
        private double fps = 0;
        private combustionStruct combStr;
        private menuStruct menuText = new menuStruct();
        private menuStruct infoText = new menuStruct();
        private PauseWindow myPauseWindow;
        private int zoomsteps = 0;
        private int viewProcess = 0;                    // the movement on external view 0=none, 1=left, 2=right, 3=up, 4=down
        private bool disableAiView;
        private Point lastCursorPosition;
        private bool viewLeft = false;
        private bool viewRight = false;
        private bool viewUp = false;
        private bool viewDown = false;
        private bool zoomIn = false;
        private bool zoomOut = false;
        private System.Windows.Forms.Timer refreshTimer;
        private DateTime lastCreate;
        private Database.MapFactory mapFactory;
        private Database.TaxiRouteSearcher taxiRoutSearcher;
        private Database.Node myDepartureGate;
        private long staticAircraftHexIds;
        private List<uint> markerIds = new List<uint>();                //i.e. id of taxi positon/route markers
        private List<uint> taxilightIds = new List<uint>();             //i.e. ids of taxi lights
        private List<GeoLocation> lampLocs = new List<GeoLocation>();
        private List<BellaRia.RunwayCam.Observer> observers = new List<BellaRia.RunwayCam.Observer>();
        private List<BellaRia.RunwayCam.Observer> observerCreateFiFo = new List<BellaRia.RunwayCam.Observer>();

        private setCombustionStruct restoreCombustion;
        private setElevatorStruct restoreElevator;

        private bool CombustionRestored;
        private bool RestoreElevator;

        private bool autotuneRadios = false;

        private System.Windows.Forms.Timer delayTimer = null;
        private int delayCounter = 0;
        private TaxiGuide.InputDialog taxiGuideDlg;

        private cdaGaugeDataTransmitStruct cdaGaugeData;
        private cdaGaugeKeyEventsStruct cdaKeyEvents;
        private bool startInpDlgMinimized;

        private AmxDataGridView dataGridView1;
        private ContextMenuStrip listboxContextMenu;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonDisconnect;
        private System.Windows.Forms.Button buttonConnect;
        private OpenFileDialog openFileDialog1;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.TrackBar trBRange;
        private System.Windows.Forms.Button buttonAcDb;


        private DataGridViewTextBoxColumn Id;
        private DataGridViewTextBoxColumn PlaneName;
        private DataGridViewTextBoxColumn Type;
        private DataGridViewTextBoxColumn Airline;
        private DataGridViewTextBoxColumn From;
        private DataGridViewTextBoxColumn To;
        private DataGridViewTextBoxColumn Bearing;
        private DataGridViewTextBoxColumn Distance;
        private DataGridViewTextBoxColumn Altitude;
        private PictureBox pictureBox1;
        private CheckBox cbRemoveDefault;
        private Label labelTotalFlights;
        private Label labelAllFlights;
        private PictureBox pictureBox2;
        private Label labelCost;
        private NumericUpDown nudQnH;
        private Label label1;
        private PictureBox pictureBoxModelDB;
        private GroupBox groupBox2;
        private Button bSetWeather;
        private Button bGeLiveView;
        private BackgroundWorker backgroundWorker1;
        private RadioButton rbOpenSky;
        private RadioButton rbRealTraffic;
        private GroupBox groupBox1;
        private GroupBox groupBox3;
        private GroupBox groupBox4;
        private GroupBox groupBox5;
        private RadioButton rbSimAi;
        private RadioButton rbLiveLive;
        private Label lbnumbw;
        private CheckBox cbSuspend;
        private CheckBox cbAllowFillIn;
        private Button bMetar;
        private CheckBox cbAutoWeather;
        private Button bSetTime;
        private CheckBox cbAutoTime;
        private CheckBox cbAutoRange;
        private CheckBox cbLowAltLimit;
        private GroupBox groupBox9;
        private GroupBox gbDetectRange;
        private Label label6;
        private NumericUpDown nudStaticCount;
        private CheckBox cbStaticAc;
        private CheckBox cbAutoConnect;
        private Label lbMilPerc;
        private NumericUpDown nudMilCount;
        private CheckBox cbHeliMil;
        private RadioButton rbNoDatasource;
        private RadioButton rbHybridMode;
        private Button bLiveSettings;
        private Button bHybridSettings;
        private Button bSimAiSettings;
        private Button bGASettings;
        private Button bStaticSettings;
        private ToolTip ttSettings;
        private Button bTaxiGuide;
        private Button bEnableAiView;
        private AiAircraft capturedAircraft;
        private Button bRunwayCameras;
        private GeoLocation myGate = null;
        private BellaRia.RunwayCam.Observer groundAssetObserver;
        private bool halfViewSpeed;
        private BellaRia.RunwayCam.Observer trackingObserver = null;
        private double globalWindDirection = 0;

        private List<string> titleList = new List<string>();
        private IContainer components;

        private List<AiAircraft> AttachToAiFiFo = new List<AiAircraft>();
        private List<AiAircraft> CreateGroundForAiFiFo = new List<AiAircraft>();
        private List<AiAircraft> AttachTrackerToAiFiFo = new List<AiAircraft>();
        private List<AiAircraft> CreateEngineEffectFiFo = new List<AiAircraft>();

        private uint attachedTrackerid = 0;
        private uint aiTrackerObjectId = 0;
        private RunwayStats rwyStat = RunwayStats.Instance;
        private List<string> failedApIcaos = new List<string>();
        private List<BellaRia.Database.ComRadioInformation> allFrequencies = new List<BellaRia.Database.ComRadioInformation>();
        private List<double> menuFrequencies = new List<double>();
        private Dictionary<string, int> createFailures = new Dictionary<string, int>();
        private List<uint> reqsinUse = new List<uint>();
        private BellaRia.Database.RunwayInformation runwayPoint = null;
        private Label lbTime;
        private Label label2;
        private string assignedRunway = null;
        private DateTime rwpRefresh;
        private System.Windows.Forms.Timer utcTimer;
        private double utcOffsetSeconds;
        private int lastMenuEntry;
        private bool reopenMenu;
        private GroupBox gbMyFlight;
        private Label lbMyFlightData;
        private DateTime dateTimeUtc;
        private ContextMenuStrip myFlightContextmenu;
        private ToolStripMenuItem reviveRealFlightToolStripMenuItem;

        /// <summary>
        /// Private, so Instance is the only way to get the form.
        /// </summary>
        private MainDialog()
        {
            // In .NET Framework the default Random seed comes from the clock. A GUID hash gives a
            // different seed even for two objects created in the same tick.
            this.rnd = new Random(Guid.NewGuid().GetHashCode());
            profile.ReadXML();                              //must be read before sizing()
            this.profile.ReadAircraftDatabase();
            InitializeComponent();
            this.lbnumbw.Visible = false;
            refreshTimer = new System.Windows.Forms.Timer();
            // At 60000 ms, each tick removes one deletedAi entry per minute.
            refreshTimer.Interval = 60000;
            refreshTimer.Tick += new EventHandler(RefreshTimer_Tick);
            delayTimer = new System.Windows.Forms.Timer();
            delayTimer.Interval = 1000;
            delayTimer.Tick += new EventHandler(DelayTimer_Tick);
            // Runs from OnRecvOpen until the first aircraft report arrives.
            dsConnectionTimer.Interval = 5000;
            dsConnectionTimer.Tick += new EventHandler(DsConnectionTimer_Tick);
            Load += new EventHandler(MainDialog_Load);
            lastCreate = DateTime.Now;
            Deactivate += new EventHandler(DlgLostFocus);
            Activated += new EventHandler(GainedFocus);
            FormClosing += new FormClosingEventHandler(LocalFormClosing);
            this.bTaxiGuide.Size = new System.Drawing.Size(162, 35);
            this.bTaxiGuide.Visible = false;
            this.bRunwayCameras.Visible = false;
        }

        private void DelayTimer_Tick(object sender, EventArgs e)
        {
            // Decremented before display, so a start value of 35 shows 34 down to 1. At 0 or
            // below, the timer stops and the label hides.
            delayCounter--;
            if (delayCounter <= 0)
            {
                delayTimer.Stop();
                labelCost.Visible = false;
                return;
            }
            if (!labelCost.Visible)
            {
                labelCost.Visible = true;
            }
            labelCost.Text = "Collecting data " + delayCounter;
        }

        /// <summary>
        /// Asks again for the user aircraft while the simulator has not yet reported it, e.g.
        /// while it still sits in its start screen.
        /// </summary>
        private void DsConnectionTimer_Tick(object sender, EventArgs e)
        {
            if (simconnect != null)
            {
                simconnect.RequestSystemState(DATA_REQUESTS.SYSTEM_STATE, "AircraftLoaded");
            }
        }

        /// <summary>
        /// Drops the oldest entry once per tick. With the 60000 ms interval, deletedAi shrinks by
        /// one entry per minute; a name with three entries ahead of it stays about four minutes.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            if (deletedAi.Count > 0)
            {
                deletedAi.RemoveAt(0);
            }
        }

        #region load form
        private void MainDialog_Load(object sender, EventArgs e)
        {
            // Overrides the value the profile read from XML, on every load.
            profile.MainRefreshClock = 15;
            this.labelCost.Visible = false;
            this.listboxContextMenu.ItemClicked += new ToolStripItemClickedEventHandler(this.listboxContextMenu_Click);
            foreach (DataGridViewColumn col in this.dataGridView1.Columns)
            {
                col.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }
            setButtons(true, false, false, false, false, false);                           //connect, disconnect and follow buton state after startup
            trBRange.Value = profile.RadarRange;
            // Called by hand because setting TrackBar.Value in code raises ValueChanged but not
            // Scroll. Without this call the loaded range would not be applied.
            trBRange_Scroll(null, null);
            this.Text = "BellaRia (" + Definitions.Instance.version + ") © 2017 MELBETRA-SI";
            this.cbRemoveDefault.Checked = profile.RemoveDefault;
            // With OnPropertyChanged, QNH is written to the profile as the control value changes,
            // not only when focus leaves the control.
            nudQnH.DataBindings.Add(new Binding("Value", profile, "QNH", true, DataSourceUpdateMode.OnPropertyChanged));
            setButtons(true, false, false, false, false, false);                           //connect, disconnect and follow buton state after startup
                                                                                           /// needed to "fake" the combustion/rotorspeed in Airbus and Boeing aircraft. The simple "beginning combustion"
                                                                                           /// is not enough with these.
            combStr.combustion_1 = 1;
            combStr.rotorRpm_1 = 1;

            this.pictureBox1.Image = BellaRia.Properties.Resources.arkearth_fix;
            pictureBox2.MouseEnter += pictureBox_MouseEnter;
            pictureBox2.MouseLeave += pictureBox_MouseLeave;
            pictureBoxModelDB.MouseEnter += pictureBox_MouseEnter;
            pictureBoxModelDB.MouseLeave += pictureBox_MouseLeave;

            kmlHandler = new KML.KmlHandler();
            backgroundWorkerRunning = false;
            if (profile.Datasource == DATASOURCE.OPENSKY)
            {
                rbOpenSky.Checked = true;
            }
            if (profile.Datasource == DATASOURCE.REALTRAFFIC)
            {
                rbRealTraffic.Checked = true;
            }
            if (profile.Datasource == DATASOURCE.FLIGHTAWARE)
            {
                rbRealTraffic.Checked = true;
            }
            if (profile.Datasource == DATASOURCE.NONE)
            {
                rbNoDatasource.Checked = true;
            }
            // Called once explicitly because setting Checked raises CheckedChanged only when the
            // value actually changes. A saved choice equal to the designer default would otherwise
            // leave dependent state unset.
            rBOperations_CheckedChanged(null, null);

            cbSuspend.Checked = profile.SuspendRefresh;
            cbAllowFillIn.Checked = profile.AllowArtificialAi;
            cbAutoWeather.Checked = profile.AutoRefreshWeather;
            cbAutoTime.Checked = profile.AutoRefreshTime;
            cbAutoRange.Checked = profile.AutoAdjustRange;
            cbLowAltLimit.Checked = profile.LowerAltitudeLimit;
            cbHeliMil.Checked = profile.AddOfflineTraffic;
            nudMilCount.Value = Convert.ToDecimal(profile.OfflineTrafficPercent);
            rwpRefresh = DateTime.Now;

            cbStaticAc.Checked = profile.AddStaticAircraft;
            nudStaticCount.Value = Convert.ToDecimal(profile.staticAircraftPercentage);
            SetModelDbImage();
            if (profile.mode == OPERATION_MODE.LIVE)
            {
                rbLiveLive.Checked = true;
            }
            if (profile.mode == OPERATION_MODE.SIMAI)
            {
                rbSimAi.Checked = true;
            }
            if (profile.mode == OPERATION_MODE.HYBRID)
            {
                rbHybridMode.Checked = true;
            }

            disableAiView = false;
            mapFactory = new Database.MapFactory();
            taxiRoutSearcher = new Database.TaxiRouteSearcher();
            this.cbAutoConnect.Checked = profile.Autostart;
            // A MessageBox given only text has a single OK button, so the scanner always opens
            // when the database holds no airports.
            if (profile.rwDB.GetNumberOfAirports() == 0)
            {
                if (MessageBox.Show("LLTX database is empty!\n\n" + "The scenery library must be scanned now.") == DialogResult.OK)
                {
                    Database.SceneryScanner ScanningWin = new Database.SceneryScanner();
                    ScanningWin.StartPosition = FormStartPosition.CenterParent;
                    ScanningWin.ShowDialog(this);
                }
            }
            panTimer = new System.Windows.Forms.Timer();
            panTimer.Tick += new EventHandler(panTimer_Tick);
            panTimer.Interval = 250;

            simConnectionTimer = new System.Windows.Forms.Timer();
            simConnectionTimer.Tick += new EventHandler(simConnectionTimer_Tick);
            simConnectionTimer.Interval = 5000;
            GetCurrentTime();

            utcTimer = new System.Windows.Forms.Timer();
            utcTimer.Interval = 1000;
            utcTimer.Tick += new EventHandler(utcTimer_Tick);
            utcTimer.Start();

            // The tick is also called directly, so the first attempt runs now rather than after
            // the 5000 ms interval.
            if (profile.Autostart)
            {
                simConnectionTimer.Start();
                simConnectionTimer_Tick(null, null);
            }
            myGate = null;
            bEnableAiView.Visible = false;
        }
        #endregion

#region helper_events
        private void pictureBox_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        private void pictureBox_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Answering No cancels the close and leaves everything running. The timers stop before the
        /// log and profile are written, so no tick runs during shutdown.
        /// </summary>
        private void LocalFormClosing(object sender, FormClosingEventArgs e)
        {
            if (MessageBox.Show("Do you really want to quit?", "BellaRia", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
            {
                e.Cancel = true;
                return;
            }
            simConnectionTimer.Stop();
            dsConnectionTimer.Stop();
            utcTimer.Stop();
            panTimer.Stop();
            refreshTimer.Stop();
            delayTimer.Stop();
            profile.WriteCreateLog(createdAi);
            profile.WriteXML();
            if (RouteFinderWindow != null)
            {
                RouteFinderWindow._StopMe = true;
            }
            if (aiHandler != null)
            {
                aiHandler._StopMe = true;
            }
            if (simconnect != null)
            {
                buttonDisconnect_Click(sender, e);
            }
            // Clears the singleton, so a later Instance access builds a new form instead of
            // returning this closed one.
            instance = null;
        }

        /// <summary>
        /// With "suspend refresh" set, the traffic grid stops refreshing while the window is in
        /// the background, so the simulator gets the time instead.
        /// </summary>
        private void DlgLostFocus(object sender, EventArgs e)
        {
            suspended = profile.SuspendRefresh;
        }

        private void GainedFocus(object sender, EventArgs e)
        {
            suspended = false;
        }

        /// <summary>
        /// The detect range in nautical miles, shown in the group's title.
        /// </summary>
        private void trBRange_Scroll(object sender, EventArgs e)
        {
            profile.RadarRange = trBRange.Value;
            gbDetectRange.Text = "Detect range: " + trBRange.Value + " nm";
        }

        /// <summary>
        /// Stores the data source of the checked radio. FlightAware has no radio of its own and is
        /// shown under RealTraffic, so it is kept while that radio is checked.
        /// </summary>
        private void rBOperations_CheckedChanged(object sender, EventArgs e)
        {
            if (rbOpenSky.Checked)
            {
                profile.Datasource = DATASOURCE.OPENSKY;
            }
            else if (rbRealTraffic.Checked && profile.Datasource != DATASOURCE.FLIGHTAWARE)
            {
                profile.Datasource = DATASOURCE.REALTRAFFIC;
            }
            else if (rbNoDatasource.Checked)
            {
                profile.Datasource = DATASOURCE.NONE;
            }
        }

        private void rbLiveLive_CheckedChanged(object sender, EventArgs e)
        {
            if (rbLiveLive.Checked)
            {
                profile.mode = OPERATION_MODE.LIVE;
                ReconnectForMode();
            }
        }

        private void rbSimAi_CheckedChanged(object sender, EventArgs e)
        {
            if (rbSimAi.Checked)
            {
                profile.mode = OPERATION_MODE.SIMAI;
                ReconnectForMode();
            }
        }

        /// <summary>
        /// A new mode takes effect on a new connection: disconnect now, connect again 5 s later
        /// on a one-shot timer, so the UI thread keeps running meanwhile. A connect made by hand
        /// within the 5 s stands.
        /// </summary>
        private void ReconnectForMode()
        {
            if (buttonDisconnect.Enabled)
            {
                buttonDisconnect_Click(null, null);
                System.Windows.Forms.Timer reconnectTimer = new System.Windows.Forms.Timer();
                reconnectTimer.Interval = 5000;
                reconnectTimer.Tick += new EventHandler(reconnectTimer_Tick);
                reconnectTimer.Start();
            }
        }

        private void reconnectTimer_Tick(object sender, EventArgs e)
        {
            ((System.Windows.Forms.Timer)sender).Dispose();
            if (buttonConnect.Enabled)
            {
                buttonConnect_Click(null, null);
            }
        }

        private void cbRemoveDefault_Click(object sender, EventArgs e)
        {
            profile.RemoveDefault = cbRemoveDefault.Checked;
        }

        private void cbSuspend_Click(object sender, EventArgs e)
        {
            profile.SuspendRefresh = cbSuspend.Checked;
        }

        private void cbAllowFillIn_Click(object sender, EventArgs e)
        {
            profile.AllowArtificialAi = cbAllowFillIn.Checked;
        }

        private void cbAutoWeather_Click(object sender, EventArgs e)
        {
            profile.AutoRefreshWeather = cbAutoWeather.Checked;
        }

        private void cbAutoTime_Click(object sender, EventArgs e)
        {
            profile.AutoRefreshTime = cbAutoTime.Checked;
        }

        private void cbAutoRange_Click(object sender, EventArgs e)
        {
            profile.AutoAdjustRange = cbAutoRange.Checked;
        }

        private void cbLowAltLimit_Click(object sender, EventArgs e)
        {
            profile.LowerAltitudeLimit = cbLowAltLimit.Checked;
        }

        /// <summary>
        /// Shows which AI model set the model database maps to (Definitions.*_MODELS).
        /// </summary>
        private void SetModelDbImage()
        {
            Image[] images = { BellaRia.Properties.Resources.ModelDb_Custom, BellaRia.Properties.Resources.ModelDb_MT6,
                BellaRia.Properties.Resources.ModelDb_UT2, BellaRia.Properties.Resources.ModelDb_WOAI,
                BellaRia.Properties.Resources.ModelDb_UTL, BellaRia.Properties.Resources.ModelDb_BVAI,
                BellaRia.Properties.Resources.ModelDb_FLAI, BellaRia.Properties.Resources.ModelDb_AIGAIM };
            if (profile.AiModelsType >= 0 && profile.AiModelsType < images.Length)
            {
                pictureBoxModelDB.Image = images[profile.AiModelsType];
            }
        }
        #endregion

        #region called by other classes
        /// <summary>
        /// Notes a created aircraft title; the list is written by WriteCreateLog and shown after a
        /// simulator crash.
        /// </summary>
        public void AddToCreateLog(string line)
        {
            createdAi.Add(line);
        }

        /// <summary>
        /// Keeps the aircraft from being created again while connected.
        /// </summary>
        public void IgnoreAircraft(string icao24)
        {
            if (!removedAi.Contains(icao24))
            {
                removedAi.Add(icao24);
            }
        }

        /// <summary>
        /// True if the simulator listed the airport nearby within the last 30 seconds.
        /// </summary>
        public bool IsAirportInCache(string icao)
        {
            return icao != null && cachedIcaos.ContainsKey(icao);
        }

        /// <summary>
        /// Hands the aircraft to the route finder thread, which answers in _RouteResultQueue.
        /// </summary>
        public void EnqueueRouteRequest(AiAircraft ac)
        {
            _RouteRequestQueue.Enqueue(ac);
        }

        /// <summary>
        /// Drops the aircraft from the create buffer, so a later feed update may request it
        /// again. who tells the caller apart in the log.
        /// </summary>
        public void RemoveFromCreateBuffer(string icao24, int who)
        {
            if (icao24 != null && createAiBuffer.Remove(icao24) && Definitions.logCreates)
            {
                profile.logIt("RemoveFromCreateBuffer " + icao24 + " (" + who + ")");
            }
        }

        /// <summary>
        /// The taxi map of the airport, built once per connection. An airport whose map cannot be
        /// built is remembered in failedApIcaos and not tried again; null then.
        /// </summary>
        public Database.Map GetAirportMap(string icao)
        {
            Database.Map map = null;
            if (icao == null || failedApIcaos.Contains(icao))
            {
                return null;
            }
            if (!airportMaps.TryGetValue(icao, out map))
            {
                try
                {
                    map = mapFactory.GenerateMapForIcao(icao, userPosition, true);
                }
                catch (Exception ex)
                {
                    profile.logIt("GetAirportMap " + icao + ": " + ex.Message);
                    map = null;
                }
                if (map == null)
                {
                    failedApIcaos.Add(icao);
                }
                else
                {
                    airportMaps.Add(icao, map);
                }
            }
            return map;
        }

        /// <summary>
        /// The current UTC from the time server (the local clock when it does not answer).
        /// utcTimer_Tick counts the seconds from here and asks again after 900.
        /// </summary>
        private void GetCurrentTime()
        {
            dateTimeUtc = googleTimeClient.GetUtcTime();
            utcOffsetSeconds = 0;
        }

        /// <summary>
        /// Starts the route finder window on its own thread; one thread serves every connection.
        /// </summary>
        private void InitRouteFinder()
        {
            if (routeFinderThread != null && routeFinderThread.IsAlive)
            {
                return;
            }
            routeFinderThread = new Thread(ThreadProcRouteFinder);
            routeFinderThread.IsBackground = true;
            routeFinderThread.Start();
        }

        /// <summary>
        /// Runs on routeFinderThread, which Application.Run gives its own message loop. Unlike
        /// ShowDialog it does not make the hidden window modal over the main window.
        /// </summary>
        private void ThreadProcRouteFinder()
        {
            RouteFinderWindow = new OnlineClient.RouteFinderSC();
            Application.Run(RouteFinderWindow);
        }

        /// <summary>
        /// Shows the RealTraffic wait window until the client sets _closeWaitDlg.
        /// </summary>
        private void ShowWaitWindow()
        {
            CloseWaitWindow();
            waitdlg = new OnlineClient.WaitForRealTraffic();
            waitdlg.StartPosition = FormStartPosition.CenterParent;
            waitdlg.Show(this);
        }

        private void CloseWaitWindow()
        {
            if (waitdlg != null)
            {
                if (!waitdlg.IsDisposed)
                {
                    waitdlg.Close();
                }
                waitdlg = null;
            }
            _closeWaitDlg = false;
        }

        /// <summary>
        /// The simulator's own cameras.cfg in its application data folder.
        /// </summary>
        private string SimCamerasCfgPath()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            switch (actualSim)
            {
                case SIMULATOR.FSX:
                    return System.IO.Path.Combine(appData, "Microsoft", "FSX", "cameras.cfg");
                case SIMULATOR.FSX_SE:
                    return System.IO.Path.Combine(appData, "Microsoft", "FSX-SE", "cameras.cfg");
                case SIMULATOR.P3D_V1:
                    return System.IO.Path.Combine(appData, "Lockheed Martin", "Prepar3D", "cameras.cfg");
                default:
                    return System.IO.Path.Combine(appData, "Lockheed Martin", "Prepar3D v" + actualSim.ToString().Substring(actualSim.ToString().Length - 1), "cameras.cfg");
            }
        }

        /// <summary>
        /// True when the simulator's cameras.cfg has an "Airtraffic" category that view cycling
        /// reaches, which the AI view needs.
        /// </summary>
        private bool IsCamerasCfgAdjusted()
        {
            try
            {
                string fileName = SimCamerasCfgPath();
                if (System.IO.File.Exists(fileName))
                {
                    BellaRia.ConfigFiles.Category cat = new BellaRia.ConfigFiles.CamerasCfg(fileName).GetCategory("Airtraffic");
                    return cat != null && !cat.cycleHidden;
                }
            }
            catch (Exception ex)
            {
                profile.logIt("cameras.cfg: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Adds the fee of one FlightAware query to the session's cost shown in labelCost.
        /// </summary>
        public void ShowFlightAwareCost(double fee)
        {
            flightAwareCost += fee;
            labelCost.Text = "Cost: $" + flightAwareCost.ToString("F4", profile.numberFormat);
            labelCost.Visible = true;
        }
        #endregion

        #region simconnect_integration
        // Simconnect client will send a win32 message when there is 
        // a packet to process. ReceiveMessage must be called to
        // trigger the events. This model keeps simconnect processing on the main thread.
        protected override void DefWndProc(ref Message m)
        {

            // Any exception from ReceiveMessage or from the base window procedure is caught here,
            // so a failing handler does not take the form down. The message that caused it is
            // lost.
            try
            {
                if (m.Msg == WM_USER_SIMCONNECT)
                {
                    if (simconnect != null)
                    {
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
                // If aircraft were created this session, the failure is reported with their titles
                // listed newest first, and the create log is written. If none were created,
                // nothing is shown or written. autoShutDown hides only the message box, not the
                // log.
                if (createdAi.Count > 0)
                {
                    if (!autoShutDown)
                    {
                        string vs = "Simulator crash!\n\nLatest aircraft created:\n\n";
                        for (int i = createdAi.Count - 1; i >= 0; i--)
                        {
                            vs += createdAi[i] + "\n";
                        }
                        System.Windows.Forms.MessageBox.Show(vs);
                    }
                    profile.WriteCreateLog(createdAi);
                }
            }
            return;
        }

        #endregion

        #region public static methods
        /// <summary>
        /// Creates the form on first access. The constructor builds controls, which belong to the
        /// thread that created them, so the first access has to come from the UI thread.
        /// </summary>
        public static MainDialog Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MainDialog();
                }
                return instance;
            }
        }

        #endregion

        private void button1_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The weather, time, METAR, live view, taxi guide and runway camera buttons follow
        /// bDisconnect, so they are usable only while connected.
        /// </summary>
        private void setButtons(bool bConnect, bool bDisconnect, bool bFollow, bool bCancelFollow, bool bDispatch, bool bView)
        {
            this.buttonConnect.Enabled = bConnect;
            this.buttonDisconnect.Enabled = bDisconnect;
            this.bSetWeather.Enabled = bDisconnect;
            this.bSetTime.Enabled = bDisconnect;
            this.bMetar.Enabled = bDisconnect;
            this.bGeLiveView.Enabled = bDisconnect;
            this.bTaxiGuide.Enabled = bDisconnect;
            // Hidden in the constructor, the taxi guide is offered while connected.
            this.bTaxiGuide.Visible = bDisconnect;
            this.bRunwayCameras.Enabled = bDisconnect;
        }

        #region Connection_operations
        public void buttonConnect_Click(object sender, System.EventArgs e)
        {
            errorTimeout = 0;
            cycleCounter = 0;
            // The tick is also called directly, so the first attempt runs now rather than after
            // the 5000 ms interval.
            simConnectionTimer.Start();             // if Sim is absent tthis will try for a few minutes
            simConnectionTimer_Tick(null, null);
        }

        /// <summary>
        /// Makes one connection attempt per tick. At 5000 ms per tick, the give-up below comes
        /// after 121 failed attempts, about 10 minutes. Only COMException is counted, which
        /// SimConnect raises when the simulator cannot be reached. Other exceptions leave the tick.
        /// </summary>
        private void simConnectionTimer_Tick(object sender, EventArgs e)
        {
            // Cleared on every attempt, including attempts that then fail, so no object ids from
            // an earlier link survive into a new one.
            removedAi.Clear();
            airportMaps.Clear();
            viewableAIObjectIds.Clear();

            try
            {
                simconnect = new SimConnect("BellaRia", this.Handle, WM_USER_SIMCONNECT, null, 0);
                this.SimConnectActive = true;
                // Stopped as soon as the connection succeeds, so a later tick cannot open a second
                // SimConnect object over this one.
                simConnectionTimer.Stop();
                setButtons(false, true, true, false, true, true);
                // Keep this ahead of the requests below. They name DEFINITIONS and CLIENT_DATA_ID
                // ids, which SimConnect needs defined before a request uses them.
                initDataRequest();
                profile.InitializeAircraftModels();

                aiHandler = new AiHandler(simconnect);

                InitRouteFinder();

                firstCall = true;

                // The same position struct is requested twice under two request ids, once per
                // visual frame and once per second. The two request ids keep per-frame and
                // per-second packets apart.
                simconnect.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP, DEFINITIONS.AC_POSITIONSTRUCT, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.VISUAL_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                simconnect.RequestDataOnSimObject(DATA_REQUESTS.ONE_SECOND_LOOP, DEFINITIONS.AC_POSITIONSTRUCT, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                simconnect.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_TIME, DEFINITIONS.TIMEDATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                // With the CHANGED flag, a packet arrives only on frames where the client data
                // area differs from the last one sent.
                simconnect.RequestClientData(CLIENT_DATA_ID.KEY_EVENTS, DATA_REQUESTS.REQUEST_CLIENT_KEY_EVENTS, DEFINITIONS.CLIENT_KEY_EVENTS, SIMCONNECT_CLIENT_DATA_PERIOD.VISUAL_FRAME, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED, 0, 0, 0);
                // The radius argument is in metres, so 148159 reaches about 80 nautical miles
                // around the user (80 × 1852 = 148160). This request is one-shot: each call
                // returns one batch of AI aircraft data.
                simconnect.RequestDataOnSimObjectType(DATA_REQUESTS.REQUEST_ALL_AI_DATA, DEFINITIONS.AI_DATASTRUCT, Convert.ToUInt32(148159), SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT);
                triggerDataCollection = DateTime.Now;             // intentionally, becasue we want to collect data immediately after datasource has new data vailable

                ActiveControl = dataGridView1;
                dataGridView1.Focus();
                this.pictureBox1.Image = BellaRia.Properties.Resources.arkearth_e0;
                // Set 10 minutes back, so right after connecting the last METAR already counts as
                // 10 minutes old.
                lastMetar = DateTime.Now.AddMinutes(-10);
                refreshTimer.Start();
                if (profile.Datasource == DATASOURCE.OPENSKY)
                {
                    // 35 ticks at 1000 ms give a countdown of about 35 seconds while OpenSky data
                    // is collected.
                    delayCounter = 35;
                    delayTimer.Start();
                }
                if (profile.Datasource == DATASOURCE.OPENSKY)
                {
                    // Set before the thread starts, so the first WaitOne on this AutoResetEvent
                    // returns at once.
                    _signal.Set();
                    // Application.Run blocks this thread until the client window closes, so the
                    // client form runs its own message loop away from the UI thread.
                    onlineClientThread = new Thread(ThreadProcOpenSky);
                    onlineClientThread.Start();
                }
                else if (profile.Datasource == DATASOURCE.REALTRAFFIC)
                {
                    // Shown first: it clears _closeWaitDlg, which the client sets on its first data.
                    ShowWaitWindow();
                    _signal.Set();
                    onlineClientThread = new Thread(ThreadProcRealTraffic);
                    onlineClientThread.Start();
                }
                else if (profile.Datasource == DATASOURCE.FLIGHTAWARE)
                {
                    // If either credential is empty, the modal credentials dialog opens and no
                    // data thread starts on this attempt. The SimConnect link stays open.
                    if (string.IsNullOrEmpty(profile.FlightAwareUser) || string.IsNullOrEmpty(profile.FlightAwareApiKey))
                    {
                        FlightAwareCredentials FaCredWindow = new FlightAwareCredentials();
                        FaCredWindow.StartPosition = FormStartPosition.CenterParent;
                        FaCredWindow.ShowDialog(this);
                        return;
                    }
                    _signal.Set();
                    onlineClientThread = new Thread(ThreadProcFlightAware);
                    onlineClientThread.Start();
                }
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                errorTimeout++;
            }
            // Checked on every tick, including after a successful connect. errorTimeout rises only
            // on failed attempts and is reset by the Connect button.
            if (errorTimeout > 120)
            {
                simConnectionTimer.Stop();
                simConnectionTimer.Enabled = false;

                MessageBox.Show("Unable to connect to simulator!", "BellaRia",
                    MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                closeConnection();
                buttonDisconnect_Click(null, null);
            }
        }


        /// <summary>
        /// Runs on onlineClientThread. myOnlineClient is assigned here but read by
        /// buttonDisconnect_Click. Application.Run gives the client window this thread's message
        /// loop without making it modal, which under Mono would disable the main window.
        /// </summary>
        private void ThreadProcFlightAware()
        {
            myOnlineClient = new FlightAwareClient();
            myOnlineClient.ShutDownClient += new EventHandler(MyOnlineClient_ShutDownClient);
            Application.Run(myOnlineClient);
        }

        private void ThreadProcRealTraffic()
        {
            myOnlineClient = new RealTrafficClient();
            myOnlineClient.ShutDownClient += new EventHandler(MyOnlineClient_ShutDownClient);
            Application.Run(myOnlineClient);
        }

        private void ThreadProcOpenSky()
        {
            myOnlineClient = new OpenSkyClient();
            myOnlineClient.ShutDownClient += new EventHandler(MyOnlineClient_ShutDownClient);
            Application.Run(myOnlineClient);
        }

        /// <summary>
        /// event handler for the airline API client - here for sc plugin only
        /// </summary>
        private void MyOnlineClient_ShutDownClient(object sender, EventArgs e)
        {
            buttonDisconnect_Click(null, null);
        }

        /// <summary>
        /// Also reached from form closing, from the give-up path and from client shutdown, so it
        /// must work when there is no data client and no open connection.
        /// </summary>
        public void buttonDisconnect_Click(object sender, System.EventArgs e)
        {
            labelTotalFlights.Text = "0";
            if (myOnlineClient != null)
            {
                myOnlineClient.RequestStop();
            }

            CloseWaitWindow();

            closeConnection();
            removedAi.Clear();
            deletedAi.Clear();
            airportMaps.Clear();
            // The next connection reads the user aircraft again.
            airFile = null;
            dsConnectionTimer.Stop();
            viewableAIObjectIds.Clear();
            dataGridView1.Rows.Clear();
            this.simConnectionTimer.Stop();
            geLiveActive = false;
            profile.ResetVirtualHelipads();
            // Stopped, so its route timer no longer takes results, and dropped, so the next connect
            // builds a new handler on the new SimConnect object.
            if (aiHandler != null)
            {
                aiHandler._StopMe = true;
            }
            aiHandler = null;
            setButtons(true, false, false, false, false, false);
        }
        #endregion

    }

}
