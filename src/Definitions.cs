/*
 * Keeps the program's shared settings and lookup data on one object, built on first access through
 * Instance. The constructor creates the working folders, names the log files and opens the SQLite
 * database that the runway, routing and transponder handlers share. ReadXML then loads the profile
 * and the XML side databases, ReadAircraftDatabase loads the model mapping file picked by
 * AiModelsType, and InitializeAircraftModels scans the installed liveries. Most properties forward
 * to the Parameters object, so WriteXML saves them together. Choosing a model for an aircraft runs
 * through staged fallbacks, and every stage relies on aiDB, icaoDB, transponderDB and the livery
 * scan already being loaded.
 */
using BellaRia.Database;
using BellaRia.OfflineTraffic;
using BellaRia.RunwayCam;
using BellaRia.UserAdjustment;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Process = System.Diagnostics.Process;

namespace BellaRia
{
    /// <summary>
    /// The private constructor and the static Instance property give one shared object. The static
    /// fields below are process-wide constants and switches, and can be read without creating it.
    /// </summary>
    public class Definitions
    {
        public static int dbversion = 23;

        public static string simName = "FSX";
        /// <summary>
        /// Appended both to the folder name under Documents and to the folder name under local
        /// application data, so each suffix gets its own pair of folders.
        /// </summary>
        public static string configDirSuffix = "_SE";

        public static bool RestrictModesByDatasource = true;

        //regular logging
        public static bool logCreates = false;
        public static bool logRemoves = false;
        public static bool logCollisions = false;
        public static bool logDataStream = false;
        public static bool logWaypoints = false;
        public static bool logSendWaypoints = false;
        public static bool logAiPlans = false;
        public static bool kmlRealRoute = false;
        public static bool logViewables = false;
        public static bool logSimo = false;
        /// <summary>
        /// When true, logIt prints to the console and writes nothing to logFileName.
        /// </summary>
        static bool LogToConsole = false;
        public static bool logRoutes = false;

        public static int maxWpsInFlightplan = 800;

        // needs to be max. 7 digits
        public static uint createId = 9999999;

        public static string DEFAULT_PILOT_CAM = "001: Main view";
        public static string GROUND_ASSET_OBSERVER = "LLTX Ground Asset Cam";

        /// <summary>
        /// Backing field for Instance. It stays null until the first access finishes the
        /// constructor without an exception.
        /// </summary>
        private static Definitions instance;
        /// <summary>
        /// The persisted settings object, read by nearly every property below. ReadXML replaces it
        /// with a deserialized or fresh Parameters, so values set on the old object before ReadXML
        /// are dropped.
        /// </summary>
        public Parameters parameters;

        /// <summary>
        /// Set in the constructor as "Major.MM bBB". For example, assembly version 2.3.45 gives
        /// "2.03 b45".
        /// </summary>
        public string version;

        public string modelDatabasePath;
        public string configPath;
        public string configFile;
        public string aircraftFile;
        public string icaoFile;
        public string icao24DbFile;
        /// <summary>
        /// Path of the SQLite file under configPath. The constructor fills it from the shipped copy
        /// when it is missing or fails the version check.
        /// </summary>
        public string dataBaseFile;
        public string offlineModelsFile;
        public string userAdjustmentsDbFile;

        /// <summary>
        /// Contains the second the instance was built, so each process run writes a new log file.
        /// logIt appends to it.
        /// </summary>
        public string logFileName;
        public string createLogFileName;

        public String documentsPath;
        public string simDocumentsPath;

        /// <summary>
        /// Fixed en-US culture, used when the seconds are formatted in GetLatStr and GetLonStr so
        /// the decimal separator is always a point.
        /// </summary>
        public System.Globalization.CultureInfo culture;
        public System.Globalization.NumberFormatInfo numberFormat;

        public string defaultPath;

        public AiModelDatabase aiDB;
        public DefaultAcModels defaultDb;
        public OfflineModelDB offlineDB;
        public IcaoAssignmentDatabase icaoDB;
        public Icao24AssignmentDatabase transponderDB;
        public UserAdjustmentsDB userAdjustDB;

        /// <summary>
        /// The single open connection that rwDB, routeDB and transDB are built on. CloseDatabase
        /// closes it.
        /// </summary>
        private SQLiteConnection m_dbConnection;
        public RunwayInformationDbHandler rwDB;
        public RoutingDbHandler routeDB;
        public TransponderDbHandler transDB;

        /// <summary>
        /// Seeded from the hash of a new Guid, not from the clock. Every random model and livery
        /// pick in this class draws from it.
        /// </summary>
        Random rnd;

        /// <summary>
        /// Null until InitializeAircraftModels runs. IsAircraftTitleValid reads its liveryData
        /// without a null check, so the scan must come before any model lookup that validates
        /// titles.
        /// </summary>
        private SimObjectFinder soFinder;

        #region live edit parameters
        /// <summary>
        /// The members in this region are fields of this object and not of parameters, so WriteXML
        /// does not save them and they start empty or at their defaults on each run.
        /// </summary>
        public String FlightAwareUser { get; set; }
        public String FlightAwareApiKey { get; set; }
        public List<String> AircraftCameras = new List<string>();

        #region altitude correction
        /// <summary>
        /// Sea-level pressure in hectopascals, read by GetPressureAltCorrectionQnh. It is kept here
        /// and not in parameters, so it is never written to the profile.
        /// </summary>
        public double qnh = 1013.0f;
        #endregion

        #endregion

        #region gauge editable properties

        public double GeFollowAltitude;
        #endregion

        #region LLTX Cesium
        public bool GeLiveShowTaxiMaps;
        #endregion

        #region MAIN

        public static double gInFtPerSec = 29.52756; //9.80665m/s2

        // CSV character
        public static char CsvChar = ';';
        public static int NetworkTimeout = 60;

        // Nautical Mile in feet and meters
        public static double NmInFeet = 6076.12;
        public static double NmInMeters = 1852.0;

        // feet in meters
        public static double FeetInMeters = 0.3048;
        /// <summary>
        /// Computed from FeetInMeters, which works only because static initializers run in textual
        /// order and FeetInMeters is declared above it. 1 / 0.3048 ≈ 3.28084.
        /// </summary>
        public static double MetersInFeet = 1d / FeetInMeters;

        // speed conversion
        public static double FeetPerSecondInKnots = 0.592484;
        public static double KnotsInFeetPerSecond = 1.6878092;
        public static double MetersPerSecondInKnots = 1.94384;

        // recognized special airline codings
        public static AirlineCode privCode = new AirlineCode("PRIV", "H", "Private");
        public static AirlineCode milCode = new AirlineCode("ZULU", "Z", "Military");

        //chaser as default - don't change!
        public static string defaultChaserModel = "Melbetra Helicopter Chaser";

        // taxilight models to use
        public static string[] TaxilightModels = new string[] {
            "LLTX_Taxilight_YLW_FLASH",
            "LLTX_Taxilight_RED"
        };

        #region experimental

        //Controller mode AI count
        public static int CUSTOM_MODELS = 0;
        /// <summary>
        /// Together with CUSTOM_MODELS (0), these are the values ReadAircraftDatabase compares
        /// AiModelsType against to choose the aircraft XML file name. They are mutable statics, so
        /// the comparison uses whatever they hold at that moment.
        /// </summary>
        public static int MT6_MODELS = 1;
        public static int UT2_MODELS = 2;
        public static int WOAI_MODELS = 3;
        public static int UTLIVE_MODELS = 4;
        public static int BVAI_MODELS = 5;
        public static int FLAI_MODELS = 6;
        public static int AIGAIM_MODELS = 7;
        #endregion

        #endregion

        /// <summary>
        /// Creates the list the first time it is read when the loaded Parameters has none, for
        /// example from a profile XML without observers. Callers never get null.
        /// </summary>
        public List<RunwayCam.Observer> SavedObservers {
            get {
                if (parameters.savedObservers == null)
                    parameters.savedObservers = new List<RunwayCam.Observer>();
                return parameters.savedObservers;
            }
        }

        /// <summary>
        /// Deletes any observer with the same szName before adding, so saving replaces by name. The
        /// list holds one entry per name as long as every add goes through here.
        /// </summary>
        public void SaveObserver(RunwayCam.Observer obs) {
            DeleteObserver(obs);
            SavedObservers.Add(obs);
        }

        /// <summary>
        /// Only the first observer whose name matches is removed. The break is required because
        /// removing from a List during foreach makes the next iteration throw.
        /// </summary>
        public void DeleteObserver(RunwayCam.Observer obs) {
            foreach (var so in SavedObservers) {
                if (so.szName.Equals(obs.szName)) {
                    SavedObservers.Remove(so);
                    break;
                }
            }
        }

        /// <summary>
        /// Compares by szName only, so a different Observer object with the same name counts as
        /// saved.
        /// </summary>
        public bool IsObserverSaved(RunwayCam.Observer obs) {
            foreach (var so in SavedObservers) {
                if (so.szName.Equals(obs.szName)) {
                    return true;
                }
            }
            return false;
        }

        private Definitions()
        {
            // The entry assembly's version is read three times. Minor and Build are padded by
            // make2Digits, so Build 7 gives "b07" and Build 123 gives "b123".
            version = Assembly.GetEntryAssembly().GetName().Version.Major + "." + make2Digits(Assembly.GetEntryAssembly().GetName().Version.Minor) + " b" + make2Digits(Assembly.GetEntryAssembly().GetName().Version.Build);

            parameters = new Parameters();

            culture = new System.Globalization.CultureInfo("en-US");
            numberFormat = culture.NumberFormat;

            //default profile -below documents/BellaRia
            documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar.ToString() + "BellaRia" + configDirSuffix + " Files";
            // For example "<Documents>\BellaRia_SE Files" with the default suffix. It is created
            // if missing so that the log and the XML databases can be written there.
            if (!Directory.Exists(documentsPath))
            {
                Directory.CreateDirectory(documentsPath);
            }

            // The trailing separator is added after the existence check because the log names
            // below are built by string concatenation. Path.Combine, used further down, works with
            // or without it.
            documentsPath = documentsPath + Path.DirectorySeparatorChar.ToString();
            // Year, then month, day, hour, minute and second, each padded to two digits by
            // make2Digits, so month 3 becomes "03" and the name sorts by time.
            logFileName = documentsPath + "BellaRia_log_" + DateTime.Now.Year + make2Digits(DateTime.Now.Month) + make2Digits(DateTime.Now.Day) + make2Digits(DateTime.Now.Hour) + make2Digits(DateTime.Now.Minute) + make2Digits(DateTime.Now.Second) + ".txt";
            // Fixed name, so each WriteCreateLog call replaces the previous dump.
            createLogFileName = documentsPath + "BellaRia_CreateLog.txt";

            // we only use the xml in here
            simDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // new path in appdata
            configPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar.ToString() + "MELBETRA_SI" + Path.DirectorySeparatorChar.ToString() + "BellaRia" + configDirSuffix;
            // On a fresh install the folder is only created. Otherwise leftover flight plan (.pln)
            // and .hdf files from earlier runs are deleted.
            if (!Directory.Exists(configPath))
            {
                Directory.CreateDirectory(configPath);
            }
            else
            {
                // get rid of old plans and hdf
                DirectoryInfo di = new DirectoryInfo(configPath);
                // Each delete is attempted on its own and failures are ignored, so a file that is
                // locked stays and the constructor continues.
                foreach (FileInfo file in di.GetFiles("*.pln"))
                {
                    try { file.Delete(); } catch { }
                }
                foreach (FileInfo file in di.GetFiles("*.hdf"))
                {
                    try { file.Delete(); } catch { }
                }
            }

            // A relative path, resolved against the current working directory, as are icaoFile and
            // the shipped database copy.
            modelDatabasePath = "Default";

            // The profile and the SQLite file live under local application data. The transponder,
            // user adjustment and offline model XML files live under Documents. icaoFile stays
            // relative to the install folder.
            configFile = Path.Combine(configPath, "BellaRia_DefaultProfile.xml");
            icaoFile = Path.Combine(modelDatabasePath, "BellaRia_ICAO_DB.XML");
            icao24DbFile = Path.Combine(documentsPath, "BellaRia_TRANSPONDER_DB.XML");
            userAdjustmentsDbFile = Path.Combine(documentsPath, "BellaRia_USER_DB.XML");
            offlineModelsFile = Path.Combine(documentsPath, "BellaRia_OFFLINE_MODELS_DB.XML");
            dataBaseFile = Path.Combine(configPath, "LLTX_Database.sqlite");
            // The shipped database is looked up under "Default" in the current working directory,
            // so the process must start from the install folder. modelDatabasePath and icaoFile
            // are also relative to that folder. A missing shipped copy is logged like any other
            // database error.
            try
            {
                if (!File.Exists(dataBaseFile))
                {
                    File.Copy(
                        Path.Combine(Path.Combine(Directory.GetCurrentDirectory(), "Default"),
                                                                     "LLTX_Database.sqlite"),
                                                                     dataBaseFile);
                }
                // With the version check on, a mismatch makes OpenDataBase close the connection
                // and return false. The shipped copy then overwrites the local file and is
                // reopened without the check, so its contents are used whatever version it
                // carries.
                if (!OpenDataBase(dataBaseFile, true))
                {
                    // overwrite database
                    File.Copy(
                        Path.Combine(Path.Combine(Directory.GetCurrentDirectory(), "Default"),
                        "LLTX_Database.sqlite"),
                        dataBaseFile,
                        true);
                    // reopen database
                    OpenDataBase(dataBaseFile, false);
                }
            }
            catch (Exception e)
            {
                // logFileName is already assigned above, so database errors during construction
                // still reach the log file.
                logIt("Database file error: " + e.Message);
            }
            // Outside the try block, so the random source exists even when database setup fails.
            rnd = new Random(Guid.NewGuid().GetHashCode());
        }

        public static Definitions Instance
        {
            get
            {
                // The first access runs the whole constructor: folder creation, cleanup and
                // opening the database. If the constructor throws outside its try block, instance
                // stays null and the next access tries again.
                if (instance == null) instance = new Definitions();
                return instance;
            }
        }

        /// <summary>
        /// Opens databaseFile, creating an empty SQLite file first if it does not exist. When
        /// versionCheck is false, or the version handler accepts the file, the three handlers are
        /// rebuilt on the new connection and transDB is initialised; otherwise the connection is
        /// closed and false is returned, and the handlers from any earlier open stay in place.
        /// </summary>
        public bool OpenDataBase(String databaseFile, bool versionCheck)
        {
            if (!File.Exists(databaseFile))
            {
                SQLiteConnection.CreateFile(databaseFile);
            }
            m_dbConnection =
                new SQLiteConnection("Data Source=" + databaseFile + ";Version=3;");
            m_dbConnection.Open();
            VersionDbHandler versionCheckDb = new VersionDbHandler(m_dbConnection);
            // Short-circuit evaluation: with versionCheck false, IsVersionOK is never called.
            if (!versionCheck || versionCheckDb.IsVersionOK())
            {
                rwDB = new RunwayInformationDbHandler(m_dbConnection);
                routeDB = new RoutingDbHandler(m_dbConnection);
                transDB = new TransponderDbHandler(m_dbConnection);
                transDB.Initialize();
                return true;
            }
            m_dbConnection.Close();
            return false;
        }

        /// <summary>
        /// Does nothing when no connection was ever opened.
        /// </summary>
        public void CloseDatabase()
        {
            if (m_dbConnection != null)
            {
                m_dbConnection.Close();
            }
        }

        /// <summary>
        /// Builds a new SimObjectFinder and scans right away. Calling it again replaces the earlier
        /// livery list with a fresh scan, and later title checks see only the new list.
        /// </summary>
        public void InitializeAircraftModels()
        {
            soFinder = new SimObjectFinder();
            soFinder.Scan();
        }

        /// <summary>
        /// This and most properties below forward to parameters, so their values are saved by
        /// WriteXML and restored by ReadXML. A value set before ReadXML runs is lost when
        /// parameters is replaced.
        /// </summary>
        public OPERATION_MODE mode
        {
            get { return parameters.mode; }
            set { parameters.mode = value; }
        }

        public bool Autostart
        {
            get { return parameters.autoStart; }
            set { parameters.autoStart = value; }
        }

        public int AiModelsType
        {
            get { return parameters.aiModelsType; }
            set { parameters.aiModelsType = value; }
        }

        public bool RemoveDefault
        {
            get { return parameters.removeDefault; }
            set { parameters.removeDefault = value; }
        }

        public string OpenSkyUrl
        {
            get { return parameters.openSkyUrl; }
            set { parameters.openSkyUrl = value; }
        }

        public string RealTrafficUrl
        {
            get { return parameters.realTrafficUrl; }
            set { parameters.realTrafficUrl = value; }
        }

        /// <summary>
        /// Forwards to the qnh field, not to parameters, so it is not part of the saved profile.
        /// </summary>
        public double QNH
        {
            get { return qnh; }
            set { qnh = value; }
        }

        public bool SuspendRefresh
        {
            get { return parameters.suspendRefresh; }
            set { parameters.suspendRefresh = value; }
        }

        /// <summary>
        /// Standard pressure altitude relation: feet = 145366.45 × (1 − (QNH / 1013.25)^0.190284).
        /// QNH 1013.25 gives 0, the default 1013.0 gives about 7 ft, and 1003.25 gives about 274
        /// ft. A QNH below standard gives a positive result. Instance is this same object once
        /// construction has finished.
        /// </summary>
        public double GetPressureAltCorrectionQnh()
        {
            return (1 - Math.Pow(Instance.QNH / 1013.25, 0.190284)) * 145366.45;
        }

        public double LowerAltitudeRange
        {
            get { return parameters.lowerAltitudeRange; }
            set { parameters.lowerAltitudeRange = value; }
        }

        public bool LowerAltitudeLimit
        {
            get { return parameters.lowerAltitudeLimit; }
            set { parameters.lowerAltitudeLimit = value; }
        }

        public ROUTING_TYPE RouteType
        {
            get { return parameters.routeType; }
            set { parameters.routeType = value; }
        }

        public SIMAI_OPMODE SimAiTaxiIn
        {
            get { return parameters.simAiTaxiIn; }
            set { parameters.simAiTaxiIn = value; }
        }

        public SIMAI_OPMODE SimAiTakeOff
        {
            get { return parameters.simAiTakeoff; }
            set { parameters.simAiTakeoff = value; }
        }

        public bool AutoAdjustRange
        {
            get { return parameters.autoAdjustRange; }
            set { parameters.autoAdjustRange = value; }
        }

        public string AdsbExUrl
        {
            get { return parameters.adsbExUrl; }
            set { parameters.adsbExUrl = value; }
        }

        public string FlightAwareUrl
        {
            get { return parameters.flightAwareUrl; }
            set { parameters.flightAwareUrl = value; }
        }

        public string MetarUrl
        {
            get { return parameters.metarUrl; }
            set { parameters.metarUrl = value; }
        }

        public string TimeUrl
        {
            get { return parameters.timeUrl; }
            set { parameters.timeUrl = value; }
        }

        public double FlightAwareFeeClass2
        {
            get { return parameters.flightAwareFeeClass2; }
            set { parameters.flightAwareFeeClass2 = value; }
        }

        public double FlightAwareFeeClass3
        {
            get { return parameters.flightAwareFeeClass3; }
            set { parameters.flightAwareFeeClass3 = value; }
        }

        public double AutoSpotMinutes
        {
            get { return parameters.autoSpotMinutes; }
            set { parameters.autoSpotMinutes = value; }
        }

        public bool AutoSpotPreferLanding
        {
            get { return parameters.autoSpotPreferLanding; }
            set { parameters.autoSpotPreferLanding = value; }
        }

        public bool AutoSpotPreferTakeoff
        {
            get { return parameters.autoSpotPreferTakeoff; }
            set { parameters.autoSpotPreferTakeoff = value; }
        }

        public bool AutoSpotIncludeTaxi
        {
            get { return parameters.autoSpotIncludeTaxi; }
            set { parameters.autoSpotIncludeTaxi = value; }
        }

        public bool AutoSpotPreferPushPark
        {
            get { return parameters.autoSpotPreferPushPark; }
            set { parameters.autoSpotPreferPushPark = value; }
        }

        public string DefaultAirliner {
            get { return parameters.defaultAirliner; }
            set { parameters.defaultAirliner = value; }
        }

        public string DefaultProp
        {
            get { return parameters.defaultProp; }
            set { parameters.defaultProp = value; }
        }

        public string DefaultGA
        {
            get { return parameters.defaultGA; }
            set { parameters.defaultGA = value; }
        }

        public string DefaultHelo
        {
            get { return parameters.defaultHelo; }
            set { parameters.defaultHelo = value; }
        }

        public string DefaultTwin
        {
            get { return parameters.defaultTwin; }
            set { parameters.defaultTwin = value; }
        }

        public string DefaultRegional
        {
            get { return parameters.defaultRegional; }
            set { parameters.defaultRegional = value; }
        }

        public string DefaultBusiJet
        {
            get { return parameters.defaultBusiJet; }
            set { parameters.defaultBusiJet = value; }
        }

        public bool AddStaticAircraft
        {
            get { return parameters.addStaticAircraft; }
            set { parameters.addStaticAircraft = value; }
        }

        public bool AllowLiveGa
        {
            get { return parameters.allowLiveGa; }
            set { parameters.allowLiveGa = value; }
        }

        public int staticAircraftPercentage
        {
            get { return parameters.staticAircraftPercentage; }
            set { parameters.staticAircraftPercentage = value; }
        }

        /// <summary>
        /// This is for debugging
        /// </summary>
        /// <param name="createdAi"></param>
        internal void WriteCreateLog(List<string> createdAi)
        {
            // Opens with append set to false, so each call replaces the whole file with the lines
            // given.
            using (StreamWriter writer = new StreamWriter(createLogFileName, false))
            {
                foreach (string line in createdAi)
                {
                    writer.WriteLine(line);
                }
            }
        }

        public bool StaticByGateCodes
        {
            get { return parameters.staticByGateCodes; }
            set { parameters.staticByGateCodes = value; }
        }

        public bool AutoRefreshWeather
        {
            get { return parameters.autoRefreshWeather; }
            set { parameters.autoRefreshWeather = value; }
        }

        public bool SpreadOutCreates
        {
            get { return parameters.spreadOutCreates; }
            set { parameters.spreadOutCreates = value; }
        }

        public bool PreventEngineShutdown
        {
            get { return parameters.preventEngineShutdown; }
            set { parameters.preventEngineShutdown = value; }
        }

        public bool AutoRefreshTime
        {
            get { return parameters.autoRefreshTime; }
            set { parameters.autoRefreshTime = value; }
        }

        public bool LltxIsNetworked
        {
            get { return parameters.lltxIsNetworked; }
            set { parameters.lltxIsNetworked = value; }
        }

        public bool UseLongAirlineNames
        {
            get { return parameters.useLongAirlineNames; }
            set { parameters.useLongAirlineNames = value; }
        }

        public bool AddFlightInfo
        {
            get { return parameters.addFlightInfo; }
            set { parameters.addFlightInfo = value; }
        }

        public bool AllowArtificialAi
        {
            get { return parameters.allowArtificialAi; }
            set { parameters.allowArtificialAi = value; }
        }

        public double ParkingTime
        {
            get { return parameters.parkingTime; }
            set { parameters.parkingTime = value; }
        }

        public bool StaticAirliners
        {
            get { return parameters.staticAirliners; }
            set { parameters.staticAirliners = value; }
        }

        public bool StaticMilitary
        {
            get { return parameters.staticMilitary; }
            set { parameters.staticMilitary = value; }
        }

        public bool StaticHelos
        {
            get { return parameters.staticHelos; }
            set { parameters.staticHelos = value; }
        }

        public bool StaticGA
        {
            get { return parameters.staticGA; }
            set { parameters.staticGA = value; }
        }

        public bool ShowPushbackTug
        {
            get { return parameters.showPushbackTug; }
            set { parameters.showPushbackTug = value; }
        }

        public bool ShowEngineExhaust
        {
            get { return parameters.showEngineExhaust; }
            set { parameters.showEngineExhaust = value; }
        }

        public bool ShowMarshaller
        {
            get { return parameters.showMarshaller; }
            set { parameters.showMarshaller = value; }
        }

        public string LltxRemotePath
        {
            get { return parameters.lltxRemotePath; }
            set { parameters.lltxRemotePath = value; }
        }

        public string LltxLocalPath
        {
            get { return parameters.lltxLocalPath; }
            set { parameters.lltxLocalPath = value; }
        }

        public bool GeIsNetworked
        {
            get { return parameters.geIsNetworked; }
            set { parameters.geIsNetworked = value; }
        }
        // export of glider planes
        public string GeRemotePath
        {
            get { return parameters.geRemotePath; }
            set { parameters.geRemotePath = value; }
        }

        // export of live planes
        public string GeLivePath
        {
            get
            {
                // An empty path falls back to documentsPath and is stored, so the next WriteXML
                // saves it. A null value would throw on Length, so geLivePath must not be null.
                if (parameters.geLivePath.Length == 0)
                {
                    parameters.geLivePath = documentsPath;
                }
                return parameters.geLivePath;
            }
            set { parameters.geLivePath = value; }
        }



        public int GeLiveInterval
        {
            get { return parameters.geLiveInterval; }
            set { parameters.geLiveInterval = value; }
        }

        public bool GeAutoStart
        {
            get { return parameters.geAutoStart; }
            set { parameters.geAutoStart = value; }
        }

        public bool GeLiveShowUser
        {
            get { return parameters.geLiveShowUser; }
            set { parameters.geLiveShowUser = value; }
        }

        public bool GeShowUserRoute
        {
            get { return parameters.geShowUserRoute; }
            set { parameters.geShowUserRoute = value; }
        }

        public bool GeRouteExtrude
        {
            get { return parameters.geRouteExtrude; }
            set { parameters.geRouteExtrude = value; }
        }

        public bool GeFollowUser
        {
            get { return parameters.geFollowUser; }
            set { parameters.geFollowUser = value; }
        }

        public bool GeLiveShowRoutes
        {
            get { return parameters.geLiveShowRoutes; }
            set { parameters.geLiveShowRoutes = value; }
        }

        public bool GeLiveShowAllRoutes
        {
            get { return parameters.geLiveShowAllRoutes; }
            set { parameters.geLiveShowAllRoutes = value; }
        }

        public int GeRouteTimelength
        {
            get { return parameters.geRouteTimelength; }
            set { parameters.geRouteTimelength = value; }
        }

        public int DampeningFactor
        {
            get { return parameters.dampeningFactor; }
            set { parameters.dampeningFactor = value; }
        }

        public int ForwardAccuracy
        {
            get { return parameters.forwardAccuracy; }
            set { parameters.forwardAccuracy = value; }
        }

        public int SidewaysAccuracy
        {
            get { return parameters.sidewaysAccuracy; }
            set { parameters.sidewaysAccuracy = value; }
        }

        public int VerticalAccuracy
        {
            get { return parameters.verticalAccuracy; }
            set { parameters.verticalAccuracy = value; }
        }

        public DATASOURCE Datasource
        {
            get { return parameters.datasource; }
            set { parameters.datasource = value; }
        }


        public double HybridApproachThreshold
        {
            get { return parameters.hybridApproachThreshold; }
            set { parameters.hybridApproachThreshold = value; }
        }

        public bool HybridDepartureSwitchByDist
        {
            get { return parameters.hybridDepartureSwitchByDist; }
            set { parameters.hybridDepartureSwitchByDist = value; }
        }

        public double HybridDepartureThresholdDist
        {
            get { return parameters.hybridDepartureThresholdDist; }
            set { parameters.hybridDepartureThresholdDist = value; }
        }

        public double HybridDepartureThresholdAlt
        {
            get { return parameters.hybridDepartureThresholdAlt; }
            set { parameters.hybridDepartureThresholdAlt = value; }
        }

        /// <summary>
        /// Linear search for the first model whose modelName equals title exactly, case-sensitive.
        /// It returns null when aiDB is not loaded or nothing matches.
        /// </summary>
        public AiModel GetModelFromDatabase(string title)
        {
            // Without a model database no title is found.
            if (aiDB == null)
            {
                return null;
            }
            foreach (var am in aiDB.models)
            {
                // An exception from a single entry, such as a null modelName, only skips that
                // entry and the search goes on.
                try
                {
                    if (am.modelName.Equals(title))
                    {
                        return am;
                    }
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Matches the aircraft's tail number against the ATC ids of the scanned liveries after
        /// upper-casing both and removing spaces. Because Contains is used, "d-abcd" matches a
        /// livery id of "D-ABCD" and also "XD-ABCDE". The first match in liveryData order wins.
        /// Liveries with a panel are skipped, and the title is left unchanged when nothing matches.
        /// </summary>
        public void SetTitleByTailnumber(AiAircraft aicft)
        {
            if (soFinder != null && aicft.tailnumber != null && aicft.tailnumber.Length > 0)
            {
                String atcid = aicft.tailnumber.ToUpper().Replace(" ", "");
                foreach (var ld in soFinder.liveryData)
                {
                    if (!ld.hasPanel && ld.atcid != null && ld.atcid.ToUpper().Replace(" ", "").Contains(atcid))
                    {
                        aicft.title = ld.title;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Picks a title for aicft by trying stages in order, returning as soon as one yields
        /// candidates. The stages are: unknown airline by type, or airline plus type; other models
        /// of the airline that suit the route; any model of the type; gliders; live GA or military
        /// offline models; the default model list; and finally the defaults by altitude and speed.
        /// Range and runway length are taken from the first matching icaoDB aircraft code.
        /// </summary>
        public void GetModelFromDatabase(AiAircraft aicft)
        {
            // Range 2000 and runway length 5000 stay in place whenever the chosen type has no
            // entry in icaoDB.AircraftCodes, and also for the glider and offline-model outcomes.
            aicft.modelNotFound = false;

            //set defaults in case model lookup fails -> have to be overwritten
            aicft.range = 2000;
            aicft.runwayLength = 5000;

            // empty lists
            List<AiScore> alternativeModeList = new List<AiScore>();

            if (aiDB != null)
            {
                if (logCreates)
                {
                    logIt("GetModelFromDatabase " + aicft.callsign + " <" + aicft.displayedType + ">");
                }
                // Stage one, for an airline that GetAirlineForFlight could not resolve. It takes
                // every valid, non-exclusive model whose type mappings contain the upper-cased
                // type. If any part of this test fails, including AllowArtificialAi being off,
                // control goes to the else branch, where "N/A" is matched against airlineMapping
                // like any other code.
                if (aicft.airline.ICAO.Equals("N/A") && AllowArtificialAi && aicft.displayedType != null && aicft.displayedType.Length > 0)
                {
                    foreach (var am in aiDB.models)
                    {
                        if (am.typeMappings.Contains(aicft.displayedType.ToUpper()) && IsAircraftTitleValid(am.modelName) && !IsModelExclusive(am))
                        {
                            AiScore als = new AiScore(am.modelName, am.atcAirline, am.IsCargoPlane);
                            als.modelName = am.modelName;
                            als.airline = am.atcAirline;
                            // The model's first mapping is used, which can differ from the
                            // reported type. For example, mappings "B738;B737" and reported type
                            // "B737" give icao "B738", and displayedType is overwritten with it
                            // below.
                            als.icao = am.typeMappings[0];
                            alternativeModeList.Add(als);
                        }
                    }
                    // set chosen model
                    if (alternativeModeList.Count > 0)
                    {
                        // Every candidate has the same chance. For example, with 3 candidates
                        // Next(3) returns 0, 1 or 2.
                        int i = rnd.Next(alternativeModeList.Count);
                        foreach (var code in icaoDB.AircraftCodes)
                        {
                            if (code.ICAO.ToUpper().Equals(alternativeModeList[i].icao))
                            {
                                // Half the code's Range is used. For example, a Range of 3000
                                // gives aicft.range 1500.
                                aicft.range = code.Range / 2;
                                aicft.runwayLength = code.RunwayLength;
                                break;
                            }
                        }
                        aicft.title = alternativeModeList[i].modelName;
                        aicft.atcAirline = alternativeModeList[i].airline;
                        aicft.displayedType = alternativeModeList[i].icao;
                        aicft.isCargoPlane = alternativeModeList[i].isCargo;
                        if (logCreates)
                        {
                            logIt("returned " + aicft.title);
                        }
                        return;
                    }
                }
                else
                {
                    // 2) find based on ICAO + airline
                    if (aicft.displayedType != null && aicft.displayedType.Length > 0)
                    {
                        // Stage two needs both the type in the model's mappings and an exact match
                        // between airlineMapping and the airline's ICAO code. Only stage two keeps
                        // the reported type rather than the model's first mapping as the icao.
                        foreach (var am in aiDB.models)
                        {
                            if (am.typeMappings.Contains(aicft.displayedType.ToUpper()) && am.airlineMapping.Equals(aicft.airline.ICAO) && IsAircraftTitleValid(am.modelName) && !IsModelExclusive(am))
                            {
                                AiScore als = new AiScore(am.modelName, am.atcAirline, am.IsCargoPlane);
                                als.icao = aicft.displayedType.ToUpper();
                                alternativeModeList.Add(als);
                            }
                        }
                        // set chosen model
                        if (alternativeModeList.Count > 0)
                        {
                            int i = rnd.Next(alternativeModeList.Count);
                            aicft.title = alternativeModeList[i].modelName;
                            aicft.atcAirline = alternativeModeList[i].airline;
                            aicft.displayedType = alternativeModeList[i].icao;
                            aicft.isCargoPlane = alternativeModeList[i].isCargo;
                            // Setting title before looking up the code makes no difference, since
                            // the lookup uses only the candidate's icao.
                            foreach (var code in icaoDB.AircraftCodes)
                            {
                                if (code.ICAO.ToUpper().Equals(alternativeModeList[i].icao))
                                {
                                    aicft.range = code.Range / 2;
                                    aicft.runwayLength = code.RunwayLength;
                                    break;
                                }
                            }
                            if (logCreates)
                            {
                                logIt("returned " + aicft.title);
                            }
                            return;
                        }
                    }
                    // 3) now search other models of the airline that fit the route distance
                    if (AllowArtificialAi)
                    {
                        // no positive result - ok, then we have to search for alternatives
                        if (logCreates)
                        {
                            // Stage three is reached when stage two found nothing. It ignores the
                            // reported type and looks at every model of the same airline.
                            logIt("No regular AC found, " + aicft.airline.ICAO);
                        }
                        // Route length in nautical miles between the two airports from the runway
                        // database. It stays 0 when either airport is unknown, which switches off
                        // the range filter below.
                        double distF = 0;
                        AirportInformation from = rwDB.GetAirport(aicft.fromICAO);
                        AirportInformation to = rwDB.GetAirport(aicft.toICAO);
                        if (from != null && to != null)
                            distF = GeoCalc.distanceFeet(from.MyLocation, to.MyLocation) / NmInFeet;
                        // search other models for current airlines
                        foreach (var am in aiDB.models)
                        {
                            if (am.airlineMapping.Equals(aicft.airline.ICAO) && IsAircraftTitleValid(am.modelName) && !IsModelExclusive(am))
                            {
                                double airRange = 0.0;
                                foreach (var code in icaoDB.AircraftCodes)
                                {
                                    if (am.typeMappings.Contains(code.ICAO.ToUpper()))
                                    {
                                        // 90% of the Range of the first code, in icaoDB order,
                                        // that appears in the model's mappings. It stays 0 when
                                        // the model's types have no code, and such models are
                                        // never filtered out.
                                        airRange = code.Range * 0.9;
                                        break;
                                    }
                                }
                                // Skips a model that cannot reach the destination or is far too
                                // large for a short hop. On a 1200 nm route, Range 3000 gives 2700
                                // and is kept, while Range 1000 gives 900 and is skipped. On a 500
                                // nm route, Range 6000 gives 5400, which is above 5000, so it is
                                // skipped.
                                if (distF != 0 && (airRange != 0 && (airRange < distF || (distF < 1000.0 && airRange > 5000.0))))
                                    continue;
                                AiScore als = new AiScore(am.modelName, am.atcAirline, am.IsCargoPlane);
                                // Models with no type mappings are still added, but without an
                                // icao being set, so the code lookup below cannot match them.
                                if (am.typeMappings.Count > 0)
                                {
                                    als.icao = am.typeMappings[0];
                                }
                                alternativeModeList.Add(als);
                            }
                        }
                        // set chosen model
                        if (alternativeModeList.Count > 0)
                        {
                            int i = rnd.Next(alternativeModeList.Count);
                            foreach (var code in icaoDB.AircraftCodes)
                            {
                                if (code.ICAO.ToUpper().Equals(alternativeModeList[i].icao))
                                {
                                    aicft.range = code.Range / 2;
                                    aicft.runwayLength = code.RunwayLength;
                                    break;
                                }
                            }
                            aicft.title = alternativeModeList[i].modelName;
                            aicft.atcAirline = alternativeModeList[i].airline;
                            aicft.displayedType = alternativeModeList[i].icao;
                            aicft.isCargoPlane = alternativeModeList[i].isCargo;
                            if (logCreates)
                            {
                                logIt("returned " + aicft.title);
                            }
                            return;
                        }
                    }
                }
            }

            // Fourth stage: any model of the reported type, ignoring the airline. It is reached
            // when every stage above came up empty; without aiDB it is skipped.
            if (aiDB != null && AllowArtificialAi && aicft.displayedType != null && aicft.displayedType.Length > 0)
            {
                //try any airliner
                if (logCreates)
                {
                    logIt("No alternative AC found, " + aicft.airline.ICAO);
                }
                // search any other model that fits
                foreach (var am in aiDB.models)
                {
                    // Same test as stage one, but here the reported airline is ignored and the
                    // candidate list is empty, because every stage that added candidates has
                    // already returned.
                    if (am.typeMappings.Contains(aicft.displayedType.ToUpper()) && IsAircraftTitleValid(am.modelName) && !IsModelExclusive(am))
                    {
                        AiScore als = new AiScore(am.modelName, am.atcAirline, am.IsCargoPlane);
                        if (am.typeMappings.Count > 0)
                        {
                            als.icao = am.typeMappings[0];
                        }
                        alternativeModeList.Add(als);
                    }
                }
                // set chosen model
                if (alternativeModeList.Count > 0)
                {
                    int i = rnd.Next(alternativeModeList.Count);
                    foreach (var code in icaoDB.AircraftCodes)
                    {
                        if (code.ICAO.ToUpper().Equals(alternativeModeList[i].icao))
                        {
                            aicft.range = code.Range / 2;
                            aicft.runwayLength = code.RunwayLength;
                            break;
                        }
                    }
                    aicft.title = alternativeModeList[i].modelName;
                    aicft.atcAirline = alternativeModeList[i].airline;
                    aicft.displayedType = alternativeModeList[i].icao;
                    aicft.isCargoPlane = alternativeModeList[i].isCargo;
                    if (logCreates)
                    {
                        logIt("returned " + aicft.title);
                    }
                    return;
                }
            }

            // GLID
            if (aicft.displayedType != null && aicft.displayedType.ToUpper().Equals("GLID"))
            {
                // Gliders get a fixed title without the installed-livery check that the earlier
                // stages apply. Range and runway length keep the initial defaults.
                aicft.title = "LLTX_Glider";
                aicft.atcAirline = "Unknown";
                aicft.isCargoPlane = false;
                if (logCreates)
                {
                    logIt("returned " + aicft.title);
                }
                return;
            }

            // Searches the offline GA and military lists for an exact type match, ignoring case;
            // helicopters are not searched. These titles are not checked against installed
            // liveries, and offlineDB must already be loaded by ReadXML.
            if (AllowLiveGa && aicft.displayedType != null)
            {
                // live planes - find a live GA plane from our libraries, even with wings
                List<string> planes = new List<string>();
                foreach (OfflineModel m in offlineDB.gaplanes)
                {
                    if (m.icaoCode != null && m.icaoCode.ToUpper().Equals(aicft.displayedType.ToUpper()))
                    {
                        planes.Add(m.title);
                    }
                }
                foreach (OfflineModel m in offlineDB.militaryplanes)
                {
                    if (m.icaoCode != null && m.icaoCode.ToUpper().Equals(aicft.displayedType.ToUpper()))
                    {
                        planes.Add(m.title);
                    }
                }
                if (planes.Count > 0)
                {
                    // One matching offline title is picked at random.
                    aicft.title = planes[rnd.Next(planes.Count)];
                    aicft.atcAirline = "Unknown";
                    aicft.isCargoPlane = false;
                    return;
                }
            }

            // so now just go with default...
            aicft.isDefaultModel = true;
            // When defaults are not wanted, the aircraft is flagged and its title is left as it
            // came in, so the caller decides what to do with it.
            if (RemoveDefault)
            {
                aicft.modelNotFound = true;
                return;
            }

            // default
            if (logCreates)
            {
                logIt("Default");
            }
            // First entry in the default model list whose type equals the reported type, ignoring
            // case.
            if (aicft.displayedType != null)
            {
                foreach (var dm in defaultDb.modelList)
                {
                    if (dm.ICAO.ToUpper().Equals(aicft.displayedType.ToUpper()))
                    {
                        aicft.title = dm.defaultModel;
                        foreach (var code in icaoDB.AircraftCodes)
                        {
                            if (code.ICAO.ToUpper().Equals(dm.ICAO.ToUpper()))
                            {
                                aicft.range = code.Range / 2;
                                aicft.runwayLength = code.RunwayLength;
                                break;
                            }
                        }
                        if (logCreates)
                        {
                            logIt("returned " + aicft.title);
                        }
                        return;
                    }
                }
            }
            // From here on the reported type is replaced by "DEF", and the title depends on the
            // next waypoint's altitude and the ground speed at the start. At 30000 ft the airliner
            // gets range 2000 and runway 6000. At 8000 ft and 100 kt the GA model is used. At
            // 15000 ft and 250 kt the prop model gets range 500. At 15000 ft and 400 kt the
            // airliner keeps 2000 and 5000.
            aicft.displayedType = "DEF";
            // fallback title based on initial starting parameter
            if (aicft.nextWaypoint.Altitude > 25000)
            {
                // high altitude long range model
                aicft.title = DefaultAirliner;
                aicft.range = 2000;
                aicft.runwayLength = 6000;
                if (logCreates)
                {
                    logIt("returned " + aicft.title);
                }
                return;
            }
            // Checked before the prop test, so a slow aircraft above 10000 ft still gets the GA
            // model.
            if (aicft.startLoc.GroundSpeed < 130)
            {
                aicft.title = DefaultGA;
                if (logCreates)
                {
                    logIt("returned " + aicft.title);
                }
                return;
            }
            if (aicft.nextWaypoint.Altitude > 10000 && aicft.startLoc.GroundSpeed < 350)
            {
                aicft.title = DefaultProp;
                aicft.range = 500;
                aicft.runwayLength = 5000;
                if (logCreates)
                {
                    logIt("returned " + aicft.title);
                }
                return;
            }
            aicft.title = DefaultAirliner;
            if (logCreates)
            {
                logIt("returned " + aicft.title);
            }

        }
        /*
         * check if the model is in there - shows the model was broken
         */
        public void SetModelAsBroken(string title)
        {
            // Counts failure reports per model in memory. The 11th report for a title puts it on
            // the broken list and rewrites the aircraft XML, after which IsAircraftTitleValid
            // rejects it. Later reports neither add it again nor rewrite the file. Titles not in
            // the model database are ignored.
            AiModel aimod = GetModelFromDatabase(title);
            if (aimod != null)
            {
                aimod.brokenCounter++;
                if (aimod.brokenCounter > 10)
                {
                    // set as broken
                    if (aiDB.brokenModels == null) aiDB.brokenModels = new List<string>();
                    if (!aiDB.brokenModels.Contains(title))
                    {
                        aiDB.brokenModels.Add(title);
                        WriteAircraftDatabase();
                    }
                }
            }
        }

        /*
         * reset our broken counter - shows the model was working
         */
        public void ResetModel(string title)
        {
            // Sets the failure count back to zero. The aircraft XML is rewritten only when the
            // title was on the broken list, which makes it valid again.
            AiModel aimod = GetModelFromDatabase(title);
            if (aimod != null)
            {
                aimod.brokenCounter = 0;
                if (aiDB.brokenModels != null && aiDB.brokenModels.Contains(title))
                {
                    aiDB.brokenModels.Remove(title);
                    WriteAircraftDatabase();
                }
            }
        }

        /// <summary>
        /// Returns a random model of the given airline whose title is valid and for which at least
        /// one of its types has a code needing a runway no longer than runwayLength. For example,
        /// with runwayLength 6000, a model whose only code needs 7000 is left out. Exclusivity is
        /// not checked. aiDB must be loaded, and the result is null when nothing qualifies.
        /// </summary>
        public AiModel GetRandomModelForAirline(string airline, double runwayLength)
        {
            List<AiModel> alternativeModeList = new List<AiModel>();
            foreach (var am in aiDB.models)
            {
                if (am.airlineMapping.Equals(airline) && IsAircraftTitleValid(am.modelName))
                {
                    foreach (var code in icaoDB.AircraftCodes)
                    {
                        if (am.typeMappings.Contains(code.ICAO.ToUpper()) && runwayLength >= code.RunwayLength)
                        {
                            alternativeModeList.Add(am);
                            break;
                        }
                    }
                }
            }
            if (alternativeModeList.Count > 0)
            {
                return alternativeModeList[rnd.Next(alternativeModeList.Count)];
            }
            return null;
        }

        /*
         * default model is based on altitude and ground speed
         */
        public string GetDefaultModel(double altitude, double groundSpeed)
        {
            // Same order as the last fallback in GetModelFromDatabase, without its test for above
            // 25000 ft. For example, 8000 ft at 100 kt gives DefaultGA, 15000 ft at 250 kt gives
            // DefaultProp, and 15000 ft at 400 kt gives DefaultAirliner.
            if (groundSpeed < 130)
            {
                return DefaultGA;
            }
            // else
            if (altitude > 10000 && groundSpeed < 350)
            {
                return DefaultProp;
            }
            // else
            return DefaultAirliner;
        }

        /// <summary>
        /// Drops every model but keeps the broken list and the rest of aiDB. Nothing is written to
        /// disk here.
        /// </summary>
        public void ClearDatabase()
        {
            if (aiDB != null)
            {
                aiDB.models = new List<AiModel>();
            }
        }

        /// <summary>
        /// Insert or update keyed on folderName together with modelName. An update rebuilds the
        /// type mappings, sets airlineMapping even when it is null, and leaves wingSpan as it was.
        /// A new model's mappings come from splitting on ';', so "B738;B737" gives ["B738", "B737"]
        /// and "B738;" also adds an empty entry. Changes stay in memory until WriteAircraftDatabase
        /// runs.
        /// </summary>
        public void AddModelToDataBase(string folderName, string atcAirline, string uiVariation, string modelName, string typeMapping, string airlineMapping, string atcParkingTypes, double wingSpan)
        {
            // The first call on an empty state creates the database, so mapping can begin from
            // nothing.
            if (aiDB == null)
            {
                aiDB = new AiModelDatabase();
                aiDB.models = new List<AiModel>();
            }
            foreach (var am in aiDB.models)
            {
                if (am.folderName.Equals(folderName) && am.modelName.Equals(modelName))
                {
                    am.uiVariation = uiVariation;
                    am.atcAirline = atcAirline;
                    am.typeMappings = new List<string>();
                    if (typeMapping != null)
                    {
                        string[] typeArray = typeMapping.Split(';');
                        foreach (string type in typeArray)
                        {
                            am.typeMappings.Add(type);
                        }
                    }
                    am.airlineMapping = airlineMapping;
                    am.atcParkingTypes = atcParkingTypes;
                    return;
                }
            }
            AiModel aiMod = new AiModel(folderName, modelName, atcAirline, uiVariation, atcParkingTypes, wingSpan);
            aiMod.typeMappings = new List<string>();
            if (typeMapping != null)
            {
                string[] typeArray = typeMapping.Split(';');
                foreach (string type in typeArray)
                {
                    aiMod.typeMappings.Add(type);
                }
            }
            if (airlineMapping != null)
            {
                aiMod.airlineMapping = airlineMapping;
            }

            aiDB.models.Add(aiMod);
            // Only a newly added model is taken off the broken list. An updated entry keeps its
            // broken status.
            if (aiDB.brokenModels != null && aiDB.brokenModels.Contains(aiMod.modelName))
            {
                aiDB.brokenModels.Remove(aiMod.modelName);
            }
        }

        /// <summary>
        /// Picks the longest airline ICAO prefix of the flight number that is followed directly by
        /// a digit, ignoring case. For "DLH123" with codes "DL" and "DLH", "DL" is followed by 'H'
        /// and fails, while "DLH" is followed by '1' and wins. Among codes of equal length the
        /// first one found is kept. A null or unmatched number returns a new "N/A" code.
        /// </summary>
        public AirlineCode GetAirlineForFlight(String flightNumber)
        {

            AirlineCode ac = new AirlineCode { ICAO = "N/A", Name = "Unknown" };

            if (flightNumber != null)
            {
                int size = 0;
                foreach (var c in icaoDB.AirlineCodes)
                {
                    if (c.ICAO != null && c.ICAO.Length != 0)
                    {
                        if (flightNumber.ToUpper().StartsWith(c.ICAO.ToUpper())
                            && flightNumber.Length > c.ICAO.Length
                            && IsDigit(flightNumber[c.ICAO.Length]))
                        {
                            // e.g. N10021 must not be DLH!
                            if (size == 0 || c.ICAO.Length > size)
                            {
                                size = c.ICAO.Length;
                                ac = c;
                            }
                        }
                    }
                }
            }
            return ac;
        }

        /// <summary>
        /// Accepts only the ASCII digits 0 to 9, unlike char.IsDigit, which also accepts other
        /// Unicode digits.
        /// </summary>
        private bool IsDigit(char test)
        {
            if (test >= '0' && test <= '9')
                return true;
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive ICAO match. It returns "" when the matched entry has no
        /// description, and returns the input unchanged when nothing matches or the input is null.
        /// </summary>
        public string GetAirportDescriptionForIcao(String icao)
        {

            if (icao != null)
            {
                foreach (var c in icaoDB.AirportCodes)
                {
                    if (c.icao != null && c.icao.Length != 0)
                    {
                        if (c.icao.Equals(icao))
                        {
                            return c.description == null ? "" : c.description;
                        }
                    }
                }
            }
            return icao;
        }

        /// <summary>
        /// Exact, case-sensitive IATA match that returns the airport's ICAO code. It returns ""
        /// when that code is missing, and the IATA input itself when nothing matches.
        /// </summary>
        public string GetAirportForIata(String iata)
        {
            if (iata != null)
            {
                foreach (var c in icaoDB.AirportCodes)
                {
                    if (c.iata != null && c.iata.Length != 0)
                    {
                        if (c.iata.Equals(iata))
                        {
                            return c.icao == null ? "" : c.icao;
                        }
                    }
                }
            }
            return iata;
        }

        /// <summary>
        /// Builds a temporary aircraft that carries only these values, so the overload below does
        /// the insert or update.
        /// </summary>
        public void AddIcao24Assignment(string icao24, string type, string planeModel)
        {
            AiAircraft aicft = new AiAircraft("", icao24, 0, planeModel, new GeoLocation(0, 0));
            aicft.displayedType = type;
            AddIcao24Assignment(aicft);
        }

        /// <summary>
        /// Insert or update keyed on icao24, ignoring case. An update changes only the type and
        /// title, keeping the stored key spelling and the exclusive flag. Aircraft without a
        /// transponder code are ignored, and changes are saved only by WriteXML.
        /// </summary>
        public void AddIcao24Assignment(AiAircraft acft)
        {
            if (acft.icao24 == null || acft.icao24.Length == 0)
            {
                return;
            }
            foreach (var c in transponderDB.TransponderAssignments)
            {
                if (c.icao24.ToUpper().Equals(acft.icao24.ToUpper()))
                {
                    c.typeIcao = acft.displayedType;
                    c.title = acft.title;
                    return;
                }
            }
            Icao24Assignment ica = new Icao24Assignment();
            ica.icao24 = acft.icao24;
            ica.typeIcao = acft.displayedType;
            ica.title = acft.title;
            transponderDB.TransponderAssignments.Add(ica);
        }

        /// <summary>
        /// Returns the first assignment for the code, ignoring case, whose title is still valid;
        /// otherwise null. icao24Code must not be null.
        /// </summary>
        public Icao24Assignment GetModelForIcao24(string icao24Code)
        {
            foreach (var c in transponderDB.TransponderAssignments)
            {
                if (c.icao24.ToUpper().Equals(icao24Code.ToUpper()) && IsAircraftTitleValid(c.title))
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// A title on the broken list is rejected at once. Otherwise it must exactly match the
        /// title of a scanned livery, so aiDB and soFinder must both be loaded, and each call walks
        /// the whole livery list.
        /// </summary>
        public bool IsAircraftTitleValid(string title)
        {
            if (aiDB.brokenModels != null && aiDB.brokenModels.Contains(title))
            {
                return false;
            }
            foreach (var ld in soFinder.liveryData)
            {
                if (ld.title.Equals(title))
                {
                    return true;
                }
            }
            return false;
        }

        // a model is flagged as exclusive if at least one tail number
        // has mapped to it
        private bool IsModelExclusive(AiModel aimod)
        {
            // Only assignments with the exclusive flag set count. A title that a transponder code
            // points to without that flag can still be chosen for other aircraft.
            foreach (Icao24Assignment ica in transponderDB.TransponderAssignments)
            {
                if (ica.title.Equals(aimod.modelName) && ica.exclusive)
                {
                    return true;
                }
            }
            return false;
        }

        // Setter/Getter
        public int MainRefreshClock
        {
            set { parameters.mainRefreshClock = value; }
            get { return parameters.mainRefreshClock; }
        }

        public string SimObjectsDir
        {
            set { parameters.simObjectsDir = value; }
            get { return parameters.simObjectsDir; }
        }

        public int RadarRange
        {
            set { parameters.radarRange = value; }
            get { return parameters.radarRange; }
        }

        public double AglLimit
        {
            set { parameters.aglLimit = value; }
            get { return parameters.aglLimit; }
        }

        public bool LiveTakeOff
        {
            set { parameters.takeoff = value; }
            get { return parameters.takeoff; }
        }

        public bool LiveTaxiIn
        {
            set { parameters.taxiIn = value; }
            get { return parameters.taxiIn; }
        }

        public bool LiveTaxiOut
        {
            set { parameters.taxiOut = value; }
            get { return parameters.taxiOut; }
        }

        public bool ShowAiTraffic
        {
            set { parameters.showAiTraffic = value; }
            get { return parameters.showAiTraffic; }
        }

        public uint ShowAiTrafficPercentage
        {
            set { parameters.showAiTrafficPercentage = value; }
            get { return parameters.showAiTrafficPercentage; }
        }

        public double ShowAiTrafficThresholdAlt
        {
            set { parameters.showAiTrafficThresholdAlt = value; }
            get { return parameters.showAiTrafficThresholdAlt; }
        }

        public bool AddOfflineTraffic
        {
            set { parameters.addOfflineTraffic = value; }
            get { return parameters.addOfflineTraffic; }
        }

        public double OfflineTrafficPercent
        {
            set { parameters.offlineTrafficPercent = value; }
            get { return parameters.offlineTrafficPercent; }
        }

        public double OfflineTrafficPercentGA
        {
            set { parameters.offlineTrafficPercentGA = value; }
            get { return parameters.offlineTrafficPercentGA; }
        }

        public double OfflineTrafficPercentHelo
        {
            set { parameters.offlineTrafficPercentHelo = value; }
            get { return parameters.offlineTrafficPercentHelo; }
        }

        public double OfflineTrafficPercentMil
        {
            set { parameters.offlineTrafficPercentMil = value; }
            get { return parameters.offlineTrafficPercentMil; }
        }

        public int TaxilightModelIndex
        {
            set { parameters.taxilightModelIndex = value; }
            get { return parameters.taxilightModelIndex; }
        }

        /// <summary>
        /// TaxilightModels has two entries, so TaxilightModelIndex must be 0 or 1. Index 1 gives
        /// "LLTX_Taxilight_RED", and any other value throws.
        /// </summary>
        public string TaxilightModel
        {
            get { return TaxilightModels[TaxilightModelIndex]; }
        }

        public bool FillInTaxilights
        {
            set { parameters.fillInTaxilights = value; }
            get { return parameters.fillInTaxilights; }
        }

        public double FillInDistance
        {
            set { parameters.fillInDistance = value; }
            get { return parameters.fillInDistance; }
        }

        public int GaugeServerPort
        {
            set { parameters.gaugeServerPort = value; }
            get { return parameters.gaugeServerPort; }
        }

        /// <summary>
        /// Returns the nodes of free virtual helipads whose distance from refLoc, in nautical
        /// miles, lies within both bounds, inclusive. With minDist 2 and rangeNm 20, a pad at 1.5
        /// nm is left out and one at exactly 20 nm is included. A pad is dropped for except only
        /// when its icao equals it exactly. Pads without an icao are always included, and occupancy
        /// is not changed here.
        /// </summary>
        public List<Node> GetVirtualHelipadsInRange(GeoLocation refLoc, double minDist, double rangeNm, string except)
        {
            List<Node> res = new List<Node>();
            foreach (VirtualHelipad vh in offlineDB.virtualHelipads)
            {
                double distance = GeoCalc.distanceFeet(refLoc, vh.Node.Point) / NmInFeet;
                if (!vh.Node.Occupied && distance >= minDist && distance <= rangeNm)
                {
                    if (except == null || vh.icao == null || !vh.icao.Equals(except))
                    {
                        // not occupied and in range
                        res.Add(vh.Node);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Counts nodes currently flagged as occupied. On a list just returned by
        /// GetVirtualHelipadsInRange the count is 0, because occupied pads are left out there.
        /// </summary>
        public int GetNumberOccupiedPads(List<Node> list)
        {
            int occupied = 0;
            foreach (Node vh in list)
            {
                if (vh.Occupied)
                    occupied++;
            }
            return occupied;
        }

        /// <summary>
        /// Frees every virtual pad and marks its pad object as not created, so both the occupancy
        /// and the object placement start over.
        /// </summary>
        public void ResetVirtualHelipads()
        {
            foreach (VirtualHelipad vh in offlineDB.virtualHelipads)
            {
                // free the vpads to be occupied by other helis
                vh.Node.Occupied = false;
                vh.padObjectCreated = false;
            }
        }

        /// <summary>
        /// Groups helicopters whose icaoPreference is a prefix of icao by the preference's length:
        /// 4 or more, 3, 2, then 1. It returns the group with the longest preferences that is not
        /// empty. For "EH10", models preferring "EH10" win over models preferring "EH". When none
        /// match, the models without a preference are returned, and that list may be empty. The
        /// prefix test is case-sensitive.
        /// </summary>
        public List<OfflineModel> GetHelicoptersByIcao(string icao)
        {
            // sort by best icao length match
            List<List<OfflineModel>> sortedHelos = new List<List<OfflineModel>>();
            sortedHelos.Add(new List<OfflineModel>());
            sortedHelos.Add(new List<OfflineModel>());
            sortedHelos.Add(new List<OfflineModel>());
            sortedHelos.Add(new List<OfflineModel>());
            List<OfflineModel> defaultHelos = new List<OfflineModel>();
            foreach (OfflineModel h in offlineDB.helicopters)
            {
                if (h.icaoPreference == null || h.icaoPreference.Length == 0)
                {
                    defaultHelos.Add(h);
                }
                else if (icao.StartsWith(h.icaoPreference))
                {
                    if (h.icaoPreference.Length >= 4)
                        sortedHelos[0].Add(h);
                    if (h.icaoPreference.Length == 3)
                        sortedHelos[1].Add(h);
                    if (h.icaoPreference.Length == 2)
                        sortedHelos[2].Add(h);
                    if (h.icaoPreference.Length == 1)
                        sortedHelos[3].Add(h);
                }
            }
            for (int i = 0; i < sortedHelos.Count; i++)
            {
                if (sortedHelos[i].Count > 0)
                {
                    return sortedHelos[i];
                }
            }
            return defaultHelos;
        }

        /// <summary>
        /// Same longest-prefix grouping as GetHelicoptersByIcao, applied to the offline military
        /// list.
        /// </summary>
        public List<OfflineModel> GetMilitaryPlanesByIcao(string icao)
        {
            // sort by best icao length match
            List<List<OfflineModel>> sortedMilPlanes = new List<List<OfflineModel>>();
            sortedMilPlanes.Add(new List<OfflineModel>());
            sortedMilPlanes.Add(new List<OfflineModel>());
            sortedMilPlanes.Add(new List<OfflineModel>());
            sortedMilPlanes.Add(new List<OfflineModel>());
            List<OfflineModel> defaultMilPlanes = new List<OfflineModel>();
            foreach (OfflineModel h in offlineDB.militaryplanes)
            {
                if (h.icaoPreference == null || h.icaoPreference.Length == 0)
                {
                    defaultMilPlanes.Add(h);
                }
                else if (icao.StartsWith(h.icaoPreference))
                {
                    if (h.icaoPreference.Length >= 4)
                        sortedMilPlanes[0].Add(h);
                    if (h.icaoPreference.Length == 3)
                        sortedMilPlanes[1].Add(h);
                    if (h.icaoPreference.Length == 2)
                        sortedMilPlanes[2].Add(h);
                    if (h.icaoPreference.Length == 1)
                        sortedMilPlanes[3].Add(h);
                }
            }
            for (int i = 0; i < sortedMilPlanes.Count; i++)
            {
                if (sortedMilPlanes[i].Count > 0)
                {
                    return sortedMilPlanes[i];
                }
            }
            return defaultMilPlanes;
        }

        /// <summary>
        /// Same longest-prefix grouping applied to the offline GA list, even though its local names
        /// mention military planes.
        /// </summary>
        public List<OfflineModel> GetGAPlanesByIcao(string icao)
        {
            // sort by best icao length match
            List<List<OfflineModel>> sortedMilPlanes = new List<List<OfflineModel>>();
            sortedMilPlanes.Add(new List<OfflineModel>());
            sortedMilPlanes.Add(new List<OfflineModel>());
            sortedMilPlanes.Add(new List<OfflineModel>());
            sortedMilPlanes.Add(new List<OfflineModel>());
            List<OfflineModel> defaultGaPlanes = new List<OfflineModel>();
            foreach (OfflineModel h in offlineDB.gaplanes)
            {
                if (h.icaoPreference == null || h.icaoPreference.Length == 0)
                {
                    defaultGaPlanes.Add(h);
                }
                else if (icao.StartsWith(h.icaoPreference))
                {
                    if (h.icaoPreference.Length >= 4)
                        sortedMilPlanes[0].Add(h);
                    if (h.icaoPreference.Length == 3)
                        sortedMilPlanes[1].Add(h);
                    if (h.icaoPreference.Length == 2)
                        sortedMilPlanes[2].Add(h);
                    if (h.icaoPreference.Length == 1)
                        sortedMilPlanes[3].Add(h);
                }
            }
            for (int i = 0; i < sortedMilPlanes.Count; i++)
            {
                if (sortedMilPlanes[i].Count > 0)
                {
                    return sortedMilPlanes[i];
                }
            }
            return defaultGaPlanes;
        }

        /// <summary>
        /// Overwrites the profile, transponder, user adjustment and offline model files in that
        /// order. The aircraft and ICAO databases are saved separately by WriteAircraftDatabase and
        /// WriteIcaoDatabase.
        /// </summary>
        public void WriteXML()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Parameters));
            StreamWriter wtr = new StreamWriter(configFile);

            serializer.Serialize(wtr, parameters);
            wtr.Close();

            XmlSerializer serializer2 = new XmlSerializer(typeof(Icao24AssignmentDatabase));
            wtr = new StreamWriter(icao24DbFile);

            serializer2.Serialize(wtr, transponderDB);
            wtr.Close();

            XmlSerializer serializer3 = new XmlSerializer(typeof(UserAdjustmentsDB));
            wtr = new StreamWriter(userAdjustmentsDbFile);

            serializer3.Serialize(wtr, userAdjustDB);
            wtr.Close();

            XmlSerializer serializer4 = new XmlSerializer(typeof(OfflineModelDB));
            wtr = new StreamWriter(offlineModelsFile);

            serializer4.Serialize(wtr, offlineDB);
            wtr.Close();

            // In networked mode, leftover .pln and .hdf files are also removed from LltxLocalPath,
            // with each delete attempted on its own and failures ignored.
            if (LltxIsNetworked)
            {
                // get rid of old plans and hdf
                DirectoryInfo di = new DirectoryInfo(LltxLocalPath);
                foreach (FileInfo file in di.GetFiles("*.pln"))
                {
                    try { file.Delete(); } catch { }
                }
                foreach (FileInfo file in di.GetFiles("*.hdf"))
                {
                    try { file.Delete(); } catch { }
                }
            }
        }

        /// <summary>
        /// Sets mode to LIVE on the current parameters first. This value remains only when no
        /// profile file exists, because a loaded or fresh Parameters object replaces it otherwise.
        /// </summary>
        public void ReadXML()
        {
            // reset
            parameters.mode = OPERATION_MODE.LIVE;

            StreamReader rdr;

            if (File.Exists(configFile))
            {
                try { 
                    XmlSerializer deserializer = new XmlSerializer(typeof(Parameters));
                    using (rdr = new StreamReader(configFile))
                    {
                        // A profile that cannot be read falls back to default parameters. The
                        // later files have no such guard, so a corrupt one throws out of ReadXML
                        // and skips every step after it.
                        parameters = (Parameters)deserializer.Deserialize(rdr);
                    }
                }
                catch {
                    // load default parameter
                    parameters = new Parameters();

                }
            }

            // icaoFile is relative to the working directory. When it is missing, icaoDB is given
            // empty lists so that the lookups report no match instead of throwing.
            if (File.Exists(icaoFile))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(IcaoAssignmentDatabase));
                rdr = new StreamReader(icaoFile);
                icaoDB = (IcaoAssignmentDatabase)deserializer.Deserialize(rdr);
                rdr.Close();
            }

            if (icaoDB == null)
            {
                // probably missing -> create something!
                icaoDB = new IcaoAssignmentDatabase();
                icaoDB.AircraftCodes = new List<AircraftCode>();
                icaoDB.AirlineCodes = new List<AirlineCode>();
                icaoDB.AirportCodes = new List<AirportCode>();
            }

            if (File.Exists(icao24DbFile))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(Icao24AssignmentDatabase));
                rdr = new StreamReader(icao24DbFile);
                transponderDB = (Icao24AssignmentDatabase)deserializer.Deserialize(rdr);
                rdr.Close();
            }

            // With no transponder file, an empty assignment list lets the insert and lookup
            // methods run from the start.
            if (transponderDB == null)
            {
                transponderDB = new Icao24AssignmentDatabase();
                transponderDB.TransponderAssignments = new List<Icao24Assignment>();
            }

            // adjustments
            if (File.Exists(userAdjustmentsDbFile))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(UserAdjustmentsDB));
                rdr = new StreamReader(userAdjustmentsDbFile);
                userAdjustDB = (UserAdjustmentsDB)deserializer.Deserialize(rdr);
                rdr.Close();
            }

            if (userAdjustDB == null)
            {
                userAdjustDB = new UserAdjustmentsDB();
                userAdjustDB.apCorrections =
                    new List<AirportCorrection>();
            }
            // Both lists are filled in separately, so a file that lacks either one still leaves
            // the lookup methods with a list to loop over.
            if (userAdjustDB.apCorrections == null)
            {
                userAdjustDB.apCorrections =
                    new List<AirportCorrection>();
            }
            if (userAdjustDB.acEngEffectAdjust == null)
            {
                userAdjustDB.acEngEffectAdjust =
                    new List<EngineEffectAdjustment>();
            }

            // offline planes
            if (File.Exists(offlineModelsFile))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(OfflineModelDB));
                rdr = new StreamReader(offlineModelsFile);
                offlineDB = (OfflineModelDB)deserializer.Deserialize(rdr);
                rdr.Close();
            }

            // The built-in helicopter, military and GA catalogue is added only when no offline
            // model file was read. A file that was read is used as it stands.
            if (offlineDB == null)
            {
                offlineDB = new OfflineModelDB();
                offlineDB.helicopters = new List<OfflineModel>();
                // Bell 206 - general chopper
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger", "B06", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint1", "B06", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint10", "B06", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint11", "B06", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint12", "B06", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint2", "B06", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint3", "B06", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint4", "B06", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint5", "B06", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint6", "B06", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint7", "B06", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint8", "B06", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Bell 206B JetRanger Paint9", "B06", false, true));
                // Agusta EH101 - military
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101", "EH10", true, true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 1", "EH10", false, true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 10", "EH10", false, true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 11", "EH10", true, true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 12", "EH10", false, true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 2", "EH10", false, true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 3", "EH10", false, true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 4", "EH10", true, true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 5", "EH10", false, true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 6", "EH10", true, true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 7", "EH10", true, true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 8", "EH10", true, true));
                offlineDB.helicopters.Add(new OfflineModel("AgustaWestland EH101 9", "EH10", true, true));
                // Robinson R22 
                offlineDB.helicopters.Add(new OfflineModel("Robinson R22", "R22", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Robinson R22 Paint1", "R22", false, true));
                offlineDB.helicopters.Add(new OfflineModel("Robinson R22 Paint2", "R22", false, true));

                offlineDB.militaryplanes = new List<OfflineModel>();
                // fa-18
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 10", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 11", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 12", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 13", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 6", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 7", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 8", "F18", true));
                offlineDB.militaryplanes.Add(new OfflineModel("FA-18 Hornet 9", "F18", true));

                offlineDB.gaplanes = new List<OfflineModel>();
                // beech baron 58
                offlineDB.gaplanes.Add(new OfflineModel("Beech Baron 58", "BE58", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech Baron 58 Paint1", "BE58", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech Baron 58 Paint2", "BE58", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech Baron 58 Paint3", "BE58", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech Baron 58 w G1000", "BE58", false));
                // king air
                offlineDB.gaplanes.Add(new OfflineModel("Beech King Air 350", "B300", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech King Air 350 Paint1", "B300", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech King Air 350 Paint2", "B300", false));
                offlineDB.gaplanes.Add(new OfflineModel("Beech King Air 350 Paint3", "B300", false));
                // Skyhawk
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Skyhawk 172SP", "C172", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Skyhawk 172SP G1000", "C172", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Skyhawk 172SP Paint1", "C172", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Skyhawk 172SP Paint2", "C172", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Skyhawk 172SP Paint3", "C172", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Skyhawk 172SP Paint4", "C172", false));
                // Grand Caravan
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Grand Caravan", "C208", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Grand Caravan Paint1", "C208", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Grand Caravan Paint2", "C208", false));
                offlineDB.gaplanes.Add(new OfflineModel("Cessna Grand Caravan Paint3", "C208", false));
                // Mooney Bravo
                offlineDB.gaplanes.Add(new OfflineModel("Mooney Bravo", "M20M", false));
                offlineDB.gaplanes.Add(new OfflineModel("Mooney Bravo Retro", "M20M", false));
                offlineDB.gaplanes.Add(new OfflineModel("Mooney Bravo With G1000", "M20M", false));
                // Piper Cherokee
                offlineDB.gaplanes.Add(new OfflineModel("Piper Cherokee 180", "P28A", false));
                offlineDB.gaplanes.Add(new OfflineModel("Piper Cherokee 180 Paint1", "P28A", false));
                offlineDB.gaplanes.Add(new OfflineModel("Piper Cherokee 180 Paint2", "P28A", false));
            }

            // A missing list is replaced by the three seeded pads.
            if (offlineDB.virtualHelipads == null)
            {
                offlineDB.virtualHelipads = new List<VirtualHelipad>();
                VirtualHelipad vpad = new VirtualHelipad();
                vpad.icao = "EHTP";
                vpad.latitude = 51.959372;
                vpad.longitude = 4.0899278;
                vpad.altitude = 0;
                vpad.headingDegrees = 120;
                vpad.isMilitary = false;
                vpad.padObjectType = "small";
                offlineDB.virtualHelipads.Add(vpad);

                vpad = new VirtualHelipad();
                vpad.icao = "NS01";
                vpad.latitude = 52.200833;
                vpad.longitude = 3.48733;
                vpad.altitude = 147;
                vpad.headingDegrees = 210;
                vpad.isMilitary = false;
                vpad.padObjectType = "none";
                offlineDB.virtualHelipads.Add(vpad);

                vpad = new VirtualHelipad();
                vpad.icao = "NS02";
                vpad.latitude = 61.214611;
                vpad.longitude = 2.272951;
                vpad.altitude = 116;
                vpad.headingDegrees = 210;
                vpad.isMilitary = false;
                vpad.padObjectType = "none";
                offlineDB.virtualHelipads.Add(vpad);

            }

            // The default model list is rebuilt on every ReadXML call and is not read from disk.
            defaultDb = new DefaultAcModels();
        }

        /// <summary>
        /// AiModelsType selects the file name. A value that matches none of the constants keeps the
        /// previous aircraftFile, and on a first call that leaves it null, so the Path.Combine
        /// calls below throw.
        /// </summary>
        public void ReadAircraftDatabase()
        {
            if (AiModelsType == CUSTOM_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_custom.xml";
            }
            if (AiModelsType == MT6_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_MT6.xml";
            }
            if (AiModelsType == UT2_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_UT2.xml";
            }
            if (AiModelsType == UTLIVE_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_UTL.xml";
            }
            if (AiModelsType == WOAI_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_WOAI.xml";
            }
            if (AiModelsType == BVAI_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_BVAI.xml";
            }
            if (AiModelsType == FLAI_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_FLAI.xml";
            }
            if (AiModelsType == AIGAIM_MODELS)
            {
                aircraftFile = "BellaRia_Aircraft_DB_AIGAIM.xml";
            }


            // On first use the shipped file under "Default" is copied into Documents, and from
            // then on the Documents copy is the one read and written.
            if (!File.Exists(Path.Combine(documentsPath, aircraftFile)))
            {
                if (File.Exists(Path.Combine(modelDatabasePath, aircraftFile)))
                {
                    // copy
                    File.Copy(Path.Combine(modelDatabasePath, aircraftFile), Path.Combine(documentsPath, aircraftFile));
                }
            }
            if (File.Exists(Path.Combine(documentsPath, aircraftFile)))
            {
                StreamReader rdr;
                XmlSerializer deserializer = new XmlSerializer(typeof(AiModelDatabase));
                rdr = new StreamReader(Path.Combine(documentsPath, aircraftFile));
                aiDB = (AiModelDatabase)deserializer.Deserialize(rdr);
                rdr.Close();
                // check version
                String dbFile = Path.Combine(modelDatabasePath, aircraftFile);
                if (File.Exists(dbFile))
                {
                    rdr = new StreamReader(dbFile);
                    AiModelDatabase newDb = (AiModelDatabase)deserializer.Deserialize(rdr);
                    rdr.Close();
                    // A higher version number in the shipped file shows a Yes/No dialog, so this
                    // must run where a message box can be shown. Yes replaces the local file,
                    // including its custom mappings and broken list. No keeps the local file, and
                    // the question comes up again on the next call.
                    if (newDb.version > aiDB.version)
                    {
                        if (MessageBox.Show("Your local aircraft database is deprecated. Update now?", "LLTX Database check", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
                        {
                            File.Copy(Path.Combine(modelDatabasePath, aircraftFile), Path.Combine(documentsPath, aircraftFile), true);

                            // reread database
                            deserializer = new XmlSerializer(typeof(AiModelDatabase));
                            rdr = new StreamReader(Path.Combine(documentsPath, aircraftFile));
                            aiDB = (AiModelDatabase)deserializer.Deserialize(rdr);
                            rdr.Close();
                        }
                    }
                }
            }
            else
            {
                // Only the custom type starts an empty database when no file exists. For the other
                // types aiDB stays as it was, which is null before the first successful load.
                if (AiModelsType == CUSTOM_MODELS)
                {
                    // only start mapping from scratch
                    aiDB = new AiModelDatabase();
                    aiDB.models = new List<AiModel>();
                }
            }
        }

        /// <summary>
        /// Writes to the Documents copy named by aircraftFile, so ReadAircraftDatabase must have
        /// run first to set that name.
        /// </summary>
        public void WriteAircraftDatabase()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AiModelDatabase));
            StreamWriter wtr = new StreamWriter(Path.Combine(documentsPath, aircraftFile));

            serializer.Serialize(wtr, aiDB);
            wtr.Close();
        }

        /// <summary>
        /// Writes to icaoFile, which lies under the relative "Default" folder, so the shipped ICAO
        /// file in the working directory is overwritten.
        /// </summary>
        public void WriteIcaoDatabase()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(IcaoAssignmentDatabase));
            StreamWriter wtr = new StreamWriter(icaoFile);

            serializer.Serialize(wtr, icaoDB);
            wtr.Close();
        }

        /// <summary>
        /// Opens, appends to and closes the log file for each message. Milliseconds are not padded,
        /// so 7 ms shows as ".7" and 70 ms as ".70". The date part follows the current culture.
        /// </summary>
        public void logIt(string s)
        {
            DateTime now = DateTime.Now;

            if (LogToConsole)
            {
                Console.WriteLine(now + "." + now.Millisecond + " : " + s);
            }
            else
            {
                using (StreamWriter writer = new StreamWriter(logFileName, true))
                {
                    writer.WriteLine(now + "." + now.Millisecond + " : " + s);
                }
            }
        }

        /// <summary>
        /// Pads values under 10 with a zero: 5 gives "05" and 42 gives "42". Values of 100 or more
        /// keep their last three digits, so 123 gives "123" and 1234 gives "234".
        /// </summary>
        public static string make2Digits(int val)
        {
            string res = "" + val;
            if (val < 10) res = "0" + res;
            if (val >= 100) res = res.Substring(res.Length - 3);
            return res;
        }

        /// <summary>
        /// 5 gives "005", 42 gives "042", 999 gives "999", and 1234 keeps its last three digits,
        /// "234".
        /// </summary>
        public static string make3Digits(int val)
        {
            string res = "" + val;
            if (val < 10) res = "0" + res;
            if (val < 100) res = "0" + res;
            if (val >= 1000) res = res.Substring(res.Length - 3);
            return res;
        }

        /// <summary>
        /// Adds one zero for each threshold the value is below: 5 gives "0005" and 123 gives
        /// "0123". Values of 10000 or more keep their last four digits, so 12345 gives "2345".
        /// </summary>
        public static string make4Digits(int val)
        {
            string res = "" + val;
            if (val < 10) res = "0" + res;
            if (val < 100) res = "0" + res;
            if (val < 1000) res = "0" + res;
            if (val >= 10000) res = res.Substring(res.Length - 4);
            return res;
        }

        /// <summary>
        /// Returns the executable path of the first process with this name, given without ".exe".
        /// When no process is found, or reading its main module throws, a fixed folder path is
        /// returned instead of a file name.
        /// </summary>
        public string GetProcessPath(string name)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(name);
                if (processes.Length > 0)
                {
                    return processes[0].MainModule.FileName;
                }
            }
            catch { }
            return "C:\\Program Files (x86)\\Steam\\SteamApps\\common\\FSX";
        }

        /// <summary>
        /// Any exception while listing processes is treated as not running.
        /// </summary>
        public bool isProcessRunning(string name)
        {
            try
            {
                if (Process.GetProcessesByName(name).Length > 0)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Only latitudes above zero get "N", so 0 is labelled "S". For example, 12.3456 gives
        /// 4444416 hundredths of a second, which is 12°, then 124416 / 6000 = 20', then 4416 / 100
        /// = 44.16", giving N12° 20' 44.16".
        /// </summary>
        public string GetLatStr(double latitudeFar)
        {
            string latstr = "";
            if (latitudeFar > 0)
            {
                latstr = "N";
            }
            else
            {
                latstr = "S";
            }
            // Counted in whole hundredths of a second, so a value such as 50.9 gives 54' 0.00"
            // and not 53' 60.00".
            long tlat = (long)Math.Round(Math.Abs(latitudeFar) * 360000);
            latstr = latstr + (tlat / 360000) + "° " + (tlat % 360000 / 6000) + "' " + (tlat % 6000 / 100.0).ToString("F2", Instance.culture) + "\"";
            return latstr;
        }


        /// <summary>
        /// Only longitudes below zero get "W", so 0 is labelled "E", unlike latitude, where 0 gets
        /// "S". The arithmetic is the same as in GetLatStr.
        /// </summary>
        public string GetLonStr(double longitudeFar)
        {
            string longstr = "";
            if (longitudeFar < 0)
            {
                longstr = "W";
            }
            else
            {
                longstr = "E";
            }
            // Counted in whole hundredths of a second, so a value such as 50.9 gives 54' 0.00"
            // and not 53' 60.00".
            long tlon = (long)Math.Round(Math.Abs(longitudeFar) * 360000);
            longstr = longstr + (tlon / 360000) + "° " + (tlon % 360000 / 6000) + "' " + (tlon % 6000 / 100.0).ToString("F2", Instance.culture) + "\"";
            return longstr;
        }

        /// <summary>
        /// Keeps the text before the first space when the string is longer than four characters, so
        /// "EDDF Frankfurt" gives "EDDF". A leading space makes IndexOf return 0, so " EDDF X" is
        /// only trimmed to "EDDF X". Null is returned unchanged.
        /// </summary>
        public static string CutIcaoFromString(string icao)
        {
            if (icao == null)
                return null;
            if (icao.Length > 4 && icao.IndexOf(" ") > 0)
                return icao.Substring(0, icao.IndexOf(" ")).Trim();
            return icao.Trim();
        }

        /// <summary>
        /// The first correction whose icao equals the input exactly gives the adjustment in metres;
        /// otherwise 0.0, meaning no shift.
        /// </summary>
        internal double GetTeeCorrection(string icao)
        {
            foreach (AirportCorrection ac in userAdjustDB.apCorrections)
            {
                if (ac.icao.Equals(icao))
                    return ac.teeAdjustMeters;
            }
            return 0.0;
        }


        /// <summary>
        /// Returns the first correction with an exact icao match, or null.
        /// </summary>
        internal AirportCorrection GetAirportAdjustment(string icao)
        {
            foreach (AirportCorrection ac in userAdjustDB.apCorrections)
            {
                if (ac.icao.Equals(icao))
                    return ac;
            }
            return null;
        }

        /// <summary>
        /// Removes only the first match. The break keeps the foreach from continuing over a list
        /// that has just been changed.
        /// </summary>
        internal void DeleteAirportAdjustment(string icao)
        {
            foreach (AirportCorrection ac in userAdjustDB.apCorrections)
            {
                if (ac.icao.Equals(icao))
                {
                    userAdjustDB.apCorrections.Remove(ac);
                    break;
                }
            }
        }

        /// <summary>
        /// Resolves the title to its model and then matches the adjustment by the model's folder,
        /// so one adjustment applies to every model in that folder. An unknown title gives null.
        /// </summary>
        internal EngineEffectAdjustment GetEngEffectAdjust(string title)
        {
            AiModel aimod = GetModelFromDatabase(title);
            // overrule title from long to short version
            if (aimod != null)
            {
                foreach (EngineEffectAdjustment eea in userAdjustDB.acEngEffectAdjust)
                {
                    if (eea.aircraftFolder.Equals(aimod.folderName))
                        return eea;
                }
            }
            return null;
        }

        /// <summary>
        /// Insert or update keyed on aircraftFolder. An update copies only the three shifts into
        /// the stored entry, and a new folder stores the passed object itself.
        /// </summary>
        internal void AddEngEffectAdjust(EngineEffectAdjustment engAdjust)
        {
            bool found = false;
            foreach (EngineEffectAdjustment eea in userAdjustDB.acEngEffectAdjust)
            {
                if (eea.aircraftFolder.Equals(engAdjust.aircraftFolder))
                {
                    found = true;
                    eea.shiftX = engAdjust.shiftX;
                    eea.shiftY = engAdjust.shiftY;
                    eea.shiftZ = engAdjust.shiftZ;
                    break;
                }
            }
            if (!found)
            {
                userAdjustDB.acEngEffectAdjust.Add(engAdjust);
            }
        }

        /// <summary>
        /// Removes the first adjustment for the folder. The break avoids continuing the foreach
        /// after the list has changed.
        /// </summary>
        internal void DeleteEngEffectAdjust(String aircraftFolder)
        {
            foreach (EngineEffectAdjustment eea in userAdjustDB.acEngEffectAdjust)
            {
                if (eea.aircraftFolder.Equals(aircraftFolder))
                {
                    userAdjustDB.acEngEffectAdjust.Remove(eea);
                    break;
                }
            }
        }

        /// <summary>
        /// RealTraffic codes are parsed as decimal and OpenSky codes as hexadecimal, so "a0" from
        /// OpenSky becomes 160. Other data sources, and codes that parse to 0 or less, return null.
        /// A string that does not parse throws to the caller.
        /// </summary>
        internal string GetTypeForIcao24(string sIcao24)
        {
            int icao24 = 0;
            if (Datasource == DATASOURCE.REALTRAFFIC)
            {
                icao24 = int.Parse(sIcao24);
            }
            if (Datasource == DATASOURCE.OPENSKY)
            {
                icao24 = System.Convert.ToInt32(sIcao24, 16);
            }
            if (icao24 > 0)
            {
                return transDB.GetTypeForIcao24(icao24);
            }
            return null;
        }
    }
}
