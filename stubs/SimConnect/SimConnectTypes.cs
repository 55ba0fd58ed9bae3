// Stand-in for the simulator's managed SimConnect library, used only to run the program here
// (no simulator runs on this machine). These are the enums, data structs and received-message
// classes the program uses, with only the members it uses.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.FlightSimulator.SimConnect
{
    /// <summary>Type of one datum in a data definition.</summary>
    public enum SIMCONNECT_DATATYPE
    {
        INT32,
        INT64,
        FLOAT64,
        STRING64,
        STRING256,
        XYZ,
        WAYPOINT
    }

    /// <summary>How often requested object data is sent; NEVER cancels a request.</summary>
    public enum SIMCONNECT_PERIOD
    {
        NEVER,
        ONCE,
        VISUAL_FRAME,
        SIM_FRAME,
        SECOND
    }

    /// <summary>Flags of an object data request.</summary>
    public enum SIMCONNECT_DATA_REQUEST_FLAG
    {
        DEFAULT = 0
    }

    /// <summary>Flags of an object data write.</summary>
    public enum SIMCONNECT_DATA_SET_FLAG
    {
        DEFAULT = 0
    }

    /// <summary>Flags of a transmitted client event.</summary>
    [Flags]
    public enum SIMCONNECT_EVENT_FLAG
    {
        DEFAULT = 0,
        GROUPID_IS_PRIORITY = 1
    }

    /// <summary>Kind of simulation object a by-type request asks for.</summary>
    public enum SIMCONNECT_SIMOBJECT_TYPE
    {
        AIRCRAFT
    }

    /// <summary>Kind of facility list asked for.</summary>
    public enum SIMCONNECT_FACILITY_LIST_TYPE
    {
        AIRPORT
    }

    /// <summary>How a Text call is shown.</summary>
    public enum SIMCONNECT_TEXT_TYPE
    {
        SCROLL_GREEN,
        MENU
    }

    /// <summary>The entry picked in a menu shown with Text, sent back as the event's dwData.</summary>
    public enum SIMCONNECT_TEXT_RESULT
    {
        MENU_SELECT_1,
        MENU_SELECT_2,
        MENU_SELECT_3,
        MENU_SELECT_4,
        MENU_SELECT_5,
        MENU_SELECT_6,
        MENU_SELECT_7,
        MENU_SELECT_8,
        MENU_SELECT_9,
        MENU_SELECT_10
    }

    /// <summary>Flags of an AI waypoint, one bit each.</summary>
    [Flags]
    public enum SIMCONNECT_WAYPOINT_FLAGS : uint
    {
        SPEED_REQUESTED = 1,
        ALTITUDE_IS_AGL = 2,
        ON_GROUND = 4,
        COMPUTE_VERTICAL_SPEED = 8,
        REVERSE = 16
    }

    /// <summary>How often requested client data is sent; NEVER cancels a request.</summary>
    public enum SIMCONNECT_CLIENT_DATA_PERIOD
    {
        NEVER,
        VISUAL_FRAME
    }

    /// <summary>Flags of a client data request; CHANGED sends only when the data differs.</summary>
    [Flags]
    public enum SIMCONNECT_CLIENT_DATA_REQUEST_FLAG
    {
        CHANGED = 1
    }

    /// <summary>Flags of a client data write.</summary>
    public enum SIMCONNECT_CLIENT_DATA_SET_FLAG
    {
        DEFAULT = 0
    }

    /// <summary>Flags of a client data area creation.</summary>
    public enum SIMCONNECT_CREATE_CLIENT_DATA_FLAG
    {
        DEFAULT = 0
    }

    /// <summary>Where and how an AI object is created; angles in degrees, altitude in feet.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SIMCONNECT_DATA_INITPOSITION
    {
        /// <summary>Latitude in degrees.</summary>
        public double Latitude;
        /// <summary>Longitude in degrees.</summary>
        public double Longitude;
        /// <summary>Altitude in feet.</summary>
        public double Altitude;
        /// <summary>Pitch in degrees.</summary>
        public double Pitch;
        /// <summary>Bank in degrees.</summary>
        public double Bank;
        /// <summary>True heading in degrees.</summary>
        public double Heading;
        /// <summary>1 puts the object on the ground.</summary>
        public uint OnGround;
        /// <summary>Airspeed in knots.</summary>
        public uint Airspeed;
    }

    /// <summary>One waypoint of an AI object's waypoint list.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SIMCONNECT_DATA_WAYPOINT
    {
        /// <summary>Latitude in degrees.</summary>
        public double Latitude;
        /// <summary>Longitude in degrees.</summary>
        public double Longitude;
        /// <summary>Altitude in feet.</summary>
        public double Altitude;
        /// <summary>SIMCONNECT_WAYPOINT_FLAGS bits.</summary>
        public uint Flags;
        /// <summary>Speed in knots.</summary>
        public double ktsSpeed;
        /// <summary>Throttle in percent.</summary>
        public double percentThrottle;
    }

    /// <summary>Three doubles, 24 bytes.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SIMCONNECT_DATA_XYZ
    {
        /// <summary>X.</summary>
        public double x;
        /// <summary>Y.</summary>
        public double y;
        /// <summary>Z.</summary>
        public double z;
    }

    /// <summary>A world position: latitude and longitude in degrees, altitude in metres.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SIMCONNECT_DATA_LATLONALT
    {
        /// <summary>Latitude in degrees.</summary>
        public double Latitude;
        /// <summary>Longitude in degrees.</summary>
        public double Longitude;
        /// <summary>Altitude in metres.</summary>
        public double Altitude;
    }

    /// <summary>Pitch, bank and heading in degrees.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SIMCONNECT_DATA_PBH
    {
        /// <summary>Pitch.</summary>
        public float Pitch;
        /// <summary>Bank.</summary>
        public float Bank;
        /// <summary>Heading.</summary>
        public float Heading;
    }

    /// <summary>How an observer (camera) moves and turns.</summary>
    public enum SIMCONNECT_OBSERVER_REGIME
    {
        TELLURIAN,
        TERRESTRIAL,
        GHOST
    }

    /// <summary>A new observer (camera): where it stands, where it looks and its lens.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SIMCONNECT_DATA_OBSERVER
    {
        /// <summary>Position.</summary>
        public SIMCONNECT_DATA_LATLONALT Position;
        /// <summary>Rotation in degrees.</summary>
        public SIMCONNECT_DATA_PBH Rotation;
        /// <summary>A SIMCONNECT_OBSERVER_REGIME value.</summary>
        public uint Regime;
        /// <summary>True turns the observer towards the target it tracks.</summary>
        public bool RotateOnTarget;
        /// <summary>True keeps the focus fixed.</summary>
        public bool FocusFixed;
        /// <summary>Focal length.</summary>
        public float FocalLength;
        /// <summary>Horizontal field of view in degrees.</summary>
        public float FieldOfViewH;
        /// <summary>Vertical field of view in degrees.</summary>
        public float FieldOfViewV;
        /// <summary>Step of one move in metres.</summary>
        public float LinearStep;
        /// <summary>Step of one turn in degrees.</summary>
        public float AngularStep;
    }

    /// <summary>One airport of an airport list.</summary>
    public struct SIMCONNECT_DATA_FACILITY_AIRPORT
    {
        /// <summary>ICAO code.</summary>
        public string Icao;
    }

    /// <summary>Base of every received message.</summary>
    public class SIMCONNECT_RECV
    {
        /// <summary>Kind of message.</summary>
        public uint dwID;
    }

    /// <summary>Sent once after the connection opens.</summary>
    public class SIMCONNECT_RECV_OPEN : SIMCONNECT_RECV
    {
        /// <summary>Name of the simulator.</summary>
        public string szApplicationName;
        /// <summary>Build number of the simulator.</summary>
        public uint dwApplicationBuildMajor;
    }

    /// <summary>Answer to RequestSystemState.</summary>
    public class SIMCONNECT_RECV_SYSTEM_STATE : SIMCONNECT_RECV
    {
        /// <summary>Request id passed to RequestSystemState.</summary>
        public uint dwRequestID;
        /// <summary>Integer state ("Sim": 1 while the user flies).</summary>
        public uint dwInteger;
        /// <summary>String state ("AircraftLoaded": the aircraft file).</summary>
        public string szString;
    }

    /// <summary>An error the simulator reports for an earlier call.</summary>
    public class SIMCONNECT_RECV_EXCEPTION : SIMCONNECT_RECV
    {
        /// <summary>Error number.</summary>
        public uint dwException;
    }

    /// <summary>A system event, a mapped client event or a menu/text result.</summary>
    public class SIMCONNECT_RECV_EVENT : SIMCONNECT_RECV
    {
        /// <summary>Notification group of the event.</summary>
        public uint uGroupID;
        /// <summary>Client event id.</summary>
        public uint uEventID;
        /// <summary>Event data.</summary>
        public uint dwData;
    }

    /// <summary>A system event that carries a file name.</summary>
    public class SIMCONNECT_RECV_EVENT_FILENAME : SIMCONNECT_RECV_EVENT
    {
        /// <summary>The file.</summary>
        public string szFileName;
    }

    /// <summary>ObjectAdded / ObjectRemoved; dwData is the object id.</summary>
    public class SIMCONNECT_RECV_EVENT_OBJECT_ADDREMOVE : SIMCONNECT_RECV_EVENT
    {
    }

    /// <summary>The object id given to an AICreate* call.</summary>
    public class SIMCONNECT_RECV_ASSIGNED_OBJECT_ID : SIMCONNECT_RECV
    {
        /// <summary>Request id passed to the create call.</summary>
        public uint dwRequestID;
        /// <summary>The new object's id.</summary>
        public uint dwObjectID;
    }

    /// <summary>Object data; dwData[0] is the struct registered for the define.</summary>
    public class SIMCONNECT_RECV_SIMOBJECT_DATA : SIMCONNECT_RECV
    {
        /// <summary>Request id.</summary>
        public uint dwRequestID;
        /// <summary>Object the data belongs to.</summary>
        public uint dwObjectID;
        /// <summary>Data definition used.</summary>
        public uint dwDefineID;
        /// <summary>The data.</summary>
        public object[] dwData;
    }

    /// <summary>One object's data in answer to RequestDataOnSimObjectType.</summary>
    public class SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE : SIMCONNECT_RECV_SIMOBJECT_DATA
    {
    }

    /// <summary>Client data; dwData[0] is the struct registered for the define.</summary>
    public class SIMCONNECT_RECV_CLIENT_DATA : SIMCONNECT_RECV_SIMOBJECT_DATA
    {
    }

    /// <summary>A list of airports.</summary>
    public class SIMCONNECT_RECV_AIRPORT_LIST : SIMCONNECT_RECV
    {
        /// <summary>Number of entries in rgData.</summary>
        public uint dwArraySize;
        /// <summary>SIMCONNECT_DATA_FACILITY_AIRPORT entries.</summary>
        public object[] rgData;
    }
}
