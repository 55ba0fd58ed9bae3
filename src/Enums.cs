namespace BellaRia
{
    /// <summary>
    /// The state of a tracked AI aircraft.
    /// </summary>
    public enum TRAFFICSTATE
    {
        NONE = 0,
        PARKED,
        PUSHBACK_START,
        TAXI_LIVE,
        HOLD_FOR_AI,
        HOLD_FOR_USER,
        TAKEOFF,
        TAKEOFF_ROLL,
        HOVER_TO_DEPART_PREPARED,
        ENROUTE,
        SIMAI_ENROUTE,
        LANDING,
        TOUCHDOWN_PREPARED,
        TOUCHDOWN_SET,
        TAXI_IN,
        INBOUND,
        OUTBOUND
    }

    /// <summary>
    /// How live traffic is put into the simulator: LIVE follows the real-world waypoints
    /// (non-ATC aircraft), SIMAI flies ATC flight plans, HYBRID switches between both.
    /// </summary>
    public enum OPERATION_MODE
    {
        LIVE = 0,
        SIMAI = 1,
        HYBRID = 2
    }

    /// <summary>
    /// The online data source of live traffic.
    /// </summary>
    public enum DATASOURCE
    {
        NONE = 0,
        OPENSKY,
        REALTRAFFIC,
        FLIGHTAWARE
    }

    /// <summary>
    /// How SimAI flight plans are routed: DIRECT keeps the plan of origin, position and destination;
    /// the others follow the airways of that type read from the scenery (victor = low, jet = high).
    /// </summary>
    public enum ROUTING_TYPE
    {
        DIRECT = 0,
        VICTOR = 1,
        JET = 2,
        ALL = 3
    }

    /// <summary>
    /// Who flies a SimAI phase (taxi-in, takeoff): the simulator's own AI or this program.
    /// </summary>
    public enum SIMAI_OPMODE
    {
        SIMULATOR = 0,
        PROGRAM = 1
    }

    /// <summary>
    /// Values of the simulator variable "ENGINE TYPE".
    /// </summary>
    public enum EngineType
    {
        PISTON = 0,
        JET = 1,
        NONE = 2,
        HELO = 3,
        ROCKET = 4,
        TURBOPROP = 5
    }

    /// <summary>
    /// Values of the simulator variable "PUSHBACK STATE" (direction of a pushback).
    /// </summary>
    public enum PushbackAttachType
    {
        STRAIGHT = 0,
        LEFT = 1,
        RIGHT = 2
    }
}
