/*
 * Declares, as part of MainDialog, the numeric IDs and fixed-layout structs used with SimConnect.
 * The enums give definition, event, request, notification-group, menu and client-data IDs, and
 * each struct is the shape that a data definition's values are marshalled into or out of. Every
 * struct uses sequential layout with Pack = 1, so fields sit back to back with no padding. A
 * struct's field order, count and sizes must therefore match the order and data types of the
 * definition entries registered for it. Enum members without explicit values take their position
 * as ID, so inserting or reordering members renumbers those after them.
 */
using System.Runtime.InteropServices;
using Microsoft.FlightSimulator.SimConnect;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Media;
using System.Net.Sockets;
using System.Data.SQLite;


namespace BellaRia
{
    public partial class MainDialog : Form
    {
        /// <summary>
        /// Members take IDs 0 to 28 in declaration order. No member carries a reference to a
        /// struct, so which struct a definition fills is decided only where it is registered.
        /// </summary>
        public enum DEFINITIONS
        {
            AC_POSITIONSTRUCT,
            AC_FLIGHTDATA,
            AI_DATASTRUCT,
            AIWAYPOINTS,
            ACNAME,
            AC_DATA,
            AC_HEADING,
            EXITSTRUCT,
            CHECK_OBJECT,
            REPOSITION_STRUCT,
            REPOSITION_STRUCT_PBH,
            TIMEDATA,
            AC_LLAGLSTRUCT,
            AC_PBHSTRUCT,
            AC_LLASTRUCT,
            HELO_COMBUSTION,
            VELOCITY_STRUCT,
            Z_VELOCITY_STRUCT,
            HOLD_LINE_STRUCT,
            RUDDER_STRUCT,
            ENG_COMBUSTION,
            ENG_POS_1,
            ENG_POS_2,
            ENG_POS_3,
            ENG_POS_4,
            CONTROL_SURFACES,
            AVATAR_CONTROL_STRUCT,
            CLIENT_GAUGE_DATA,
            CLIENT_KEY_EVENTS
        };
        /// <summary>
        /// Client event IDs run from 0 to 73 in declaration order; inserting a member shifts every
        /// ID after it.
        /// </summary>
        public enum EVENTS
        {
            PAUSE,
            COMS_MENU,
            ADDED_OBJECT,
            REMOVED_OBJECT,
            CRASHED,
            RELOAD_USER_AIRCRAFT,
            SITUATION_RESET,
            AIRCRAFT_LOADED,
            FLIGHT_LOADED,
            SIMSTART,
            FREEZE_LATITUDE_LONGITUDE_TOGGLE,
            FREEZE_ALTITUDE_TOGGLE,
            FREEZE_ATTITUDE_TOGGLE,
            POS_CHANGE,
            SLEW_ON,
            SLEW_OFF,
            AXIS_SLEW_AHEAD_SET,
            AXIS_SLEW_SIDEWAYS_SET,
            AXIS_SLEW_HEADING_SET,
            AXIS_SLEW_ALT_SET,
            AXIS_SLEW_BANK_SET,
            AXIS_SLEW_PITCH_SET,
            AXIS_RUDDER_SET,
            GEAR_UP,
            GEAR_DOWN,
            FLAPS_UP,
            FLAPS_DOWN,
            VIEW_MODE,
            VIEW_RESET,
            PREV_SUB_VIEW,
            NEXT_SUB_VIEW,
            VIEW_COCKPIT_FORWARD,
            VIEW_VIRTUAL_COCKPIT_FORWARD,
            MOUSE_LOOK_TOGGLE,
            PAN_RESET,
            PAN_LEFT,
            PAN_RIGHT,
            PAN_UP,
            PAN_DOWN,
            ZOOM_IN_KEY,
            ZOOM_OUT_KEY,
            ZOOM_IN,
            ZOOM_OUT,
            ZOOM_1X,
            CHASE_DISTANCE_ADD,
            CHASE_DISTANCE_SUB,
            ZULU_YEAR_SET,
            ZULU_DAY_SET,
            ZULU_HOURS_SET,
            ZULU_MINUTES_SET,
            ENGINE_START,
            ENGINE_STOP,
            REQUEST_JETWAY,
            TOGGLE_AIRCRAFT_EXIT,
            TOGGLE_MASTER_BATTERY_ALTERNATOR,
            STROBE_TOGGLE,
            LANDING_TOGGLE,
            BEACON_TOGGLE,
            NAV_TOGGLE,
            TAXI_TOGGLE,
            MASTER_BATTERY_SET,
            STROBES_SET,
            BEACON_LIGHTS_SET,
            NAV_LIGHTS_SET,
            SPOILERS_SET,
            BRAKES,
            COM_RADIO_SET,
            DISPLAY_INFO,
            MIXTURE_SET,
            ELEVATOR_SET,
            TOGGLE_PUSHBACK,
            TUG_HEADING,
            TUG_SPEED,
            COM_RADIO
        };
        /// <summary>
        /// Named requests take IDs 0 (NO_REQUEST) to 44 (CREATE_AI_TRACKER). The BASE and END pairs
        /// from 1000 up mark blocks of IDs with no member of their own, sized 2000, 3000, 1000,
        /// 1000 and 500; for example, 1005 lies in the native AI block and matches no named
        /// request. Adding more than 955 implicit members would reach 1000 and duplicate
        /// NATIVE_AI_DATA_BASE.
        /// </summary>
        public enum DATA_REQUESTS {
            NO_REQUEST,
            REQUEST_GENERIC_REMOVE,
            ONE_SECOND_LOOP,
            USER_DATA_LOOP,
            REQUEST_AC_DATA,
            REQUEST_ALL_AI_DATA,
            REQUEST_AIRPORT_LIST,
            REQUEST_OBJECT_CHECK,
            REQUEST_RELEASE_CONTROL,
            CREATE_PARKED_AIRCRAFT,
            REQUEST_PARKED_AIRCRAFT_DATA,
            CREATE_STATIC_AIRCRAFT,
            REQUEST_STATIC_AIRCRAFT_DATA,
            CREATE_OFFLINE_AIRCRAFT,
            REQUEST_OFFLINE_AIRCRAFT_DATA,
            REPLACE_OFFLINE_AIRCRAFT,
            REPLACE_OFFLINE_AIRCRAFT_DATA,
            CREATE_OFFLINE_ENROUTE_AIRCRAFT,
            REQUEST_OFFLINE_ENROUTE_AIRCRAFT_DATA,
            CREATE_HELIPAD_OBJECT,
            CREATE_HELIPAD_OBJECT_DATA,
            CREATE_LIVE_AIRCRAFT,
            CREATE_SIMAI_AIRCRAFT,
            SWITCH_TO_LIVE_AIRCRAFT,
            SWITCH_TO_SIMAI_AIRCRAFT,
            MOVE_STATIC_AIRCRFAT,
            GE_ONE_SECOND_LOOP,
            CHANGE_VIEW_LOOP,
            SYSTEM_STATE,
            SET_AI_SLIDERS,
            SET_AI_SLIDERS_ZERO,
            SET_FLIGHTPLAN,
            AC_SET_HEADING,
            MARKER_CREATE,
            TAXILIGHT_CREATE,
            REQUEST_EXIT_OPEN,
            REQUEST_TIME,
            REQUEST_CLIENT_KEY_EVENTS,
            REQUEST_OBSERVER_ALT,
            ATTACH_AI_OBJECT,
            ATTACH_TRACKER_OBJECT,
            CREATE_GROUND_OBJECT,
            GET_ENGINE_POS,
            CREATE_ENGINE_EFFECT,
            CREATE_AI_TRACKER,
            NATIVE_AI_DATA_BASE = 1000,
            NATIVE_AI_DATA_END = 2999,
            OFFLINE_AI_DATA_BASE = 3000,
            OFFLINE_AI_DATA_END = 5999,
            FSX_HELO_DATA_BASE = 6000,
            FSX_HELO_DATA_END = 6999,
            AI_CHASER_LOOP_BASE = 7000,
            AI_CHASER_LOOP_END = 7999,
            CREATE_AI_CHASER_BASE = 8000,
            CREATE_AI_CHASER_END = 8499
        };
        /// <summary>
        /// Groups take IDs 0 to 5 in declaration order, so MENU_GROUP is 5.
        /// </summary>
        public enum NOTIFICATION_GROUPS
        {
            GROUP_VIEW,
            GROUP_TIME,
            GROUP_SLEW,
            GROUP_SYSTEMS,
            GROUP_FREEZE,
            MENU_GROUP
        };

        /// <summary>
        /// Explicit values keep these clear of the 0 to 73 range used by EVENTS.
        /// </summary>
        public enum MENU_EVENTS
        {
            TOP_MENU = 200,
            SHOW_FREQUENCIES = 201,
            SHOW_FLIGHT_INFO = 202
        }

        /// <summary>
        /// The explicit values 750 and 751 keep these IDs fixed whatever the member order.
        /// </summary>
        private enum CLIENT_DATA_ID
        {
            GAUGE_DATA = 750,
            KEY_EVENTS = 751
        };

        /// <summary>
        /// Lays out as 528 bytes: seventeen leading doubles, then a mix of 8-byte longs and
        /// doubles, the 24-byte eyepoint and three 64-byte ATC strings. The long fields are 64-bit,
        /// so their definition entries must be 64-bit integers, not 32-bit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct acPositionStruct
        {
			public double latitude;
			public double longitude;
			public double altitude;
			public double altAGL;
			public double pitch;
			public double bank;
			public double heading;
			public double speed;
			public double ias;
			public double vs;
			public double velocityBodyX;
			public double velocityBodyY;
			public double velocityBodyZ;
			public double windSpeed;
			public double windDir;
			public double temperature;
			public double visibility;
			public long precipState;
			public long precipRate;
			public long dayOfWeek;
			public long flapsHandlePos;
			public long afterBurnerStage;
			public double gearHandlePos;
			public long isGearRetractable;
			public long onGround;
			/// <summary>
			/// elevatorPosition and the twelve throttle, mixture and combustion longs after it
			/// repeat the tail of acStruct field for field.
			/// </summary>
			public double elevatorPosition;
			public long throttle_1;
			public long throttle_2;
			public long throttle_3;
			public long throttle_4;
            public long mixture_1;
            public long mixture_2;
            public long mixture_3;
            public long mixture_4;
            public long combustion_1;
            public long combustion_2;
            public long combustion_3;
            public long combustion_4;
            //  SITUATION_DATA
            public double comActiveFrequency;
            /// <summary>
            /// SIMCONNECT_DATA_XYZ holds three doubles, so eyepoint takes 24 bytes inline between
            /// comActiveFrequency and atcId.
            /// </summary>
            public SIMCONNECT_DATA_XYZ eyepoint;

            // ATC
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string atcId;
			/// <summary>
			/// Like atcId above, each ByValTStr string here is marshalled as a fixed 64-byte ANSI
			/// field (the struct's default character set), holding at most 63 characters plus a
			/// terminating null; longer text is cut.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string atcAirline;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string flightNumber;
        }

		/// <summary>
		/// 616 bytes: two 256-byte strings, elevatorPosition, then the same twelve throttle,
		/// mixture and combustion longs as setCombustionStruct.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct acStruct
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string title;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string category;
			public double elevatorPosition;
			public long throttle_1;
			public long throttle_2;
			public long throttle_3;
			public long throttle_4;
            public long mixture_1;
            public long mixture_2;
            public long mixture_3;
            public long mixture_4;
            public long combustion_1;
            public long combustion_2;
            public long combustion_3;
            public long combustion_4;
		}

		/// <summary>
		/// 1212 bytes with no padding. etd, eta and isUserSim open the struct as 64-bit longs,
		/// while currentWaypoint and the four light fields are 4-byte ints, so their definition
		/// entries must be 32-bit. Because of those ints, comActiveFrequency starts at byte 276,
		/// which is not a multiple of 8.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct aiDataStruct
		{

			// Time
			public long etd;
			public long eta;

			// User sim
			public long isUserSim;

			// Not visible data
			public double latitude;
			public double longitude;
			public double altitude;
			public double altAGL;
			public double groundSpeed;   // In m/s adjusted by wind
			public double pitch;
			public double bank;
			public double heading;
			public double velocityBodyX;
			public double velocityBodyY;
			public double velocityBodyZ;
			public double ias;
			public double vs;
			public double maxMach;

			// Aircraft values
			public long engineType;
			public long numberOfEngs;
			public long engCombustion;
			public long throttlePos;
			public long flapsHandlePos;
			public long afterBurnerStage;
			public double gearHandlePos;
			public long isGearRetractable;
			public long isOnGround;
			public double wingSpan;
			public double pushbackOffsetX;
			public double pushbackOffsetY;
			public double pushbackOffsetZ;    // including gearHandlePos offset
			public double staticCgToGround;   // Need for precise ground placement
			public double staticPitch;        // Real pitch value of ac on ground (exkl FSX models)
			public int currentWaypoint;

			// Lights
			public int landingLights;
			public int strobe;
			public int navLights;
			public int beacon;

			// ATC-Data
			public double comActiveFrequency;
			public double windDir;

            public SIMCONNECT_DATA_XYZ eyepoint;
            /// <summary>
            /// title takes 256 bytes and the ten strings after it take 64 each, giving 896 bytes of
            /// text at the end of the struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string title;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string atcAirline;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string atcModel;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string atcId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string atcType;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string flightNumber;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string trafficState;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string fromAirport;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string toAirport;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string assignedRunway;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string assignedParking;
		}

		/// <summary>
		/// 192 bytes: the same three 64-byte strings, in the same order, as the tail of
		/// acPositionStruct.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct flightInfoStruct
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string atcId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string atcAirline;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string flightNumber;
		}

		/// <summary>
		/// Field for field identical to flightInfoStruct; nothing links the two, so editing one
		/// leaves the other as it was.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct nameStruct
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string atcId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string atcAirline;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string flightNumber;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct acHeadingStruct
		{
			public double heading;
		}

		/// <summary>
		/// 56 bytes: six doubles and then a 64-bit onGround. Heading comes before pitch and bank
		/// here, unlike in acPBHStruct.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct repositionStruct
		{
			public double latitude;
			public double longitude;
			public double altitude;
			public double heading;
			public double pitch;
			public double bank;
			public long onGround;
		}

		/// <summary>
		/// Same fields, order and 56-byte size as repositionStruct, with no shared declaration, so
		/// a change to one is not carried to the other.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct repositionStructPbh
		{
			public double latitude;
			public double longitude;
			public double altitude;
			public double heading;
			public double pitch;
			public double bank;
			public long onGround;
		}

		/// <summary>
		/// 768 bytes: 704 bytes of strings first (two of 256 and three of 64), then seven doubles
		/// and the 64-bit isUserSim.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct checkObjectStruct
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string title;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string category;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string atcId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string fromIcao;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string trafficState;  // Parked/Stay
			public double latitude;
			public double longitude;
			public double altAGL;
			public double wingSpan;
			public double pushbackOffsetZ;    // including gearHandlePos offset
			public double staticCgToGround;
			public double staticPitch;        // Real pitch value of ac on ground (exkl FSX models)
			public long isUserSim;
		}

		/// <summary>
		/// Four doubles, 32 bytes, one for each exitOpen index from 0 to 3.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct exitStruct
		{
			public double exitOpen_0;
			public double exitOpen_1;
			public double exitOpen_2;
			public double exitOpen_3;
		}

		/// <summary>
		/// A single 256-byte inline string of at most 255 characters.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct menuStruct
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
			public string text;
		}

		/// <summary>
		/// 16 bytes of 32-bit ints, so each definition entry must be 32-bit. For example, a time of
		/// 45000 is 12:30:00 Zulu.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct timeStruct
		{
			public int time;       // Zulu time in seconds
			public int dayOfYear;
			public int year;       // ZULU_YEAR
			public int offset;
		}

		/// <summary>
		/// Three doubles packed into 24 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct accelStruct
		{
			public double accelerationX;
			public double accelerationY;
			public double accelerationZ;
		}

		/// <summary>
		/// 32 bytes: the three doubles of acLLAStruct plus a 64-bit simOnGround.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct acLLAGLStruct
		{
			public double latitude;
			public double longitude;
			public double altitude;
			public long simOnGround;
		}

		/// <summary>
		/// The order is pitch, bank, heading, which differs from the heading, pitch, bank order of
		/// repositionStruct, so values cannot be copied across by position.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct acPBHStruct
		{
			public double pitch;
			public double bank;
			public double heading;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct acLLAStruct
		{
			public double latitude;
			public double longitude;
			public double altitude;
		}

		/// <summary>
		/// 24 bytes. socketport, lamptype and dialogOpen are all doubles, so whatever reads or
		/// writes this client data must use 8-byte floating-point values even for whole numbers; a
		/// port of 8080 is stored as 8080.0.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct cdaGaugeDataTransmitStruct
		{
			public double socketport;
			public double lamptype;
			public double dialogOpen;
		}

		/// <summary>
		/// A single 8-byte double.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct cdaGaugeKeyEventsStruct
		{
			public double keyEvents;
		}

		/// <summary>
		/// 24 bytes: the three doubles of one SIMCONNECT_DATA_XYZ.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct enginePositionStruct
		{
			public SIMCONNECT_DATA_XYZ enginePos;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct turnStruct
		{
			public double velocity;
		}

		/// <summary>
		/// Three doubles, 24 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct veloStruct
		{
			public double velocityX;
			public double velocityY;
			public double velocityZ;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct zveloStruct
		{
			public double velocityZ;
		}

		/// <summary>
		/// Two doubles, 16 bytes, turn before translate.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct holdLineStruct
		{
			public double turnVelocity;
			public double translateVelocity;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct setElevatorStruct
		{
			public double elevatorPosition;
		}

		/// <summary>
		/// 96 bytes: the twelve 64-bit fields in the order they take in acStruct, without the
		/// elevatorPosition that comes before them there.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct setCombustionStruct
		{
			public long throttle_1;
			public long throttle_2;
			public long throttle_3;
			public long throttle_4;
            public long mixture_1;
            public long mixture_2;
            public long mixture_3;
            public long mixture_4;
            public long combustion_1;
            public long combustion_2;
            public long combustion_3;
            public long combustion_4;
		}

		/// <summary>
		/// 16 bytes. combustion_1 is a double here, whereas the combustion fields in the other
		/// structs are 64-bit longs.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct combustionStruct
		{
			public double combustion_1;
			public double rotorRpm_1;
		}
	}
}
