/*
 * Each user setting is a public field whose initializer is its default. A new profile and any
 * element missing from a saved file both keep these values, because XmlSerializer creates the
 * object with the empty constructor and then sets only the elements it reads. The field types
 * decide which text in the file can be read back.
 */
using System.Collections.Generic;

namespace BellaRia
{
    /// <summary>
    /// The user profile, saved as BellaRia_DefaultProfile.xml by Definitions.WriteXML and read back
    /// by Definitions.ReadXML. Public fields are the XML elements; the constructor sets the
    /// defaults a new profile starts with.
    /// </summary>
    public class Parameters
    {
        /// <summary>
        /// XmlSerializer writes enums by member name, so renaming a member makes older profiles
        /// fail to load.
        /// </summary>
        public OPERATION_MODE mode = OPERATION_MODE.LIVE;
        public DATASOURCE datasource = DATASOURCE.NONE;
        public ROUTING_TYPE routeType = ROUTING_TYPE.DIRECT;
        public SIMAI_OPMODE simAiTaxiIn = SIMAI_OPMODE.SIMULATOR;
        public SIMAI_OPMODE simAiTakeoff = SIMAI_OPMODE.SIMULATOR;
        /// <summary>
        /// Observer equality compares szName, so Contains, IndexOf and Remove on this list find an
        /// observer by name. Among entries with the same name, they match the first one.
        /// </summary>
        public List<RunwayCam.Observer> savedObservers = new List<RunwayCam.Observer>();

        // general
        public bool autoStart = false;
        public bool removeDefault = false;
        public bool suspendRefresh = false;
        public bool lowerAltitudeLimit = false;
        /// <summary>
        /// This range is a double and accepts fractions, while int fields such as radarRange reject
        /// a value like 1.5 in the file.
        /// </summary>
        public double lowerAltitudeRange = 1000;
        public bool autoAdjustRange = false;
        public int radarRange = 30;
        public int mainRefreshClock = 15;
        public double aglLimit = 50;
        public int aiModelsType = 0;
        public string simObjectsDir = "";

        // data services
        public string openSkyUrl = "https://opensky-network.org/api/states/all";
        /// <summary>
        /// The service addresses are plain strings, so they can be changed by editing the profile
        /// without rebuilding.
        /// </summary>
        public string realTrafficUrl = "https://rtw.flyrealtraffic.com/v3/traffic";
        public string adsbExUrl = "https://adsbexchange.com/api/aircraft/json";
        public string flightAwareUrl = "https://aeroapi.flightaware.com/aeroapi";
        public string metarUrl = "https://aviationweather.gov/api/data/metar";
        public string timeUrl = "http://www.google.com";
        /// <summary>
        /// XmlSerializer writes doubles in culture-invariant form, so these small fractions read
        /// back the same under any regional setting.
        /// </summary>
        public double flightAwareFeeClass2 = 0.0025;
        public double flightAwareFeeClass3 = 0.0012;

        // auto spot
        public double autoSpotMinutes = 5;
        public bool autoSpotPreferLanding = true;
        public bool autoSpotPreferTakeoff = true;
        public bool autoSpotIncludeTaxi = false;
        public bool autoSpotPreferPushPark = false;

        // default models (FSX default aircraft)
        public string defaultAirliner = "Boeing 737-800 Paint1";
        public string defaultProp = "De Havilland Dash 8-100 Paint1";
        public string defaultGA = "Cessna Skyhawk 172SP Paint1";
        public string defaultHelo = "Bell 206B JetRanger Paint1";
        public string defaultTwin = "Beech Baron 58 Paint1";
        public string defaultRegional = "Bombardier CRJ700 Paint1";
        public string defaultBusiJet = "Learjet 45 Paint1";

        // static and offline traffic
        public bool addStaticAircraft = false;
        /// <summary>
        /// This percentage is an int, while the offline traffic percentages below are doubles and
        /// may hold fractions.
        /// </summary>
        public int staticAircraftPercentage = 50;
        public bool staticByGateCodes = true;
        public bool staticAirliners = true;
        public bool staticMilitary = true;
        public bool staticHelos = true;
        public bool staticGA = true;
        public bool allowLiveGa = true;
        public bool allowArtificialAi = true;
        /// <summary>
        /// The parking time is a double, so a fractional value in the file reads back unchanged.
        /// </summary>
        public double parkingTime = 30;
        public bool addOfflineTraffic = false;
        public double offlineTrafficPercent = 50;
        public double offlineTrafficPercentGA = 50;
        public double offlineTrafficPercentHelo = 50;
        public double offlineTrafficPercentMil = 50;

        // weather and time
        public bool autoRefreshWeather = false;
        public bool autoRefreshTime = false;

        // creation
        public bool spreadOutCreates = true;
        public bool preventEngineShutdown = false;
        public bool useLongAirlineNames = false;
        public bool addFlightInfo = false;
        public bool showPushbackTug = true;
        public bool showEngineExhaust = true;
        public bool showMarshaller = true;

        // live mode
        public bool takeoff = true;
        public bool taxiIn = true;
        public bool taxiOut = true;
        /// <summary>
        /// These four factors are ints; a decimal value in the file stops the profile from loading.
        /// </summary>
        public int dampeningFactor = 5;
        public int forwardAccuracy = 5;
        public int sidewaysAccuracy = 5;
        public int verticalAccuracy = 5;

        // hybrid mode
        public double hybridApproachThreshold = 10000;
        public bool hybridDepartureSwitchByDist = true;
        public double hybridDepartureThresholdDist = 20;
        public double hybridDepartureThresholdAlt = 10000;

        // AI view
        public bool showAiTraffic = false;
        /// <summary>
        /// As a uint, this percentage cannot hold a negative value; a minus sign in the file fails
        /// to read.
        /// </summary>
        public uint showAiTrafficPercentage = 100;
        public double showAiTrafficThresholdAlt = 10000;

        // networked simulator (plan files)
        public bool lltxIsNetworked = false;
        /// <summary>
        /// These paths start empty and are stored exactly as entered.
        /// </summary>
        public string lltxRemotePath = "";
        public string lltxLocalPath = "";

        // Google Earth
        public bool geIsNetworked = false;
        public string geRemotePath = "";
        public string geLivePath = "";
        /// <summary>
        /// The interval is an int like the other counters here.
        /// </summary>
        public int geLiveInterval = 5;
        public bool geAutoStart = false;
        public bool geLiveShowUser = true;
        public bool geShowUserRoute = true;
        public bool geRouteExtrude = false;
        public bool geFollowUser = false;
        public bool geLiveShowRoutes = true;
        public bool geLiveShowAllRoutes = false;
        public int geRouteTimelength = 10;

        // taxi guide
        public int taxilightModelIndex = 0;
        public bool fillInTaxilights = true;
        public double fillInDistance = 65;
        /// <summary>
        /// Any int is read back; the serializer does not check the port range.
        /// </summary>
        public int gaugeServerPort = 9000;

        /// <summary>
        /// A profile with the default settings; XmlSerializer overwrites the fields it finds.
        /// </summary>
        public Parameters()
        {
        }
    }
}
