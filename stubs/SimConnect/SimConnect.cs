// Stand-in for the simulator's managed SimConnect library, used only to run the program here
// (no simulator runs on this machine). It keeps the objects the program creates and the values it
// writes, answers requests from them and from the user aircraft state the tester gives, and
// records every call that reaches "the simulator". Settings (environment variables):
//   SIMCONNECT_STANDIN_NOSIM=1        the constructor throws COMException (no simulator running)
//   SIMCONNECT_STANDIN_APPNAME=name   simulator name sent in Open (default "SimConnect stand-in")
//   SIMCONNECT_STANDIN_BUILD=n        build number sent in Open (default 0)
//   SIMCONNECT_STANDIN_USER=path      key=value lines: the user aircraft state
//   SIMCONNECT_STANDIN_CONTROL=path   text file the tester appends commands to
//   SIMCONNECT_STANDIN_LOG=path       readable log of what reached the simulator
//   SIMCONNECT_STANDIN_SIMOBJECTS=dir the simulator's SimObjects folder: a created object whose title
//                                     is a [fltsim.N] title of an aircraft.cfg there gets that
//                                     file's engine simvars
//   SIMCONNECT_STANDIN_GROUND=path    the ground layout of the installation's airports, a line each:
//                                     PARKING ICAO latitude longitude heading radius(m),
//                                     POINT ICAO index latitude longitude (taxi points),
//                                     PATH ICAO from to type (taxi paths; type 2 runway)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Microsoft.FlightSimulator.SimConnect
{
    /// <summary>
    /// One connection to the (stand-in) simulator. Replies are queued and announced to the window
    /// given at construction with its message number; ReceiveMessage raises the next one.
    /// </summary>
    public class SimConnect : IDisposable
    {
        /// <summary>Object id that means the user aircraft.</summary>
        public const uint SIMCONNECT_OBJECT_ID_USER = 0;
        /// <summary>Placeholder for an unused id argument.</summary>
        public const uint SIMCONNECT_UNUSED = uint.MaxValue;

        /// <summary>Handler of the Open message.</summary>
        public delegate void RecvOpenEventHandler(SimConnect sender, SIMCONNECT_RECV_OPEN data);
        /// <summary>Handler of the Quit message.</summary>
        public delegate void RecvQuitEventHandler(SimConnect sender, SIMCONNECT_RECV data);
        /// <summary>Handler of a system state answer.</summary>
        public delegate void RecvSystemStateEventHandler(SimConnect sender, SIMCONNECT_RECV_SYSTEM_STATE data);
        /// <summary>Handler of an exception message.</summary>
        public delegate void RecvExceptionEventHandler(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data);
        /// <summary>Handler of client data.</summary>
        public delegate void RecvClientDataEventHandler(SimConnect sender, SIMCONNECT_RECV_CLIENT_DATA data);
        /// <summary>Handler of by-type object data.</summary>
        public delegate void RecvSimobjectDataBytypeEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data);
        /// <summary>Handler of events.</summary>
        public delegate void RecvEventEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT data);
        /// <summary>Handler of object added/removed events.</summary>
        public delegate void RecvEventObjectAddremoveEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT_OBJECT_ADDREMOVE data);
        /// <summary>Handler of events carrying a file name.</summary>
        public delegate void RecvEventFilenameEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME data);
        /// <summary>Handler of assigned object ids.</summary>
        public delegate void RecvAssignedObjectIdEventHandler(SimConnect sender, SIMCONNECT_RECV_ASSIGNED_OBJECT_ID data);
        /// <summary>Handler of airport lists.</summary>
        public delegate void RecvAirportListEventHandler(SimConnect sender, SIMCONNECT_RECV_AIRPORT_LIST data);
        /// <summary>Handler of object data.</summary>
        public delegate void RecvSimobjectDataEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data);

        /// <summary>Raised once after the connection opens.</summary>
        public event RecvOpenEventHandler OnRecvOpen;
        /// <summary>Raised when the simulator quits.</summary>
        public event RecvQuitEventHandler OnRecvQuit;
        /// <summary>Raised with the answer to RequestSystemState.</summary>
        public event RecvSystemStateEventHandler OnRecvSystemState;
        /// <summary>Raised for errors of earlier calls (the stand-in reports none).</summary>
        public event RecvExceptionEventHandler OnRecvException;
        /// <summary>Raised with requested client data.</summary>
        public event RecvClientDataEventHandler OnRecvClientData;
        /// <summary>Raised with each object's data for RequestDataOnSimObjectType.</summary>
        public event RecvSimobjectDataBytypeEventHandler OnRecvSimobjectDataBytype;
        /// <summary>Raised for system events, mapped client events and menu/text results.</summary>
        public event RecvEventEventHandler OnRecvEvent;
        /// <summary>Raised when an object is added or removed.</summary>
        public event RecvEventObjectAddremoveEventHandler OnRecvEventObjectAddremove;
        /// <summary>Raised for system events that carry a file name.</summary>
        public event RecvEventFilenameEventHandler OnRecvEventFilename;
        /// <summary>Raised with the object id of each AICreate* call, in call order.</summary>
        public event RecvAssignedObjectIdEventHandler OnRecvAssignedObjectId;
        /// <summary>Raised with airport lists (the stand-in sends none).</summary>
        public event RecvAirportListEventHandler OnRecvAirportList;
        /// <summary>Raised with requested object data.</summary>
        public event RecvSimobjectDataEventHandler OnRecvSimobjectData;

        /// <summary>One value held for an object, with the units it was given in.</summary>
        private class Val
        {
            public double N;
            public string S;
            public double[] X;
            public string Unit;
        }

        /// <summary>An object in the simulator: the user aircraft or one that was created.</summary>
        private class SimObj
        {
            public uint Id;
            public bool Aircraft;
            public Dictionary<string, Val> Vars = new Dictionary<string, Val>();
            public object[] Waypoints;
            /// <summary>Index in Waypoints of the one the object flies to.</summary>
            public int Next;
            public string FlightPlan;
        }

        private class Datum
        {
            public string Name;
            public string Units;
            public SIMCONNECT_DATATYPE Type;
        }

        private class Request
        {
            public uint Rid, Did, Oid;
            public SIMCONNECT_PERIOD Period;
            public DateTime Last;
            public bool Pending;
        }

        private class ClientRequest
        {
            public uint Rid, Did;
            public string Area;
            public bool ChangedOnly;
            public byte[] Last;
            public bool Pending;
        }

        /// <summary>An observer (camera) a client created: where it stands and what it looks at.</summary>
        private class Camera
        {
            public string Name;
            public SIMCONNECT_DATA_LATLONALT Position;
            public SIMCONNECT_DATA_PBH Rotation;
            public bool RotateOnTarget;
            public float FovH, FovV;
            public uint TrackedId = SIMCONNECT_UNUSED;
            public uint AttachedId = SIMCONNECT_UNUSED;
            public SIMCONNECT_DATA_XYZ Offset;
        }

        private class MenuItem
        {
            public string Text;
            public uint EventId, Data;
        }

        private const uint UserId = 1;
        // The program calls in from worker threads too (creates from its background worker), so
        // every entry point holds this lock; handlers are raised outside it.
        private static readonly object gate = new object();
        private static readonly Dictionary<uint, SimObj> objects = new Dictionary<uint, SimObj>();
        private static readonly Dictionary<string, byte[]> clientAreas = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<SimConnect> live = new List<SimConnect>();
        private static uint nextObjectId = 2;
        private static string userAircraftPath = "";
        private static uint simState;
        private static DateTime lastMove;
        private static readonly Dictionary<string, Camera> cameras = new Dictionary<string, Camera>();
        private static string currentView = "";
        private static string weatherMode = "global";
        private static readonly Dictionary<string, string> observations = new Dictionary<string, string>();
        private static readonly string logPath = Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN_LOG");
        private static readonly string controlPath = Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN_CONTROL");
        private static readonly string simObjectsPath = Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN_SIMOBJECTS");
        private static readonly string groundPath = Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN_GROUND");
        /// <summary>aircraft.cfg path by [fltsim.N] title, read from simObjectsPath on first use.</summary>
        private static Dictionary<string, string> cfgByTitle;
        private static long controlPos = (controlPath != null && File.Exists(controlPath)) ? new FileInfo(controlPath).Length : 0;
        private static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc",
            BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Message).MakeByRefType() }, null);

        private readonly string name;
        private readonly IntPtr hWnd;
        private readonly int message;
        private readonly System.Windows.Forms.Timer frameTimer = new System.Windows.Forms.Timer();
        private readonly Queue<Action> queue = new Queue<Action>();
        private bool disposed;
        private readonly Dictionary<uint, List<Datum>> defines = new Dictionary<uint, List<Datum>>();
        private readonly Dictionary<uint, Type> defineTypes = new Dictionary<uint, Type>();
        private readonly Dictionary<uint, Type> clientDefineTypes = new Dictionary<uint, Type>();
        private readonly Dictionary<uint, List<uint[]>> clientDefines = new Dictionary<uint, List<uint[]>>();
        private readonly Dictionary<uint, string> clientDataNames = new Dictionary<uint, string>();
        private readonly Dictionary<uint, string> eventNames = new Dictionary<uint, string>();
        private readonly Dictionary<uint, uint> eventGroups = new Dictionary<uint, uint>();
        private readonly Dictionary<string, uint> systemEvents = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        private readonly List<MenuItem> menuItems = new List<MenuItem>();
        private readonly Dictionary<uint, Request> periodic = new Dictionary<uint, Request>();
        private readonly Dictionary<uint, ClientRequest> clientRequests = new Dictionary<uint, ClientRequest>();
        private uint? menuTextEvent;

        /// <summary>
        /// Opens a connection; replies are announced to window hWnd with message userEventWin32.
        /// Throws COMException when SIMCONNECT_STANDIN_NOSIM=1 (no simulator running).
        /// </summary>
        public SimConnect(string szName, IntPtr hWnd, uint userEventWin32, WaitHandle hEventHandle, uint configIndex)
        {
            lock (gate)
            {
                if (Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN_NOSIM") == "1")
                {
                    Log(szName + ": refused, no simulator (SIMCONNECT_STANDIN_NOSIM=1)");
                    throw new COMException("No simulator is running (SIMCONNECT_STANDIN_NOSIM=1)", unchecked((int)0x80004005));
                }
                // The hEventHandle and configIndex arguments are ignored here. SimConnect signals
                // that wait handle when messages arrive and uses configIndex to pick a connection
                // entry from SimConnect.cfg. Every connection in the process shares one static
                // world, so all of them see the same objects, areas and cameras.
                name = szName;
                this.hWnd = hWnd;
                message = (int)userEventWin32;
                if (!objects.ContainsKey(UserId))
                {
                    objects[UserId] = new SimObj { Id = UserId, Aircraft = true };
                    LoadUserState();
                    // the simulator's clock starts at this machine's UTC where the user file names no time
                    DateTime utc = DateTime.UtcNow;
                    foreach (KeyValuePair<string, double> zulu in new Dictionary<string, double> { { "ZULU TIME", utc.TimeOfDay.TotalSeconds }, { "ZULU DAY OF YEAR", utc.DayOfYear }, { "ZULU YEAR", utc.Year } })
                    {
                        if (!objects[UserId].Vars.ContainsKey(zulu.Key))
                        {
                            SetNumber(objects[UserId], zulu.Key, zulu.Value, null);
                        }
                    }
                }
                live.Add(this);
                // Only the application name and the major build are filled in; the other version
                // fields of the Open message stay 0 in this stub.
                SIMCONNECT_RECV_OPEN open = new SIMCONNECT_RECV_OPEN();
                open.szApplicationName = Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN_APPNAME") ?? "SimConnect stand-in";
                uint build;
                uint.TryParse(Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN_BUILD"), out build);
                open.dwApplicationBuildMajor = build;
                Note("OPEN as \"" + open.szApplicationName + "\" build " + build);
                Enqueue(() => OnRecvOpen?.Invoke(this, open));
                // A Windows Forms timer ticks on the thread that built the connection, and only
                // while that thread runs a message loop. Objects move, the clock runs and periodic
                // data goes out only on these ticks, about 15 a second. The simulator sends
                // per-frame data at its own frame rate.
                frameTimer.Interval = 66;
                frameTimer.Tick += FrameTick;
                frameTimer.Start();
            }
        }

        /// <summary>Raises the next queued reply, if any; called when the window gets the message.</summary>
        public void ReceiveMessage()
        {
            Action next;
            lock (gate)
            {
                if (disposed || queue.Count == 0)
                {
                    return;
                }
                next = queue.Dequeue();
            }
            next();
        }

        /// <summary>Closes the connection; nothing is delivered afterwards.</summary>
        public void Dispose()
        {
            lock (gate)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                frameTimer.Stop();
                frameTimer.Dispose();
                queue.Clear();
                live.Remove(this);
                Note("CLOSE");
            }
        }

        /// <summary>Adds a datum (simulation variable) to a data definition.</summary>
        public void AddToDataDefinition(Enum defineId, string datumName, string unitsName, SIMCONNECT_DATATYPE datumType, float epsilon, uint datumId)
        {
            lock (gate)
            {
                // The epsilon and datumId arguments are dropped. SimConnect uses them for CHANGED
                // and TAGGED requests, which this stub does not honour.
                uint did = Id(defineId);
                if (!defines.ContainsKey(did))
                {
                    defines[did] = new List<Datum>();
                }
                defines[did].Add(new Datum { Name = Key(datumName), Units = unitsName, Type = datumType });
            }
        }

        /// <summary>Sets the struct that data of a definition is delivered as.</summary>
        public void RegisterDataDefineStruct<T>(Enum defineId)
        {
            lock (gate)
            {
                defineTypes[Id(defineId)] = typeof(T);
            }
        }

        /// <summary>Sets the struct that data of a definition is delivered as, for one kind of message.</summary>
        public void RegisterStruct<TRecv, T>(Enum id)
        {
            lock (gate)
            {
                if (typeof(TRecv) == typeof(SIMCONNECT_RECV_CLIENT_DATA))
                {
                    clientDefineTypes[Id(id)] = typeof(T);
                }
                else
                {
                    defineTypes[Id(id)] = typeof(T);
                }
            }
        }

        /// <summary>Requests an object's data once or periodically; NEVER cancels the request id.</summary>
        public void RequestDataOnSimObject(Enum requestId, Enum defineId, uint objectId, SIMCONNECT_PERIOD period, SIMCONNECT_DATA_REQUEST_FLAG flags, uint origin, uint interval, uint limit)
        {
            lock (gate)
            {
                // The flags, origin, interval and limit arguments are ignored, so CHANGED does not
                // hold back unchanged data. Every period but ONCE, NEVER and SECOND is sent on
                // each timer tick, as soon as the previous reply was handled.
                uint rid = Id(requestId), did = Id(defineId), oid = Obj(objectId);
                if (period == SIMCONNECT_PERIOD.NEVER)
                {
                    periodic.Remove(rid);
                }
                else if (period == SIMCONNECT_PERIOD.ONCE)
                {
                    object[] data = BuildData(did, oid);
                    // For an object that does not exist no reply comes at all. SimConnect would
                    // answer with an exception message, and this stub never raises
                    // OnRecvException.
                    if (data != null)
                    {
                        Enqueue(() => OnRecvSimobjectData?.Invoke(this, new SIMCONNECT_RECV_SIMOBJECT_DATA { dwRequestID = rid, dwObjectID = oid, dwDefineID = did, dwData = data }));
                    }
                }
                else
                {
                    periodic[rid] = new Request { Rid = rid, Did = did, Oid = oid, Period = period, Last = DateTime.MinValue };
                }
            }
        }

        /// <summary>Requests the data of every aircraft within radiusMeters of the user, one message each.</summary>
        public void RequestDataOnSimObjectType(Enum requestId, Enum defineId, uint radiusMeters, SIMCONNECT_SIMOBJECT_TYPE type)
        {
            lock (gate)
            {
                // The type argument is ignored: every object created as an aircraft within the
                // radius, the user included, answers, and the entry number and count fields of
                // each reply stay 0. SimConnect filters by object type and numbers the entries.
                uint rid = Id(requestId), did = Id(defineId);
                SimObj user = objects[UserId];
                foreach (SimObj o in objects.Values.Where(o => o.Aircraft).OrderBy(o => o.Id).ToList())
                {
                    if (Distance(user, o) <= radiusMeters)
                    {
                        uint oid = o.Id;
                        object[] data = BuildData(did, oid);
                        Enqueue(() => OnRecvSimobjectDataBytype?.Invoke(this, new SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE { dwRequestID = rid, dwObjectID = oid, dwDefineID = did, dwData = data }));
                    }
                }
            }
        }

        /// <summary>Writes an object's data (a struct for the definition, or an object[] of waypoints).</summary>
        public void SetDataOnSimObject(Enum defineId, uint objectId, SIMCONNECT_DATA_SET_FLAG flags, object data)
        {
            lock (gate)
            {
                uint did = Id(defineId), oid = Obj(objectId);
                SimObj o;
                List<Datum> def;
                // An unknown object or define is only logged here, where SimConnect reports it
                // through an exception message.
                if (!objects.TryGetValue(oid, out o) || !defines.TryGetValue(did, out def) || def.Count == 0)
                {
                    Note("SET define " + did + " on unknown object or define, id=" + oid);
                    return;
                }
                // Any object[] is taken as a waypoint list, whatever the definition names; its
                // entries are not checked against the definition.
                if (data is object[])
                {
                    o.Waypoints = (object[])((object[])data).Clone();
                    o.Next = 0;
                    Note("WAYPOINTS id=" + oid + " count=" + o.Waypoints.Length + " " + string.Join("; ", o.Waypoints.OfType<SIMCONNECT_DATA_WAYPOINT>().Select(w =>
                        F(w.Latitude) + "," + F(w.Longitude) + " alt " + F(w.Altitude) + " flags " + w.Flags + " kts " + F(w.ktsSpeed))));
                    return;
                }
                byte[] bytes = StructBytes(data);
                int pos = 0;
                StringBuilder sb = new StringBuilder();
                foreach (Datum d in def)
                {
                    int size = Size(d.Type);
                    if (pos + size > bytes.Length)
                    {
                        break;
                    }
                    Val v = new Val { Unit = d.Units };
                    switch (d.Type)
                    {
                        case SIMCONNECT_DATATYPE.INT32: v.N = BitConverter.ToInt32(bytes, pos); break;
                        case SIMCONNECT_DATATYPE.INT64: v.N = BitConverter.ToInt64(bytes, pos); break;
                        case SIMCONNECT_DATATYPE.FLOAT64: v.N = BitConverter.ToDouble(bytes, pos); break;
                        case SIMCONNECT_DATATYPE.XYZ: v.X = new double[] { BitConverter.ToDouble(bytes, pos), BitConverter.ToDouble(bytes, pos + 8), BitConverter.ToDouble(bytes, pos + 16) }; break;
                        case SIMCONNECT_DATATYPE.STRING64:
                        case SIMCONNECT_DATATYPE.STRING256: v.S = Encoding.Default.GetString(bytes, pos, size).Split('\0')[0]; break;
                        default: continue;
                    }
                    pos += size;
                    o.Vars[d.Name] = v;
                    sb.Append(" " + d.Name + "=" + Show(v));
                    if (d.Name == "PLANE ALTITUDE")
                    {
                        // the height above the ground follows (no terrain: the user's GROUND ALTITUDE)
                        SetNumber(o, "PLANE ALT ABOVE GROUND", Get(o, "PLANE ALTITUDE", "feet") - Get(objects[UserId], "GROUND ALTITUDE", "feet"), "feet");
                    }
                }
                Note("SET id=" + oid + " define " + did + ":" + sb);
            }
        }

        /// <summary>Asks for a system state: "AircraftLoaded" (aircraft file) or "Sim" (1 while flying).</summary>
        public void RequestSystemState(Enum requestId, string state)
        {
            lock (gate)
            {
                SIMCONNECT_RECV_SYSTEM_STATE reply = new SIMCONNECT_RECV_SYSTEM_STATE { dwRequestID = Id(requestId), szString = "" };
                // Only AircraftLoaded and Sim are answered. Any other state, such as DialogMode or
                // FlightLoaded, gets an empty string and 0 here.
                if (string.Equals(state, "AircraftLoaded", StringComparison.OrdinalIgnoreCase))
                {
                    reply.szString = userAircraftPath;
                }
                else if (string.Equals(state, "Sim", StringComparison.OrdinalIgnoreCase))
                {
                    reply.dwInteger = simState;
                }
                Enqueue(() => OnRecvSystemState?.Invoke(this, reply));
            }
        }

        /// <summary>
        /// Answers with the airports of the simulator's reality bubble, which the tester names in
        /// the user file (airports=ICAO,ICAO,...); none when it names none.
        /// </summary>
        public void RequestFacilitiesList(SIMCONNECT_FACILITY_LIST_TYPE type, Enum requestId)
        {
            lock (gate)
            {
                Val v;
                string list = objects[UserId].Vars.TryGetValue("AIRPORTS", out v) && v.S != null ? v.S : "";
                // The list type asked for is ignored: a single message is sent, listing airports
                // that carry only their ICAO code. SimConnect sends the kind of list requested,
                // with each airport's position.
                object[] airports = list.Split(',').Select(i => i.Trim()).Where(i => i.Length > 0)
                    .Select(i => (object)new SIMCONNECT_DATA_FACILITY_AIRPORT { Icao = i }).ToArray();
                SIMCONNECT_RECV_AIRPORT_LIST reply = new SIMCONNECT_RECV_AIRPORT_LIST { dwArraySize = (uint)airports.Length, rgData = airports };
                Enqueue(() => OnRecvAirportList?.Invoke(this, reply));
            }
        }

        /// <summary>Subscribes a client event id to a named system event.</summary>
        public void SubscribeToSystemEvent(Enum eventId, string systemEventName)
        {
            lock (gate)
            {
                // This stub raises only ObjectAdded and ObjectRemoved by itself. Other events such
                // as 1sec or SimStart reach a subscriber only when the tester writes them to the
                // control file, while the simulator raises them on its own.
                systemEvents[systemEventName] = Id(eventId);
            }
        }

        /// <summary>Maps a client event id to a simulator event name.</summary>
        public void MapClientEventToSimEvent(Enum eventId, string eventName)
        {
            lock (gate)
            {
                eventNames[Id(eventId)] = eventName;
            }
        }

        /// <summary>Adds a client event to a notification group, so this client hears when it fires.</summary>
        public void AddClientEventToNotificationGroup(Enum groupId, Enum eventId, bool maskable)
        {
            lock (gate)
            {
                eventGroups[Id(eventId)] = Id(groupId);
            }
        }

        /// <summary>Sends a mapped event to an object in the simulator.</summary>
        public void TransmitClientEvent(uint objectId, Enum eventId, uint data, Enum groupId, SIMCONNECT_EVENT_FLAG flags)
        {
            lock (gate)
            {
                // The groupId and flags arguments are ignored; the event only changes the few
                // values that ApplySimEvent keeps.
                uint eid = Id(eventId), oid = Obj(objectId);
                string simEvent;
                if (!eventNames.TryGetValue(eid, out simEvent))
                {
                    simEvent = "#" + eid;
                }
                Note("EVENT " + simEvent + " id=" + oid + " data=" + data);
                ApplySimEvent(simEvent, oid, data);
            }
        }

        /// <summary>Adds an item to the simulator's add-on menu; data comes back with its selection.</summary>
        public void MenuAddItem(string menuItem, Enum menuEventId, uint data)
        {
            lock (gate)
            {
                // The item is only recorded; a selection comes only from the tester's menu
                // command.
                menuItems.Add(new MenuItem { Text = menuItem, EventId = Id(menuEventId), Data = data });
                Note("MENU add \"" + menuItem + "\" event " + Id(menuEventId) + " data " + data);
            }
        }

        /// <summary>Adds a sub-item under a menu item.</summary>
        public void MenuAddSubItem(Enum menuEventId, string menuItem, Enum subMenuEventId, uint data)
        {
            lock (gate)
            {
                menuItems.Add(new MenuItem { Text = menuItem, EventId = Id(subMenuEventId), Data = data });
                // The parent event id is logged but not kept, so a sub-item is selected like any
                // top-level item.
                Note("MENU add \"" + menuItem + "\" event " + Id(subMenuEventId) + " data " + data + " under event " + Id(menuEventId));
            }
        }

        /// <summary>Shows text or a menu ('\0'-separated title, prompt and entries) in the simulator.</summary>
        public void Text(SIMCONNECT_TEXT_TYPE type, float timeSeconds, Enum eventId, object data)
        {
            lock (gate)
            {
                // The text is read from the struct's string field, not marshalled: Mono's marshaller
                // stops a string at its first '\0', and a menu holds several.
                FieldInfo field = data == null ? null : data.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(f => f.FieldType == typeof(string));
                string text = (data as string ?? (field == null ? null : field.GetValue(data) as string) ?? "").TrimEnd('\0').Replace('\0', '|');
                // A menu is only logged. Of the text results SimConnect sends, this stub sends
                // only a selection made through the tester's text command, none for the menu being
                // displayed or removed.
                if (type == SIMCONNECT_TEXT_TYPE.MENU)
                {
                    menuTextEvent = Id(eventId);
                }
                Note("TEXT " + type + " " + timeSeconds + "s event " + Id(eventId) + " \"" + text + "\"");
            }
        }

        /// <summary>Puts the simulator's weather into custom mode, where the observations clients set hold.</summary>
        public void WeatherSetModeCustom()
        {
            lock (gate)
            {
                weatherMode = "custom";
                Note("WEATHER mode " + weatherMode);
            }
        }

        /// <summary>Sets the weather of the METAR's station (GLOB: everywhere) from the report, reached over Seconds.</summary>
        public void WeatherSetObservation(uint Seconds, string szMETAR)
        {
            lock (gate)
            {
                string metar = (szMETAR ?? "").Trim();
                string station = metar.Split(' ')[0];
                // The report is only recorded: the weather mode and Seconds change nothing, where
                // the simulator changes its weather to match the observation.
                observations[station] = metar;
                Note("WEATHER observation " + station + " over " + Seconds + "s (" + weatherMode + " mode, " + observations.Count + " stations set) \"" + metar + "\"");
            }
        }

        /// <summary>Creates an observer (camera) named szName; a name that exists is refused.</summary>
        public void CreateObserver(string szName, SIMCONNECT_DATA_OBSERVER ObserverData)
        {
            lock (gate)
            {
                if (cameras.ContainsKey(szName ?? ""))
                {
                    Note("OBSERVER CREATE \"" + szName + "\" refused: name exists");
                    return;
                }
                Camera c = new Camera { Name = szName, Position = ObserverData.Position, Rotation = ObserverData.Rotation, RotateOnTarget = ObserverData.RotateOnTarget, FovH = ObserverData.FieldOfViewH, FovV = ObserverData.FieldOfViewV };
                cameras[szName] = c;
                Note("OBSERVER CREATE " + Describe(c));
            }
        }

        /// <summary>Moves an observer to a world position.</summary>
        public void ObserverSetPosition(string szName, SIMCONNECT_DATA_LATLONALT Position)
        {
            lock (gate)
            {
                Camera c = FindCamera(szName, "SETPOSITION");
                if (c != null)
                {
                    c.Position = Position;
                    Note("OBSERVER SETPOSITION " + Describe(c));
                }
            }
        }

        /// <summary>Sets an observer's horizontal and vertical field of view in degrees.</summary>
        public void ObserverSetFieldOfView(string szName, float fHorizontal, float fVertical)
        {
            lock (gate)
            {
                Camera c = FindCamera(szName, "SETFIELDOFVIEW");
                if (c != null)
                {
                    c.FovH = fHorizontal;
                    c.FovV = fVertical;
                    Note("OBSERVER SETFIELDOFVIEW " + Describe(c));
                }
            }
        }

        /// <summary>Makes an observer follow an object with its view.</summary>
        public void ObserverTrackEntityOn(string szName, uint dwObjectID)
        {
            lock (gate)
            {
                Camera c = FindCamera(szName, "TRACK");
                if (c != null)
                {
                    c.TrackedId = Obj(dwObjectID);
                    Note("OBSERVER TRACK " + Describe(c) + (objects.ContainsKey(c.TrackedId) ? "" : " (unknown object)"));
                }
            }
        }

        /// <summary>Fixes an observer to an object, offset in metres from its centre.</summary>
        public void ObserverAttachToEntityOn(string szName, uint dwObjectID, SIMCONNECT_DATA_XYZ Offset)
        {
            lock (gate)
            {
                Camera c = FindCamera(szName, "ATTACH");
                if (c != null)
                {
                    c.AttachedId = Obj(dwObjectID);
                    c.Offset = Offset;
                    Note("OBSERVER ATTACH " + Describe(c) + (objects.ContainsKey(c.AttachedId) ? "" : " (unknown object)"));
                }
            }
        }

        /// <summary>Shows the named camera or observer in the main view.</summary>
        public void ChangeView(string szName)
        {
            lock (gate)
            {
                currentView = szName;
                Note("VIEW \"" + szName + "\"" + (cameras.ContainsKey(szName ?? "") ? "" : " (no such observer)"));
            }
        }

        /// <summary>Creates a simulated object (no ATC) and answers with its object id.</summary>
        public void AICreateSimulatedObject(string szContainerTitle, SIMCONNECT_DATA_INITPOSITION initPos, Enum requestId)
        {
            lock (gate)
            {
                SimObj o = NewObject(szContainerTitle, false);
                SetPosition(o, initPos);
                Created(o, requestId, "SIMOBJECT");
            }
        }

        /// <summary>Creates an aircraft outside ATC and answers with its object id.</summary>
        public void AICreateNonATCAircraft(string szContainerTitle, string szTailNumber, SIMCONNECT_DATA_INITPOSITION initPos, Enum requestId)
        {
            lock (gate)
            {
                SimObj o = NewObject(szContainerTitle, true);
                SetString(o, "ATC ID", szTailNumber);
                SetPosition(o, initPos);
                Created(o, requestId, "NONATC");
            }
        }

        /// <summary>
        /// Creates an aircraft parked at an airport, on its first free parking spot (none when the
        /// airport has no free one), and answers with its object id.
        /// </summary>
        public void AICreateParkedATCAircraft(string szContainerTitle, string szTailNumber, string szAirportID, Enum requestId)
        {
            lock (gate)
            {
                double[] spot = FreeParking(szAirportID);
                SimObj o = NewObject(szContainerTitle, true);
                SetString(o, "ATC ID", szTailNumber);
                SetString(o, "AI TRAFFIC FROMAIRPORT", szAirportID);
                SetNumber(o, "SIM ON GROUND", 1, null);
                if (spot != null)
                {
                    SetPosition(o, new SIMCONNECT_DATA_INITPOSITION { Latitude = spot[0], Longitude = spot[1], Heading = spot[2], OnGround = 1 });
                }
                Created(o, requestId, "PARKED at " + szAirportID);
            }
        }

        /// <summary>Creates an aircraft flying a flight plan and answers with its object id.</summary>
        public void AICreateEnrouteATCAircraft(string szContainerTitle, string szTailNumber, int iFlightNumber, string szFlightPlanPath, double dFlightPlanPosition, bool bTouchAndGo, Enum requestId)
        {
            lock (gate)
            {
                SimObj o = NewObject(szContainerTitle, true);
                SetString(o, "ATC ID", szTailNumber);
                SetString(o, "ATC FLIGHT NUMBER", iFlightNumber.ToString(CultureInfo.InvariantCulture));
                o.FlightPlan = szFlightPlanPath;
                FollowPlan(o, Math.Max(0, dFlightPlanPosition));
                // The bTouchAndGo argument is only logged; the object flies its plan the same way
                // whatever its value.
                Created(o, requestId, "ENROUTE flight " + iFlightNumber + " plan \"" + szFlightPlanPath + "\" at " + F(dFlightPlanPosition) + " touchAndGo " + bTouchAndGo);
            }
        }

        /// <summary>Gives an AI aircraft a flight plan.</summary>
        public void AISetAircraftFlightPlan(uint objectId, string szFlightPlanPath, Enum requestId)
        {
            lock (gate)
            {
                SimObj o;
                if (objects.TryGetValue(Obj(objectId), out o))
                {
                    o.FlightPlan = szFlightPlanPath;
                    FollowPlan(o, -1);
                }
                Note("FLIGHTPLAN id=" + objectId + (o == null ? " (unknown object)" : "") + " \"" + szFlightPlanPath + "\"");
            }
        }

        /// <summary>Removes an AI object; subscribers hear ObjectRemoved.</summary>
        public void AIRemoveObject(uint objectId, Enum requestId)
        {
            lock (gate)
            {
                // Objects made by any connection, or added by the tester, can be removed here.
                // SimConnect removes only objects that the calling client created.
                RemoveObject(objectId);
            }
        }

        /// <summary>Maps a client data area name to a client data id.</summary>
        public void MapClientDataNameToID(string szClientDataName, Enum clientDataId)
        {
            lock (gate)
            {
                clientDataNames[Id(clientDataId)] = szClientDataName;
            }
        }

        /// <summary>Adds a piece (offset, size in bytes) to a client data definition.</summary>
        public void AddToClientDataDefinition(Enum defineId, uint dwOffset, uint dwSizeOrType, float fEpsilon, uint datumId)
        {
            lock (gate)
            {
                uint did = Id(defineId);
                if (!clientDefines.ContainsKey(did))
                {
                    clientDefines[did] = new List<uint[]>();
                }
                // The dwSizeOrType argument is always taken as a byte count. SimConnect also
                // accepts a SIMCONNECT_CLIENTDATATYPE constant here, and this stub reads such a
                // constant as a byte count too.
                clientDefines[did].Add(new uint[] { dwOffset, dwSizeOrType });
            }
        }

        /// <summary>Creates a client data area of the given size (kept if it already exists).</summary>
        public void CreateClientData(Enum clientDataId, uint dwSize, SIMCONNECT_CREATE_CLIENT_DATA_FLAG flags)
        {
            lock (gate)
            {
                string area = AreaName(clientDataId);
                byte[] old;
                clientAreas.TryGetValue(area, out old);
                if (old == null || old.Length < dwSize)
                {
                    byte[] bytes = new byte[dwSize];
                    if (old != null)
                    {
                        old.CopyTo(bytes, 0);
                    }
                    clientAreas[area] = bytes;
                }
            }
        }

        /// <summary>Requests client data each frame (CHANGED: only when it differs); NEVER cancels.</summary>
        public void RequestClientData(Enum clientDataId, Enum requestId, Enum defineId, SIMCONNECT_CLIENT_DATA_PERIOD period, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG flags, uint origin, uint interval, uint limit)
        {
            lock (gate)
            {
                uint rid = Id(requestId);
                // The origin, interval and limit arguments are ignored, and so is any period other
                // than NEVER. ONCE, SECOND and the rest all send on each timer tick once the
                // previous reply was handled, subject only to CHANGED.
                if (period == SIMCONNECT_CLIENT_DATA_PERIOD.NEVER)
                {
                    clientRequests.Remove(rid);
                    return;
                }
                ClientRequest r = new ClientRequest { Rid = rid, Did = Id(defineId), Area = AreaName(clientDataId) };
                r.ChangedOnly = (flags & SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED) != 0;
                r.Last = r.ChangedOnly ? ReadClientData(r.Area, r.Did) : null;
                clientRequests[rid] = r;
            }
        }

        /// <summary>Writes a struct into a client data area through a client data definition.</summary>
        public void SetClientData(Enum clientDataId, Enum defineId, SIMCONNECT_CLIENT_DATA_SET_FLAG flags, uint dwReserved, object data)
        {
            lock (gate)
            {
                string area = AreaName(clientDataId);
                byte[] bytes = StructBytes(data);
                List<uint[]> def;
                if (!clientDefines.TryGetValue(Id(defineId), out def))
                {
                    // Without a client data definition the whole struct is written from offset 0,
                    // where SimConnect answers with an exception.
                    def = new List<uint[]> { new uint[] { 0, (uint)bytes.Length } };
                }
                int pos = 0;
                foreach (uint[] piece in def)
                {
                    int n = (int)Math.Min(piece[1], (uint)(bytes.Length - pos));
                    WriteArea(area, (int)piece[0], bytes, pos, n);
                    pos += n;
                }
                Note("CLIENTDATA " + area + " = " + ShowBytes(bytes));
            }
        }

        private void Enqueue(Action reply)
        {
            queue.Enqueue(reply);
            // Only a window that is a Windows Forms Control in this process is told of replies.
            // For any other handle the reply just waits in the queue, unlike SimConnect, which
            // posts a Win32 message to any window.
            Control target = Control.FromHandle(hWnd);
            if (target != null && target.IsHandleCreated && !target.IsDisposed)
            {
                try
                {
                    target.BeginInvoke(new MethodInvoker(() => Deliver(target)));
                }
                catch (InvalidOperationException)
                {
                    // The window is closing; it takes no more messages.
                }
            }
        }

        private void Deliver(Control target)
        {
            if (disposed || target.IsDisposed)
            {
                return;
            }
            try
            {
                // The window procedure is called through reflection with the user message, instead
                // of a posted Win32 message. An exception thrown by a handler is logged and
                // dropped here rather than reaching the program's message loop.
                wndProc.Invoke(target, new object[] { Message.Create(hWnd, message, IntPtr.Zero, IntPtr.Zero) });
            }
            catch (TargetInvocationException ex)
            {
                Note("window procedure failed: " + ex.InnerException.Message);
            }
        }

        private void FrameTick(object sender, EventArgs e)
        {
            lock (gate)
            {
                PollControl();
                if (disposed)
                {
                    return;
                }
                MoveObjects();
                DateTime now = DateTime.Now;
                foreach (Request r in periodic.Values.ToList())
                {
                    // VISUAL_FRAME and SIM_FRAME requests get at most one reply per tick, and none
                    // while the last one is unhandled, where SimConnect sends one each frame.
                    if (r.Pending || (r.Period == SIMCONNECT_PERIOD.SECOND && (now - r.Last).TotalSeconds < 1))
                    {
                        continue;
                    }
                    object[] data = BuildData(r.Did, r.Oid);
                    if (data == null)
                    {
                        continue;
                    }
                    r.Pending = true;
                    r.Last = now;
                    Enqueue(() =>
                    {
                        Request current;
                        lock (gate)
                        {
                            r.Pending = false;
                            periodic.TryGetValue(r.Rid, out current);
                        }
                        if (current == r)
                        {
                            OnRecvSimobjectData?.Invoke(this, new SIMCONNECT_RECV_SIMOBJECT_DATA { dwRequestID = r.Rid, dwObjectID = r.Oid, dwDefineID = r.Did, dwData = data });
                        }
                    });
                }
                foreach (ClientRequest r in clientRequests.Values.ToList())
                {
                    byte[] bytes = ReadClientData(r.Area, r.Did);
                    if (r.Pending || (r.ChangedOnly && r.Last != null && r.Last.SequenceEqual(bytes)))
                    {
                        continue;
                    }
                    r.Last = bytes;
                    r.Pending = true;
                    object[] data = new object[] { ToStruct(bytes, clientDefineTypes.ContainsKey(r.Did) ? clientDefineTypes[r.Did] : null) };
                    Enqueue(() =>
                    {
                        ClientRequest current;
                        lock (gate)
                        {
                            r.Pending = false;
                            clientRequests.TryGetValue(r.Rid, out current);
                        }
                        if (current == r)
                        {
                            OnRecvClientData?.Invoke(this, new SIMCONNECT_RECV_CLIENT_DATA { dwRequestID = r.Rid, dwDefineID = r.Did, dwData = data });
                        }
                    });
                }
            }
        }

        /// <summary>Walks a definition over an object's values into the registered struct; null if the object is gone.</summary>
        private object[] BuildData(uint did, uint oid)
        {
            SimObj o;
            if (!objects.TryGetValue(oid, out o))
            {
                return null;
            }
            List<Datum> def;
            defines.TryGetValue(did, out def);
            MemoryStream ms = new MemoryStream();
            foreach (Datum d in def ?? new List<Datum>())
            {
                Val v;
                o.Vars.TryGetValue(d.Name, out v);
                if (d.Name == "IS USER SIM")
                {
                    v = new Val { N = oid == UserId ? 1 : 0 };
                }
                bool known = v != null;
                v = v ?? new Val();
                double n = v.S != null ? ParseNumber(v.S) : Convert(v.N, v.Unit, d.Units);
                switch (d.Type)
                {
                    case SIMCONNECT_DATATYPE.INT32: ms.Write(BitConverter.GetBytes((int)Math.Round(n)), 0, 4); break;
                    case SIMCONNECT_DATATYPE.INT64: ms.Write(BitConverter.GetBytes((long)Math.Round(n)), 0, 8); break;
                    case SIMCONNECT_DATATYPE.FLOAT64: ms.Write(BitConverter.GetBytes(n), 0, 8); break;
                    case SIMCONNECT_DATATYPE.XYZ:
                        for (int i = 0; i < 3; i++)
                        {
                            ms.Write(BitConverter.GetBytes(v.X == null ? 0.0 : v.X[i]), 0, 8);
                        }
                        break;
                    case SIMCONNECT_DATATYPE.STRING64:
                    case SIMCONNECT_DATATYPE.STRING256:
                        byte[] s = new byte[Size(d.Type)];
                        byte[] text = Encoding.Default.GetBytes(v.S ?? (known ? F(v.N) : ""));
                        Array.Copy(text, s, Math.Min(text.Length, s.Length - 1));
                        ms.Write(s, 0, s.Length);
                        break;
                }
            }
            Type t;
            defineTypes.TryGetValue(did, out t);
            return new object[] { ToStruct(ms.ToArray(), t) };
        }

        private static object ToStruct(byte[] bytes, Type t)
        {
            if (t == null)
            {
                return bytes.Length >= 4 ? BitConverter.ToUInt32(bytes, 0) : 0u;
            }
            byte[] buffer = new byte[Math.Max(bytes.Length, Marshal.SizeOf(t))];
            bytes.CopyTo(buffer, 0);
            GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(pin.AddrOfPinnedObject(), t);
            }
            finally
            {
                pin.Free();
            }
        }

        private static byte[] StructBytes(object data)
        {
            if (data == null)
            {
                return new byte[0];
            }
            byte[] bytes = new byte[Marshal.SizeOf(data.GetType())];
            IntPtr p = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                Marshal.StructureToPtr(data, p, false);
                Marshal.Copy(p, bytes, 0, bytes.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
            }
            return bytes;
        }

        private static int Size(SIMCONNECT_DATATYPE type)
        {
            switch (type)
            {
                case SIMCONNECT_DATATYPE.INT32: return 4;
                case SIMCONNECT_DATATYPE.INT64:
                case SIMCONNECT_DATATYPE.FLOAT64: return 8;
                case SIMCONNECT_DATATYPE.STRING64: return 64;
                case SIMCONNECT_DATATYPE.STRING256: return 256;
                case SIMCONNECT_DATATYPE.XYZ: return 24;
                default: return 0;
            }
        }

        /// <summary>Converts between degrees and radians (also per second); other units pass unchanged.</summary>
        private static double Convert(double n, string from, string to)
        {
            // Only degrees and radians are converted. Asked in other units, such as metres or feet
            // per minute, a value comes back in the units it was stored in, whereas SimConnect
            // converts between the units it knows.
            from = (from ?? "").ToLowerInvariant();
            to = (to ?? "").ToLowerInvariant();
            if (from.Contains("degree") && to.Contains("radian"))
            {
                return n * Math.PI / 180;
            }
            if (from.Contains("radian") && to.Contains("degree"))
            {
                return n * 180 / Math.PI;
            }
            return n;
        }

        private static uint Id(Enum id)
        {
            return System.Convert.ToUInt32(id);
        }

        private static uint Obj(uint objectId)
        {
            return objectId == SIMCONNECT_OBJECT_ID_USER ? UserId : objectId;
        }

        private static string Key(string simvar)
        {
            return string.Join(" ", (simvar ?? "").ToUpperInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private static string F(double n)
        {
            return n.ToString("0.######", CultureInfo.InvariantCulture);
        }

        private static double ParseNumber(string s)
        {
            double n;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out n) ? n : 0;
        }

        private static string Show(Val v)
        {
            return v.S != null ? "\"" + v.S + "\"" : v.X != null ? "(" + string.Join(",", v.X.Select(F)) + ")" : F(v.N);
        }

        private static string ShowBytes(byte[] bytes)
        {
            if (bytes.Length % 8 != 0)
            {
                return BitConverter.ToString(bytes);
            }
            return string.Join(" ", Enumerable.Range(0, bytes.Length / 8).Select(i => F(BitConverter.ToDouble(bytes, i * 8))));
        }

        private static void SetNumber(SimObj o, string simvar, double n, string unit)
        {
            o.Vars[Key(simvar)] = new Val { N = n, Unit = unit };
        }

        private static void SetString(SimObj o, string simvar, string s)
        {
            o.Vars[Key(simvar)] = new Val { S = s ?? "" };
        }

        private static void SetPosition(SimObj o, SIMCONNECT_DATA_INITPOSITION p)
        {
            SetNumber(o, "PLANE LATITUDE", p.Latitude, "degrees");
            SetNumber(o, "PLANE LONGITUDE", p.Longitude, "degrees");
            SetNumber(o, "PLANE PITCH DEGREES", p.Pitch, "degrees");
            SetNumber(o, "PLANE BANK DEGREES", p.Bank, "degrees");
            SetNumber(o, "PLANE HEADING DEGREES TRUE", p.Heading, "degrees");
            SetNumber(o, "SIM ON GROUND", p.OnGround, null);
            SetNumber(o, "AIRSPEED INDICATED", p.Airspeed, "knots");
            if (p.OnGround != 0)
            {
                // On the ground the object stands at the ground elevation the tester gave for the
                // user's surroundings (GROUND ALTITUDE), else at 0; the stand-in has no terrain.
                Val ground;
                objects[UserId].Vars.TryGetValue("GROUND ALTITUDE", out ground);
                SetNumber(o, "PLANE ALTITUDE", ground == null ? 0 : ground.N, "feet");
                SetNumber(o, "PLANE ALT ABOVE GROUND", 0, "feet");
            }
            else
            {
                SetNumber(o, "PLANE ALTITUDE", p.Altitude, "feet");
                SetNumber(o, "PLANE ALT ABOVE GROUND", p.Altitude - Get(objects[UserId], "GROUND ALTITUDE", "feet"), "feet");
            }
        }

        /// <summary>The lines of one kind (PARKING, POINT, PATH) for an airport in SIMCONNECT_STANDIN_GROUND, as numbers.</summary>
        private static List<double[]> GroundLines(string kind, string icao)
        {
            List<double[]> lines = new List<double[]>();
            if (!string.IsNullOrEmpty(groundPath) && File.Exists(groundPath))
            {
                foreach (string line in File.ReadAllLines(groundPath))
                {
                    string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (f.Length > 2 && f[0] == kind && f[1].Equals(icao, StringComparison.OrdinalIgnoreCase))
                    {
                        lines.Add(f.Skip(2).Select(ParseNumber).ToArray());
                    }
                }
            }
            return lines;
        }

        /// <summary>
        /// The first parking spot of the airport that no object stands on (none within its radius):
        /// latitude, longitude, heading and radius.
        /// </summary>
        private static double[] FreeParking(string icao)
        {
            double bearing;
            return GroundLines("PARKING", icao).FirstOrDefault(spot => !objects.Values.Any(o => o.Vars.ContainsKey("PLANE LATITUDE")
                && Leg(spot[0], spot[1], Get(o, "PLANE LATITUDE", "degrees"), Get(o, "PLANE LONGITUDE", "degrees"), out bearing) < spot[3]));
        }

        /// <summary>
        /// The way ATC leads an aircraft standing at its departure airport to take-off: from the
        /// taxi point nearest to it along the shortest taxi paths to the runway end whose take-off
        /// heading is nearest the bearing to the plan's next point, then down the runway. Where the
        /// airport has no runway path the aircraft takes off from the taxi point nearest the
        /// airport; where it has no taxi points the route is empty.
        /// </summary>
        private static List<SIMCONNECT_DATA_WAYPOINT> TaxiOut(SimObj o, string icao, SIMCONNECT_DATA_WAYPOINT airport, SIMCONNECT_DATA_WAYPOINT next)
        {
            List<SIMCONNECT_DATA_WAYPOINT> route = new List<SIMCONNECT_DATA_WAYPOINT>();
            Dictionary<int, double[]> points = GroundLines("POINT", icao).ToDictionary(p => (int)p[0], p => new[] { p[1], p[2] });
            List<double[]> paths = GroundLines("PATH", icao).Where(p => points.ContainsKey((int)p[0]) && points.ContainsKey((int)p[1])).ToList();
            if (points.Count == 0)
            {
                return route;
            }
            double b;
            Func<int, double, double, double> from = (k, lat, lon) => Leg(points[k][0], points[k][1], lat, lon, out b);
            // shortest taxi distances from the point nearest the aircraft
            int start = points.Keys.OrderBy(k => from(k, Get(o, "PLANE LATITUDE", "degrees"), Get(o, "PLANE LONGITUDE", "degrees"))).First();
            Dictionary<int, double> cost = points.Keys.ToDictionary(k => k, k => k == start ? 0 : double.MaxValue);
            Dictionary<int, int> previous = new Dictionary<int, int>();
            List<int> open = points.Keys.ToList();
            while (open.Count > 0)
            {
                int u = open.OrderBy(k => cost[k]).First();
                open.Remove(u);
                foreach (double[] p in paths.Where(p => cost[u] < double.MaxValue && ((int)p[0] == u || (int)p[1] == u)))
                {
                    int v = (int)p[0] == u ? (int)p[1] : (int)p[0];
                    double d = cost[u] + from(u, points[v][0], points[v][1]);
                    if (d < cost[v])
                    {
                        cost[v] = d;
                        previous[v] = u;
                    }
                }
            }
            // runway ends: the points a single runway path reaches; each takes off towards the runway point farthest from it
            List<int> runway = paths.Where(p => p[2] == 2).SelectMany(p => new[] { (int)p[0], (int)p[1] }).ToList();
            List<int> ends = runway.Where(k => runway.Count(r => r == k) == 1 && cost[k] < double.MaxValue).ToList();
            Func<int, int> far = k => runway.Count == 0 ? k : runway.OrderBy(r => -from(k, points[r][0], points[r][1])).First();
            Func<int, double> offHeading = k =>
            {
                double toRunway, toNext;
                Leg(points[k][0], points[k][1], points[far(k)][0], points[far(k)][1], out toRunway);
                Leg(points[k][0], points[k][1], next.Latitude, next.Longitude, out toNext);
                return Math.Abs((toRunway - toNext + 540) % 360 - 180);
            };
            int end = ends.Count > 0 ? ends.OrderBy(offHeading).First()
                : points.Keys.Where(k => cost[k] < double.MaxValue).OrderBy(k => from(k, airport.Latitude, airport.Longitude)).First();
            for (int k = end; ; k = previous[k])
            {
                route.Insert(0, new SIMCONNECT_DATA_WAYPOINT { Latitude = points[k][0], Longitude = points[k][1], ktsSpeed = 15,
                    Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND | SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL) });
                if (k == start)
                {
                    break;
                }
            }
            if (far(end) != end)
            {
                // the take-off roll, lifting off at the runway's far end
                route.Add(new SIMCONNECT_DATA_WAYPOINT { Latitude = points[far(end)][0], Longitude = points[far(end)][1], Altitude = 200, ktsSpeed = 140,
                    Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL) });
            }
            return route;
        }

        /// <summary>The [fltsim.N] titles of an aircraft.cfg, in file order.</summary>
        private static IEnumerable<string> Titles(string cfg)
        {
            return Regex.Matches(File.ReadAllText(cfg), @"^\s*title\s*=\s*(.*?)\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Cast<Match>().Select(m => m.Groups[1].Value);
        }

        private static SimObj NewObject(string title, bool aircraft)
        {
            uint id;
            do
            {
                id = nextObjectId++;
            }
            while (id == 0 || id == UserId || id == 99999 || id == 9999999 || objects.ContainsKey(id));
            SimObj o = new SimObj { Id = id, Aircraft = aircraft };
            SetString(o, "TITLE", title);
            SetEngines(o, title);
            objects[id] = o;
            return o;
        }

        /// <summary>
        /// The engine simvars a simulator takes from the aircraft.cfg of the object's title:
        /// ENGINE TYPE from [GeneralEngineData] engine_type, and from its Engine.N = z, x, y lines
        /// (feet: forward, right, up) NUMBER OF ENGINES and STRUCT ENGINE POSITION:N+1 as x, y, z.
        /// </summary>
        private static void SetEngines(SimObj o, string title)
        {
            if (cfgByTitle == null)
            {
                cfgByTitle = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (!string.IsNullOrEmpty(simObjectsPath) && Directory.Exists(simObjectsPath))
                {
                    foreach (string cfg in Directory.GetFiles(simObjectsPath, "aircraft.cfg", SearchOption.AllDirectories))
                    {
                        foreach (string cfgTitle in Titles(cfg))
                        {
                            cfgByTitle[cfgTitle] = cfg;
                        }
                    }
                }
            }
            string path;
            if (title == null || !cfgByTitle.TryGetValue(title.Trim(), out path))
            {
                return;
            }
            string section = "";
            int engines = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Split(';')[0].Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("["))
                {
                    section = line.Trim('[', ']', ' ').ToLowerInvariant();
                }
                else if (eq > 0 && section == "generalenginedata")
                {
                    string key = line.Substring(0, eq).Trim().ToLowerInvariant();
                    double[] zxy = line.Substring(eq + 1).Split(',').Select(ParseNumber).ToArray();
                    int n;
                    if (key == "engine_type")
                    {
                        SetNumber(o, "ENGINE TYPE", zxy[0], null);
                    }
                    else if (key.StartsWith("engine.") && int.TryParse(key.Substring(7), out n) && zxy.Length == 3)
                    {
                        o.Vars[Key("STRUCT ENGINE POSITION:" + (n + 1))] = new Val { X = new[] { zxy[1], zxy[2], zxy[0] }, Unit = "feet" };
                        engines++;
                    }
                }
            }
            SetNumber(o, "NUMBER OF ENGINES", engines, null);
            Log("ENGINES id=" + o.Id + " from \"" + path + "\": type=" + F(Get(o, "ENGINE TYPE", null)) + " engines=" + engines + " positions(x,y,z ft)="
                + string.Join(" ", o.Vars.Where(v => v.Key.StartsWith("STRUCT ENGINE POSITION:")).Select(v => Show(v.Value))));
        }

        private void Created(SimObj o, Enum requestId, string kind)
        {
            uint rid = Id(requestId), oid = o.Id;
            Note("CREATE " + kind + " req=" + rid + " " + Describe(o));
            Enqueue(() => OnRecvAssignedObjectId?.Invoke(this, new SIMCONNECT_RECV_ASSIGNED_OBJECT_ID { dwRequestID = rid, dwObjectID = oid }));
            SystemEvent("ObjectAdded", oid, null);
        }

        private static void RemoveObject(uint objectId)
        {
            SimObj o;
            uint oid = Obj(objectId);
            if (oid == UserId || !objects.TryGetValue(oid, out o))
            {
                Log("REMOVE id=" + objectId + " refused: " + (oid == UserId ? "user aircraft" : "no such object"));
                return;
            }
            objects.Remove(oid);
            Log("REMOVE " + Describe(o));
            SystemEvent("ObjectRemoved", oid, null);
        }

        private Camera FindCamera(string szName, string call)
        {
            Camera c;
            if (!cameras.TryGetValue(szName ?? "", out c))
            {
                Note("OBSERVER " + call + " \"" + szName + "\" refused: no such observer");
            }
            return c;
        }

        /// <summary>An observer's state; its heading is towards the tracked object when it turns on target.</summary>
        private static string Describe(Camera c)
        {
            SimObj t;
            double heading = c.Rotation.Heading;
            if (c.RotateOnTarget && objects.TryGetValue(c.TrackedId, out t) && t.Vars.ContainsKey("PLANE LATITUDE") && t.Vars.ContainsKey("PLANE LONGITUDE"))
            {
                double p1 = c.Position.Latitude * Math.PI / 180, p2 = Convert(t.Vars["PLANE LATITUDE"].N, t.Vars["PLANE LATITUDE"].Unit, "radians");
                double dl = Convert(t.Vars["PLANE LONGITUDE"].N, t.Vars["PLANE LONGITUDE"].Unit, "radians") - c.Position.Longitude * Math.PI / 180;
                heading = (Math.Atan2(Math.Sin(dl) * Math.Cos(p2), Math.Cos(p1) * Math.Sin(p2) - Math.Sin(p1) * Math.Cos(p2) * Math.Cos(dl)) * 180 / Math.PI + 360) % 360;
            }
            return "\"" + c.Name + "\" lat=" + F(c.Position.Latitude) + " lon=" + F(c.Position.Longitude) + " alt=" + F(c.Position.Altitude) + "m hdg=" + F(heading)
                + " fov=" + F(c.FovH) + "x" + F(c.FovV) + " track=" + (c.TrackedId == SIMCONNECT_UNUSED ? "-" : c.TrackedId.ToString())
                + " attached=" + (c.AttachedId == SIMCONNECT_UNUSED ? "-" : c.AttachedId + " offset " + F(c.Offset.x) + "," + F(c.Offset.y) + "," + F(c.Offset.z))
                + (c.Name == currentView ? " (in view)" : "");
        }

        private static string Describe(SimObj o)
        {
            Func<string, string> v = k => o.Vars.ContainsKey(k) ? Show(o.Vars[k]) : "-";
            return "id=" + o.Id + " title=" + v("TITLE") + " atc=" + v("ATC ID") + " lat=" + v("PLANE LATITUDE") + " lon=" + v("PLANE LONGITUDE")
                + " alt=" + v("PLANE ALTITUDE") + " hdg=" + v("PLANE HEADING DEGREES TRUE") + " onground=" + v("SIM ON GROUND")
                + " waypoints=" + (o.Waypoints == null ? 0 : o.Waypoints.Length) + " plan=" + (o.FlightPlan ?? "-");
        }

        /// <summary>The simulator's clock runs on with the wall clock, past midnight into the next day and year.</summary>
        private static void RunClock(SimObj user, double elapsed)
        {
            double time = Get(user, "ZULU TIME", null) + elapsed, day = Get(user, "ZULU DAY OF YEAR", null), year = Get(user, "ZULU YEAR", null);
            for (; time >= 86400; time -= 86400)
            {
                if (++day > (DateTime.IsLeapYear((int)year) ? 366 : 365))
                {
                    day = 1;
                    year++;
                }
            }
            SetNumber(user, "ZULU TIME", time, null);
            SetNumber(user, "ZULU DAY OF YEAR", day, null);
            SetNumber(user, "ZULU YEAR", year, null);
        }

        /// <summary>What a simulator event does to the state the stand-in keeps (radio and clock).</summary>
        private static void ApplySimEvent(string simEvent, uint oid, uint data)
        {
            SimObj o;
            if (!objects.TryGetValue(oid, out o))
            {
                return;
            }
            Val zulu;
            o.Vars.TryGetValue("ZULU TIME", out zulu);
            double seconds = zulu == null ? 0 : zulu.N;
            // Any other event is only logged and changes no value here, whereas in the simulator
            // it acts on the aircraft or the sim.
            switch (simEvent.ToUpperInvariant())
            {
                case "COM_RADIO_SET": SetNumber(o, "COM ACTIVE FREQUENCY:1", data & 0xFFFF, null); break;
                case "ZULU_HOURS_SET": SetNumber(o, "ZULU TIME", data * 3600 + seconds % 3600, null); break;
                case "ZULU_MINUTES_SET": SetNumber(o, "ZULU TIME", Math.Floor(seconds / 3600) * 3600 + data * 60 + seconds % 60, null); break;
                case "ZULU_DAY_SET": SetNumber(o, "ZULU DAY OF YEAR", data, null); break;
                case "ZULU_YEAR_SET": SetNumber(o, "ZULU YEAR", data, null); break;
            }
        }

        /// <summary>Sends a system event to every connection that subscribed to it.</summary>
        private static void SystemEvent(string eventName, uint data, string fileName)
        {
            foreach (SimConnect sc in live.ToList())
            {
                uint eid;
                if (!sc.systemEvents.TryGetValue(eventName, out eid))
                {
                    continue;
                }
                if (eventName.Equals("ObjectAdded", StringComparison.OrdinalIgnoreCase) || eventName.Equals("ObjectRemoved", StringComparison.OrdinalIgnoreCase))
                {
                    sc.Enqueue(() => sc.OnRecvEventObjectAddremove?.Invoke(sc, new SIMCONNECT_RECV_EVENT_OBJECT_ADDREMOVE { uEventID = eid, dwData = data }));
                }
                else if (fileName != null)
                {
                    sc.Enqueue(() => sc.OnRecvEventFilename?.Invoke(sc, new SIMCONNECT_RECV_EVENT_FILENAME { uEventID = eid, dwData = data, szFileName = fileName }));
                }
                else
                {
                    sc.Enqueue(() => sc.OnRecvEvent?.Invoke(sc, new SIMCONNECT_RECV_EVENT { uEventID = eid, dwData = data }));
                }
            }
        }

        private string AreaName(Enum clientDataId)
        {
            string area;
            return clientDataNames.TryGetValue(Id(clientDataId), out area) ? area : "#" + Id(clientDataId);
        }

        private static void WriteArea(string area, int offset, byte[] bytes, int start, int count)
        {
            byte[] old;
            clientAreas.TryGetValue(area, out old);
            if (old == null || old.Length < offset + count)
            {
                byte[] grown = new byte[offset + count];
                if (old != null)
                {
                    old.CopyTo(grown, 0);
                }
                clientAreas[area] = old = grown;
            }
            Array.Copy(bytes, start, old, offset, count);
        }

        private byte[] ReadClientData(string area, uint did)
        {
            byte[] bytes;
            clientAreas.TryGetValue(area, out bytes);
            bytes = bytes ?? new byte[0];
            List<uint[]> def;
            if (!clientDefines.TryGetValue(did, out def))
            {
                return (byte[])bytes.Clone();
            }
            MemoryStream ms = new MemoryStream();
            foreach (uint[] piece in def)
            {
                byte[] part = new byte[piece[1]];
                if (piece[0] < bytes.Length)
                {
                    Array.Copy(bytes, piece[0], part, 0, Math.Min(part.Length, bytes.Length - piece[0]));
                }
                ms.Write(part, 0, part.Length);
            }
            return ms.ToArray();
        }

        /// <summary>
        /// Moves each object with waypoints toward the next one, as the simulator's AI does: at the
        /// waypoint's speed (else its current one), climbing or descending evenly over the leg, on to
        /// the next within 10 m; after the last it stops there. Time is the wall clock between frames.
        /// </summary>
        private static void MoveObjects()
        {
            DateTime now = DateTime.Now;
            // Objects fly straight legs at a fixed speed with no flight model, unlike the
            // simulator's AI. A stalled tick moves them at most one second's travel, while the
            // clock still runs the full wall-clock time.
            double elapsed = lastMove == DateTime.MinValue ? 0 : (now - lastMove).TotalSeconds, seconds = Math.Min(1, elapsed);
            lastMove = now;
            RunClock(objects[UserId], elapsed);
            double ground = Get(objects[UserId], "GROUND ALTITUDE", "feet");
            foreach (SimObj o in objects.Values.Where(o => o.Waypoints != null && o.Next < o.Waypoints.Length && o.Vars.ContainsKey("PLANE LATITUDE")))
            {
                if (!(o.Waypoints[o.Next] is SIMCONNECT_DATA_WAYPOINT))
                {
                    o.Next++;
                    continue;
                }
                SIMCONNECT_DATA_WAYPOINT w = (SIMCONNECT_DATA_WAYPOINT)o.Waypoints[o.Next];
                double lat = Get(o, "PLANE LATITUDE", "degrees"), lon = Get(o, "PLANE LONGITUDE", "degrees"), alt = Get(o, "PLANE ALTITUDE", "feet");
                double targetAlt = w.Altitude + ((w.Flags & (uint)SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL) != 0 ? ground : 0);
                double kts = (w.Flags & (uint)SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED) != 0 && w.ktsSpeed > 0 ? w.ktsSpeed : Get(o, "GROUND VELOCITY", "knots");
                kts = kts > 0 ? kts : Get(o, "AIRSPEED INDICATED", "knots");
                double bearing, dist = Leg(lat, lon, w.Latitude, w.Longitude, out bearing), step = kts * 1852 / 3600 * seconds;
                double f = dist <= Math.Max(step, 10) ? 1 : step / dist;
                double dLon = (w.Longitude - lon + 540) % 360 - 180;
                SetNumber(o, "PLANE LATITUDE", lat + (w.Latitude - lat) * f, "degrees");
                SetNumber(o, "PLANE LONGITUDE", (lon + dLon * f + 540) % 360 - 180, "degrees");
                SetNumber(o, "PLANE ALTITUDE", alt + (targetAlt - alt) * f, "feet");
                SetNumber(o, "PLANE ALT ABOVE GROUND", alt + (targetAlt - alt) * f - ground, "feet");
                SetNumber(o, "VERTICAL SPEED", seconds > 0 ? (targetAlt - alt) * f / seconds : 0, "feet per second");
                SetNumber(o, "SIM ON GROUND", (w.Flags & (uint)SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND) != 0 && alt + (targetAlt - alt) * f - ground < 1 ? 1 : 0, null);
                if (dist > 1)
                {
                    SetNumber(o, "PLANE HEADING DEGREES TRUE", bearing, "degrees");
                }
                if (f == 1 && ++o.Next == o.Waypoints.Length)
                {
                    kts = 0;
                    Log("WAYPOINTS id=" + o.Id + " reached its last waypoint, stopped: " + Describe(o));
                }
                foreach (string simvar in new[] { "GROUND VELOCITY", "AIRSPEED TRUE", "AIRSPEED INDICATED" })
                {
                    SetNumber(o, simvar, kts, "knots");
                }
                SetNumber(o, "VELOCITY BODY Z", kts * 1852 / 0.3048 / 3600, "feet per second");
            }
        }

        /// <summary>
        /// Turns an object's flight plan (the simulator .pln file FlightPlan + ".pln") into waypoints
        /// flown at a plain cruise speed of 250 kts, airports on the ground. A position of 0 or more
        /// (leg index plus the fraction along the leg) places the object there; below 0 it stays
        /// where it is, or stands at the departure if it has no position yet.
        /// </summary>
        private static void FollowPlan(SimObj o, double position)
        {
            List<SIMCONNECT_DATA_WAYPOINT> plan = new List<SIMCONNECT_DATA_WAYPOINT>();
            string departure = "";
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(o.FlightPlan + ".pln");
                departure = doc.GetElementsByTagName("DepartureID").Count > 0 ? doc.GetElementsByTagName("DepartureID")[0].InnerText : "";
                // fixes written without an altitude are flown at the plan's cruise altitude
                XmlNodeList cruise = doc.GetElementsByTagName("CruisingAlt");
                double cruiseAlt = cruise.Count > 0 ? ParseNumber(cruise[0].InnerText) : 0;
                foreach (XmlElement e in doc.GetElementsByTagName("ATCWaypoint"))
                {
                    string lla = e["WorldPosition"] == null ? "" : e["WorldPosition"].InnerText;
                    double[] ll = Regex.Matches(lla, "([NSEW])(\\d+)°\\s*(\\d+)'\\s*([\\d.,]+)\"").Cast<Match>().Select(m => ("SW".Contains(m.Groups[1].Value) ? -1 : 1)
                        * (ParseNumber(m.Groups[2].Value) + ParseNumber(m.Groups[3].Value) / 60 + ParseNumber(m.Groups[4].Value.Replace(',', '.')) / 3600)).ToArray();
                    bool airport = e["ATCWaypointType"] != null && e["ATCWaypointType"].InnerText == "Airport";
                    if (ll.Length == 2)
                    {
                        double alt = ParseNumber(lla.Substring(lla.LastIndexOf(',') + 1));
                        plan.Add(new SIMCONNECT_DATA_WAYPOINT { Latitude = ll[0], Longitude = ll[1], Altitude = alt == 0 && !airport ? cruiseAlt : alt, ktsSpeed = 250,
                            Flags = (uint)(SIMCONNECT_WAYPOINT_FLAGS.SPEED_REQUESTED | (airport ? SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND | SIMCONNECT_WAYPOINT_FLAGS.ALTITUDE_IS_AGL : 0)) });
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
            {
                Log("FLIGHTPLAN id=" + o.Id + " \"" + o.FlightPlan + ".pln\" not read: " + ex.Message);
            }
            if (plan.Count == 0)
            {
                return;
            }
            int i = (int)Math.Min(Math.Max(Math.Floor(position), 0), plan.Count - 1);
            if (position >= 0 || !o.Vars.ContainsKey("PLANE LATITUDE"))
            {
                SIMCONNECT_DATA_WAYPOINT a = plan[i], b = plan[Math.Min(i + 1, plan.Count - 1)];
                double f = Math.Min(1, Math.Max(0, position - i)), heading;
                Leg(a.Latitude, a.Longitude, b.Latitude, b.Longitude, out heading);
                bool onGround = f == 0 && (a.Flags & (uint)SIMCONNECT_WAYPOINT_FLAGS.ON_GROUND) != 0;
                SetPosition(o, new SIMCONNECT_DATA_INITPOSITION { Latitude = a.Latitude + (b.Latitude - a.Latitude) * f, Longitude = a.Longitude + (b.Longitude - a.Longitude) * f,
                    Altitude = a.Altitude + (b.Altitude - a.Altitude) * f, Heading = heading, OnGround = onGround ? 1u : 0u, Airspeed = onGround ? 0u : 250u });
            }
            // standing at the departure: ATC leads it along the taxiways to the runway first
            List<SIMCONNECT_DATA_WAYPOINT> taxi = i == 0 && plan.Count > 1 && Get(o, "SIM ON GROUND", null) == 1
                ? TaxiOut(o, departure, plan[0], plan[1]) : new List<SIMCONNECT_DATA_WAYPOINT>();
            o.Waypoints = taxi.Concat(plan.Skip(i + 1)).Cast<object>().ToArray();
            o.Next = 0;
            Log("FLIGHTPLAN id=" + o.Id + (taxi.Count == 0 ? "" : " taxis " + string.Join(" ", taxi.Select(w => F(w.Latitude) + "," + F(w.Longitude))) + " then")
                + " flies " + (plan.Count - i - 1) + " of " + plan.Count + " plan points from " + Describe(o));
        }

        /// <summary>Great-circle distance in metres from one point to another, and the bearing to it.</summary>
        private static double Leg(double lat1, double lon1, double lat2, double lon2, out double bearing)
        {
            double p1 = lat1 * Math.PI / 180, p2 = lat2 * Math.PI / 180, dl = (lon2 - lon1) * Math.PI / 180;
            bearing = (Math.Atan2(Math.Sin(dl) * Math.Cos(p2), Math.Cos(p1) * Math.Sin(p2) - Math.Sin(p1) * Math.Cos(p2) * Math.Cos(dl)) * 180 / Math.PI + 360) % 360;
            double h = Math.Pow(Math.Sin((p2 - p1) / 2), 2) + Math.Cos(p1) * Math.Cos(p2) * Math.Pow(Math.Sin(dl / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        /// <summary>A number an object holds, in the given units (0 if it holds none).</summary>
        private static double Get(SimObj o, string simvar, string unit)
        {
            Val v;
            return o.Vars.TryGetValue(simvar, out v) ? Convert(v.S != null ? ParseNumber(v.S) : v.N, v.Unit, unit) : 0;
        }

        private static double Distance(SimObj a, SimObj b)
        {
            Func<SimObj, string, double> get = (o, k) => o.Vars.ContainsKey(k) ? Convert(o.Vars[k].N, o.Vars[k].Unit, "radians") : 0;
            double lat1 = get(a, "PLANE LATITUDE"), lat2 = get(b, "PLANE LATITUDE");
            double dLon = get(b, "PLANE LONGITUDE") - get(a, "PLANE LONGITUDE");
            double h = Math.Pow(Math.Sin((lat2 - lat1) / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        /// <summary>
        /// Reads SIMCONNECT_STANDIN_USER over the user aircraft: simvar=value lines (a number, else
        /// a string; LATITUDE/LONGITUDE/...DEGREES simvars in degrees), short names latitude, longitude,
        /// altitude, heading, pitch, bank, onground, title, plus aircraft (the file "AircraftLoaded"
        /// reports) and sim (the "Sim" state).
        /// </summary>
        private static void LoadUserState()
        {
            string path = Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN_USER");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Log("USER no state file" + (string.IsNullOrEmpty(path) ? "" : " " + path));
                return;
            }
            Dictionary<string, string> alias = new Dictionary<string, string>
            {
                { "LATITUDE", "PLANE LATITUDE" }, { "LONGITUDE", "PLANE LONGITUDE" }, { "ALTITUDE", "PLANE ALTITUDE" },
                { "HEADING", "PLANE HEADING DEGREES TRUE" }, { "PITCH", "PLANE PITCH DEGREES" }, { "BANK", "PLANE BANK DEGREES" },
                { "ONGROUND", "SIM ON GROUND" }
            };
            SimObj user = objects[UserId];
            foreach (string raw in File.ReadAllLines(path))
            {
                int eq = raw.IndexOf('=');
                if (raw.TrimStart().StartsWith("#") || eq < 0)
                {
                    continue;
                }
                string key = Key(raw.Substring(0, eq)), value = raw.Substring(eq + 1).Trim();
                double number;
                if (alias.ContainsKey(key))
                {
                    key = alias[key];
                }
                if (key == "AIRCRAFT")
                {
                    userAircraftPath = value;
                }
                else if (key == "SIM")
                {
                    simState = (uint)ParseNumber(value);
                }
                else if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    bool angle = key.Contains("LATITUDE") || key.Contains("LONGITUDE") || key.Contains("DEGREES");
                    SetNumber(user, key, number, angle ? "degrees" : null);
                }
                else
                {
                    SetString(user, key, value);
                }
            }
            Log("USER " + Describe(user) + " aircraft=\"" + userAircraftPath + "\" sim=" + simState);
        }

        /// <summary>Reads the lines the tester appended to SIMCONNECT_STANDIN_CONTROL since the last look.</summary>
        private static void PollControl()
        {
            if (controlPath == null)
            {
                return;
            }
            string text;
            try
            {
                FileInfo fi = new FileInfo(controlPath);
                if (!fi.Exists || fi.Length == controlPos)
                {
                    return;
                }
                if (fi.Length < controlPos)
                {
                    controlPos = 0;
                }
                using (FileStream fs = new FileStream(controlPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    fs.Seek(controlPos, SeekOrigin.Begin);
                    byte[] bytes = new byte[fs.Length - controlPos];
                    int n = fs.Read(bytes, 0, bytes.Length);
                    int end = Array.LastIndexOf(bytes, (byte)'\n', n - 1);
                    if (end < 0)
                    {
                        return;
                    }
                    controlPos += end + 1;
                    text = Encoding.UTF8.GetString(bytes, 0, end + 1);
                }
            }
            catch (IOException)
            {
                return;
            }
            foreach (string line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                Command(line);
            }
        }

        /// <summary>Carries out one tester command (the README lists them).</summary>
        private static void Command(string line)
        {
            Log("COMMAND " + line);
            string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string word = w[0].ToLowerInvariant();
            string rest = line.Substring(w[0].Length).Trim();
            uint number;
            bool isNumber = uint.TryParse(rest, out number);
            switch (word)
            {
                case "quit":
                    foreach (SimConnect sc in live.ToList())
                    {
                        // After Quit the connection is closed, as the simulator is gone.
                        sc.Enqueue(() =>
                        {
                            sc.OnRecvQuit?.Invoke(sc, new SIMCONNECT_RECV());
                            sc.Dispose();
                        });
                    }
                    return;
                case "reload":
                    LoadUserState();
                    return;
                case "dump":
                    foreach (SimObj o in objects.Values.OrderBy(o => o.Id))
                    {
                        Log("OBJECT " + Describe(o));
                    }
                    foreach (Camera c in cameras.Values)
                    {
                        Log("OBSERVER " + Describe(c));
                    }
                    return;
                case "remove":
                    RemoveObject(number);
                    return;
                case "add":
                    if (w.Length < 6)
                    {
                        break;
                    }
                    SimObj added = NewObject(string.Join(" ", w.Skip(5)), true);
                    SetString(added, "CATEGORY", "Airplane");
                    SetPosition(added, new SIMCONNECT_DATA_INITPOSITION { Latitude = ParseNumber(w[1]), Longitude = ParseNumber(w[2]), Altitude = ParseNumber(w[3]), Heading = ParseNumber(w[4]) });
                    Log("CREATE SIMULATOR TRAFFIC " + Describe(added));
                    SystemEvent("ObjectAdded", added.Id, null);
                    return;
                case "clientdata":
                    if (w.Length < 3)
                    {
                        break;
                    }
                    byte[] bytes = w.Skip(2).SelectMany(v => BitConverter.GetBytes(ParseNumber(v))).ToArray();
                    WriteArea(w[1], 0, bytes, 0, bytes.Length);
                    Log("CLIENTDATA " + w[1] + " = " + ShowBytes(bytes));
                    return;
                case "menu":
                    foreach (SimConnect sc in live.ToList())
                    {
                        foreach (MenuItem m in sc.menuItems.Where(m => m.Text.Equals(rest, StringComparison.OrdinalIgnoreCase) || (isNumber && m.EventId == number)))
                        {
                            SimConnect target = sc;
                            MenuItem item = m;
                            sc.Enqueue(() => target.OnRecvEvent?.Invoke(target, new SIMCONNECT_RECV_EVENT { uEventID = item.EventId, dwData = item.Data }));
                            return;
                        }
                    }
                    break;
                case "text":
                    foreach (SimConnect sc in live.ToList().Where(s => s.menuTextEvent.HasValue))
                    {
                        if (!isNumber || number < 1 || number > 10)
                        {
                            break;
                        }
                        uint eid = sc.menuTextEvent.Value;
                        SimConnect target = sc;
                        sc.menuTextEvent = null;
                        sc.Enqueue(() => target.OnRecvEvent?.Invoke(target, new SIMCONNECT_RECV_EVENT { uEventID = eid, dwData = (uint)(SIMCONNECT_TEXT_RESULT.MENU_SELECT_1 + (int)number - 1) }));
                        return;
                    }
                    break;
                default:
                    if (live.Any(sc => sc.systemEvents.ContainsKey(w[0])))
                    {
                        bool withFile = word == "aircraftloaded" || word == "flightloaded";
                        if (word == "aircraftloaded" && rest.Length > 0)
                        {
                            userAircraftPath = rest;
                            // the loaded aircraft's own title: the first [fltsim.N] of the aircraft.cfg beside the file
                            string cfg = Path.Combine(Path.GetDirectoryName(rest), "aircraft.cfg");
                            string title = File.Exists(cfg) ? Titles(cfg).FirstOrDefault() : null;
                            if (title != null)
                            {
                                SetString(objects[UserId], "TITLE", title);
                            }
                        }
                        if (word == "simstart" || word == "simstop")
                        {
                            simState = word == "simstart" ? 1u : 0u;
                        }
                        SystemEvent(w[0], withFile ? 0 : (uint)ParseNumber(rest), withFile ? (rest.Length > 0 || word != "aircraftloaded" ? rest : userAircraftPath) : null);
                        return;
                    }
                    bool mapped = false;
                    foreach (SimConnect sc in live.ToList())
                    {
                        foreach (KeyValuePair<uint, string> ev in sc.eventNames.Where(ev => ev.Value.Equals(w[0], StringComparison.OrdinalIgnoreCase) && sc.eventGroups.ContainsKey(ev.Key)))
                        {
                            SimConnect target = sc;
                            uint eid = ev.Key, gid = sc.eventGroups[ev.Key], data = (uint)(long)ParseNumber(rest);
                            sc.Enqueue(() => target.OnRecvEvent?.Invoke(target, new SIMCONNECT_RECV_EVENT { uGroupID = gid, uEventID = eid, dwData = data }));
                            mapped = true;
                        }
                    }
                    if (mapped)
                    {
                        ApplySimEvent(w[0], UserId, (uint)(long)ParseNumber(rest));
                        return;
                    }
                    break;
            }
            Log("COMMAND not carried out (unknown, not subscribed, or missing arguments): " + line);
        }

        private static void Log(string line)
        {
            if (string.IsNullOrEmpty(logPath))
            {
                return;
            }
            try
            {
                File.AppendAllText(logPath, DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + line + Environment.NewLine);
            }
            catch (IOException)
            {
            }
        }

        private void Note(string line)
        {
            Log(name + ": " + line);
        }
    }
}
