/*
 * Prepares a new SimConnect session. It attaches the receive handlers, subscribes to system
 * events, binds simulator key events to client event IDs in notification groups, adds a menu,
 * creates two named client data areas, and builds the data definitions that later requests are
 * read through. Each definition is built by appending fields with AddToDataDefinition and is then
 * bound to a struct with RegisterDataDefineStruct. Received bytes fill the struct by position, so
 * field order, data type and string size must match it exactly. No data is requested here, and a
 * COMException from any call ends the whole sequence at that call.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.FlightSimulator.SimConnect;


namespace BellaRia
{
    public partial class MainDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Has to run after simconnect exists and before any request uses the DEFINITIONS, EVENTS,
        /// MENU_EVENTS or CLIENT_DATA_ID values set up here, because those requests name these IDs.
        /// It returns nothing; a failure shows only as the logged message at the end.
        /// </summary>
        private void initDataRequest()
        {
            // The session starts out treated as running. A pause is reported later through the
            // Pause subscription below.
            SimPaused = false;

            // listen to connect and quit msgs
            try
            {
                // Handlers only fire while the message pump calls ReceiveMessage, so attaching
                // them here, before the subscriptions below, does not lose any events.
                // The main data loop comes first, so a failing call further down cannot leave it
                // unsubscribed.
                simconnect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);
                // OnRecvOpen answers the connection being accepted. OnRecvQuit fires when the
                // simulator shuts down, and the session is unusable after that.
                simconnect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
                simconnect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);

                // Replies to system state requests come through this handler. These requests are
                // separate from the subscribed events below.
                simconnect.OnRecvSystemState += new SimConnect.RecvSystemStateEventHandler(simconnect_OnRecvSystemState);
                // SimConnect reports a rejected request asynchronously through this handler
                // instead of throwing. An unknown variable name or unit in an AddToDataDefinition
                // call below therefore shows up here later, not in the catch block at the end.
                simconnect.OnRecvException += new SimConnect.RecvExceptionEventHandler(simconnect_OnRecvException);
                // Replies to client data requests on the two named areas created further down come
                // here. They are keyed by the CLIENT_DATA_ID and definition used in the request.
                simconnect.OnRecvClientData += new SimConnect.RecvClientDataEventHandler(simconnect_OnRecvClientData);
                // Replies to a by-type request arrive here, one message per matching object. Each
                // message carries its entry number and the total count, so a caller can tell when
                // a batch is complete.
                simconnect.OnRecvSimobjectDataBytype += new SimConnect.RecvSimobjectDataBytypeEventHandler(simconnect_OnRecvSimobjectDataBytype);

                // system events: pause, crash and sim start
                simconnect.SubscribeToSystemEvent(EVENTS.PAUSE, "Pause");
                // Crashed is reported through OnRecvEvent with EVENTS.CRASHED as the ID.
                simconnect.SubscribeToSystemEvent(EVENTS.CRASHED, "Crashed");
                // SimStart is reported when the simulation begins running, again through
                // OnRecvEvent.
                simconnect.SubscribeToSystemEvent(EVENTS.SIMSTART, "SimStart");

                // v2.0.1 - track movement of plane in order to re-calc position relative to all others!
                simconnect.SubscribeToSystemEvent(EVENTS.POS_CHANGE, "PositionChanged");
                // OnRecvEvent receives Pause, Crashed, SimStart and PositionChanged. It also
                // receives the menu selections added below and the mapped key events placed in
                // notification groups. It tells them apart only by the event ID in the message, so
                // each ID must stay unique across these uses.
                simconnect.OnRecvEvent += new SimConnect.RecvEventEventHandler(simconnect_OnRecvEvent);

                // 19.08.16 - track addition and removal of objects
                simconnect.SubscribeToSystemEvent(EVENTS.ADDED_OBJECT, "ObjectAdded");
                simconnect.SubscribeToSystemEvent(EVENTS.REMOVED_OBJECT, "ObjectRemoved");
                // ObjectAdded and ObjectRemoved do not come through OnRecvEvent. They come through
                // this handler, whose message carries the object's ID and type, so an addition or
                // removal can be matched to one specific aircraft.
                simconnect.OnRecvEventObjectAddremove += new SimConnect.RecvEventObjectAddremoveEventHandler(simconnect_OnRecvEventObjectAddremove);

                // v2.1.3 - in addition track changes in current aircraft!
                simconnect.OnRecvEventFilename += new SimConnect.RecvEventFilenameEventHandler(simconnect_OnRecvEventFilename);
                // AircraftLoaded and FlightLoaded carry a file name with them. Their notifications
                // therefore arrive through the filename handler attached just above, not through
                // OnRecvEvent.
                simconnect.SubscribeToSystemEvent(EVENTS.AIRCRAFT_LOADED, "AircraftLoaded");
                // FlightLoaded goes to the same filename handler. The handler tells it apart from
                // AircraftLoaded by EVENTS.FLIGHT_LOADED.
                simconnect.SubscribeToSystemEvent(EVENTS.FLIGHT_LOADED, "FlightLoaded");

                // Replies to object creation requests arrive here with the request ID and the ID
                // the simulator gave the new object. This is the only place in this setup where
                // such an ID is learned.
                simconnect.OnRecvAssignedObjectId += new SimConnect.RecvAssignedObjectIdEventHandler(simconnect_OnRecvAssignedObjectId);

                
                // v2.0.5 - add menu items
                simconnect.MenuAddItem("BellaRia", MENU_EVENTS.TOP_MENU, 200);
                // Selecting a menu entry raises its MENU_EVENTS ID through OnRecvEvent. The last
                // argument (200, 201 or 202) comes back as the event data, which gives a second
                // way to tell the entries apart. Sub-items hang under TOP_MENU, so the top item is
                // added first.
                simconnect.MenuAddSubItem(MENU_EVENTS.TOP_MENU, "Show available COMs", MENU_EVENTS.SHOW_FREQUENCIES, 201);
                // Sub-item order here is the order the entries appear under the BellaRia menu.
                simconnect.MenuAddSubItem(MENU_EVENTS.TOP_MENU, "Show flight info", MENU_EVENTS.SHOW_FLIGHT_INFO, 202);

                // v2.1.1 - get notification of nearest airport list
                simconnect.OnRecvAirportList += new SimConnect.RecvAirportListEventHandler(Simconnect_OnRecvAirportList);

                // view group
                simconnect.MapClientEventToSimEvent(EVENTS.VIEW_MODE, "VIEW_MODE");// 'v'
                // Each key event is set up as a pair of calls. MapClientEventToSimEvent binds the
                // client EVENTS ID to the named sim event, so the ID can drive the sim when
                // transmitted. AddClientEventToNotificationGroup puts the event in a group so this
                // client hears about it when it fires, for example when the user presses 'v'. The
                // false argument makes the event non-maskable, so this client's notification never
                // blocks the sim or other clients from acting on it.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.VIEW_MODE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.VIEW_VIRTUAL_COCKPIT_FORWARD, "VIEW_VIRTUAL_COCKPIT_FORWARD");  // shift + v
                // The three cockpit view modes sit in the same GROUP_VIEW. A press of 'v', shift+v
                // or ctrl+shift+v each comes back under its own EVENTS ID.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.VIEW_VIRTUAL_COCKPIT_FORWARD, false);
                simconnect.MapClientEventToSimEvent(EVENTS.VIEW_COCKPIT_FORWARD, "VIEW_COCKPIT_FORWARD");  // ctrl + shift + v
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.VIEW_COCKPIT_FORWARD, false);
                // VIEW_RESET returns the view to its default. Being in the group, the press is
                // reported here as well as carried out by the sim.
                simconnect.MapClientEventToSimEvent(EVENTS.VIEW_RESET, "VIEW_RESET");// '0'-key
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.VIEW_RESET, false);
                // Sub-view stepping is reported as two separate IDs, previous and next, not as one
                // event with a direction.
                simconnect.MapClientEventToSimEvent(EVENTS.PREV_SUB_VIEW, "PREV_SUB_VIEW");  // '[' - key
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.PREV_SUB_VIEW, false);
                simconnect.MapClientEventToSimEvent(EVENTS.NEXT_SUB_VIEW, "NEXT_SUB_VIEW");  // ']' - key
                // NEXT_SUB_VIEW completes the view-switching set. All of these are notifications
                // of what the user did, so the sim still performs the view change itself.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.NEXT_SUB_VIEW, false);
                // pan view:
                simconnect.MapClientEventToSimEvent(EVENTS.MOUSE_LOOK_TOGGLE, "MOUSE_LOOK_TOGGLE");
                // MOUSE_LOOK_TOGGLE is a toggle: two presses return the view to its earlier mode.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.MOUSE_LOOK_TOGGLE, false);
                // The four pan directions are separate IDs in the view group. A held key can
                // therefore report many events in a row.
                simconnect.MapClientEventToSimEvent(EVENTS.PAN_LEFT, "PAN_LEFT");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.PAN_LEFT, false);
                simconnect.MapClientEventToSimEvent(EVENTS.PAN_RIGHT, "PAN_RIGHT");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.PAN_RIGHT, false);
                simconnect.MapClientEventToSimEvent(EVENTS.PAN_UP, "PAN_UP");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.PAN_UP, false);
                simconnect.MapClientEventToSimEvent(EVENTS.PAN_DOWN, "PAN_DOWN");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.PAN_DOWN, false);
                // PAN_RESET, the '/' key, undoes any panning and ends the pan sequence.
                simconnect.MapClientEventToSimEvent(EVENTS.PAN_RESET, "PAN_RESET");// '/'
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.PAN_RESET, false);
                // zoom
                simconnect.MapClientEventToSimEvent(EVENTS.ZOOM_1X, "ZOOM_1X");
                // ZOOM_1X sets zoom back to normal. It shares the view group with the stepwise
                // zoom keys below.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.ZOOM_1X, false);
                // Here the client ID and the sim event name differ. EVENTS.ZOOM_IN_KEY drives
                // ZOOM_PLUS, the '=' key, which is a different sim event from the ZOOM_IN mapped
                // below. Code that matches by ID must use ZOOM_IN_KEY, not the sim name.
                simconnect.MapClientEventToSimEvent(EVENTS.ZOOM_IN_KEY, "ZOOM_PLUS");// '=') 
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.ZOOM_IN_KEY, false);
                simconnect.MapClientEventToSimEvent(EVENTS.ZOOM_OUT_KEY, "ZOOM_MINUS");// '-'
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.ZOOM_OUT_KEY, false);
                // ZOOM_IN and ZOOM_OUT are the ctrl-key variants. They are mapped to separate IDs
                // so both ways of zooming can be told apart when they arrive.
                simconnect.MapClientEventToSimEvent(EVENTS.ZOOM_IN, "ZOOM_IN");// ctrl + '+' - key
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.ZOOM_IN, false);
                simconnect.MapClientEventToSimEvent(EVENTS.ZOOM_OUT, "ZOOM_OUT");// ctrl + '-' - key
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.ZOOM_OUT, false);
                // chase distance to plane
                simconnect.MapClientEventToSimEvent(EVENTS.CHASE_DISTANCE_SUB, "VIEW_CHASE_DISTANCE_SUB");
                // Chase distance changes move the external camera nearer or farther, and are
                // reported in the view group like the other camera keys.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.CHASE_DISTANCE_SUB, false);
                simconnect.MapClientEventToSimEvent(EVENTS.CHASE_DISTANCE_ADD, "VIEW_CHASE_DISTANCE_ADD");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_VIEW, EVENTS.CHASE_DISTANCE_ADD, false);

                // AIRCRAFT SYTEMS GROUP
                simconnect.MapClientEventToSimEvent(EVENTS.GEAR_UP, "GEAR_UP");
                // From here on, aircraft systems events go into GROUP_SYSTEMS. This keeps them
                // apart from the view group, so either group can be handled or prioritised on its
                // own.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.GEAR_UP, false);

                simconnect.MapClientEventToSimEvent(EVENTS.GEAR_DOWN, "GEAR_DOWN");
                // GEAR_DOWN is paired with GEAR_UP under separate IDs; neither is a toggle.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.GEAR_DOWN, false);

                // flaps
                simconnect.MapClientEventToSimEvent(EVENTS.FLAPS_UP, "FLAPS_UP");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.FLAPS_UP, false);

                // EVENTS.FLAPS_DOWN is mapped to FLAPS_INCR, which extends the flaps by one notch
                // per event, not fully. Going from retracted to the second notch takes two
                // transmissions. FLAPS_UP, in contrast, maps to its same-named event.
                simconnect.MapClientEventToSimEvent(EVENTS.FLAPS_DOWN, "FLAPS_INCR");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.FLAPS_DOWN, false);

                // spoilers
                simconnect.MapClientEventToSimEvent(EVENTS.SPOILERS_SET, "SPOILERS_SET");
                // SPOILERS_SET carries a value with the event. The simulator's scale for it runs
                // from 0 to 16383, so about half deployment is 8192.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.SPOILERS_SET, false);

                // parking brake
                simconnect.MapClientEventToSimEvent(EVENTS.BRAKES, "PARKING_BRAKES");
                // EVENTS.BRAKES is bound to PARKING_BRAKES, which toggles the parking brake.
                // Sending it twice leaves the brake as it was.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.BRAKES, false);

                // COM_RADIO_SET expects the frequency in BCD16, the same encoding as the COM
                // ACTIVE FREQUENCY fields read below. For example, 122.80 is sent as 0x2280: the
                // four digits after the leading 1, packed as decimal nibbles.
                simconnect.MapClientEventToSimEvent(EVENTS.COM_RADIO_SET, "COM_RADIO_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.COM_RADIO_SET, false);

                // engine mixture 
                simconnect.MapClientEventToSimEvent(EVENTS.MIXTURE_SET, "MIXTURE_SET");
                // MIXTURE_SET takes a value from 0 to 16383 with the event, where 16383 is full
                // rich.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.MIXTURE_SET, false);
                // elevator
                simconnect.MapClientEventToSimEvent(EVENTS.ELEVATOR_SET, "ELEVATOR_SET");
                // ELEVATOR_SET takes a signed value from -16383 to 16383, and 0 centres the
                // elevator.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.ELEVATOR_SET, false);

                // TOGGLE_PUSHBACK starts or stops pushback. Being a toggle, it flips whatever
                // state the sim is in.
                simconnect.MapClientEventToSimEvent(EVENTS.TOGGLE_PUSHBACK, "TOGGLE_PUSHBACK");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TOGGLE_PUSHBACK, false);

                // tug heading
                simconnect.MapClientEventToSimEvent(EVENTS.TUG_HEADING, "KEY_TUG_HEADING");
                // The client ID TUG_HEADING is bound to the sim event KEY_TUG_HEADING; the names
                // differ by the KEY_ prefix. The heading travels as the event's value.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TUG_HEADING, false);
                 
                // tug speed
                simconnect.MapClientEventToSimEvent(EVENTS.TUG_SPEED, "KEY_TUG_SPEED");
                // KEY_TUG_SPEED also takes its value with the event, under the client ID
                // TUG_SPEED.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TUG_SPEED, false);

                // freeze
                simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, "FREEZE_LATITUDE_LONGITUDE_TOGGLE");
                // The freeze toggles get their own GROUP_FREEZE, separate from systems. Each one
                // is a toggle, so transmitting it twice releases the freeze again.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_ALTITUDE_TOGGLE, "FREEZE_ALTITUDE_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_ALTITUDE_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_ATTITUDE_TOGGLE, "FREEZE_ATTITUDE_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_ATTITUDE_TOGGLE, false);

                // slew
                simconnect.MapClientEventToSimEvent(EVENTS.SLEW_ON, "SLEW_ON");
                // Slew on and off use two IDs in GROUP_SLEW, so the code can set a definite state
                // instead of toggling.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.SLEW_ON, false);
                simconnect.MapClientEventToSimEvent(EVENTS.SLEW_OFF, "SLEW_OFF");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.SLEW_OFF, false);
                // The AXIS_SLEW_*_SET events carry a signed axis value with each transmission.
                // They set a rate or position, not a toggle, and share the slew group.
                simconnect.MapClientEventToSimEvent(EVENTS.AXIS_SLEW_AHEAD_SET, "AXIS_SLEW_AHEAD_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.AXIS_SLEW_AHEAD_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.AXIS_SLEW_SIDEWAYS_SET, "AXIS_SLEW_SIDEWAYS_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.AXIS_SLEW_SIDEWAYS_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.AXIS_SLEW_HEADING_SET, "AXIS_SLEW_HEADING_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.AXIS_SLEW_HEADING_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.AXIS_SLEW_ALT_SET, "AXIS_SLEW_ALT_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.AXIS_SLEW_ALT_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.AXIS_SLEW_BANK_SET, "AXIS_SLEW_BANK_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.AXIS_SLEW_BANK_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.AXIS_SLEW_PITCH_SET, "AXIS_SLEW_PITCH_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SLEW, EVENTS.AXIS_SLEW_PITCH_SET, false);

                // electrics, engines, jetway and exits
                simconnect.MapClientEventToSimEvent(EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR, "TOGGLE_MASTER_BATTERY_ALTERNATOR");
                // This event is a toggle for the master battery and alternator together, so its
                // effect depends on the current state.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TOGGLE_MASTER_BATTERY_ALTERNATOR, false);
                // ENGINE_START is bound to ENGINE_AUTO_START and ENGINE_STOP to
                // ENGINE_AUTO_SHUTDOWN. These run the sim's full start or stop sequence, not a
                // single switch.
                simconnect.MapClientEventToSimEvent(EVENTS.ENGINE_START, "ENGINE_AUTO_START");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.ENGINE_START, false);
                simconnect.MapClientEventToSimEvent(EVENTS.ENGINE_STOP, "ENGINE_AUTO_SHUTDOWN");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.ENGINE_STOP, false);
                // REQUEST_JETWAY is bound to TOGGLE_JETWAY, so a second request moves the jetway
                // back.
                simconnect.MapClientEventToSimEvent(EVENTS.REQUEST_JETWAY, "TOGGLE_JETWAY");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.REQUEST_JETWAY, false);
                // TOGGLE_AIRCRAFT_EXIT opens or closes an exit. The exits' open percentages can be
                // read back through EXITSTRUCT below.
                simconnect.MapClientEventToSimEvent(EVENTS.TOGGLE_AIRCRAFT_EXIT, "TOGGLE_AIRCRAFT_EXIT");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TOGGLE_AIRCRAFT_EXIT, false);

                // lights
                simconnect.MapClientEventToSimEvent(EVENTS.STROBE_TOGGLE, "STROBES_TOGGLE");
                // The light events are toggles for the user's aircraft, and their sim names differ
                // in word order, such as STROBES_TOGGLE versus TOGGLE_BEACON_LIGHTS.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.STROBE_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.LANDING_TOGGLE, "LANDING_LIGHTS_TOGGLE");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.LANDING_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.BEACON_TOGGLE, "TOGGLE_BEACON_LIGHTS");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.BEACON_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.NAV_TOGGLE, "TOGGLE_NAV_LIGHTS");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.NAV_TOGGLE, false);
                simconnect.MapClientEventToSimEvent(EVENTS.TAXI_TOGGLE, "TOGGLE_TAXI_LIGHTS");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.TAXI_TOGGLE, false);
                // AI aircraft get battery and lights set on, not toggled.
                simconnect.MapClientEventToSimEvent(EVENTS.MASTER_BATTERY_SET, "MASTER_BATTERY_SET");
                // The _SET variants take an on/off value with the event, so repeating one does not
                // flip the state back.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.MASTER_BATTERY_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.STROBES_SET, "STROBES_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.STROBES_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.BEACON_LIGHTS_SET, "BEACON_LIGHTS_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.BEACON_LIGHTS_SET, false);
                simconnect.MapClientEventToSimEvent(EVENTS.NAV_LIGHTS_SET, "NAV_LIGHTS_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.NAV_LIGHTS_SET, false);

                // rudder
                simconnect.MapClientEventToSimEvent(EVENTS.AXIS_RUDDER_SET, "RUDDER_SET");
                // The client ID AXIS_RUDDER_SET is bound to the sim event RUDDER_SET, which
                // carries a signed position value with the event.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.AXIS_RUDDER_SET, false);

                // 21.11.16 - privileged operations

                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_YEAR_SET, "ZULU_YEAR_SET");
                // The time setters go into their own GROUP_TIME. Each takes the new value with the
                // event, for example 14 with ZULU_HOURS_SET for 14:xx Zulu.
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_YEAR_SET, false);

                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_DAY_SET, "ZULU_DAY_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_DAY_SET, false);

                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_HOURS_SET, "ZULU_HOURS_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_HOURS_SET, false);

                simconnect.MapClientEventToSimEvent(EVENTS.ZULU_MINUTES_SET, "ZULU_MINUTES_SET");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_TIME, EVENTS.ZULU_MINUTES_SET, false);

                // RELOAD_USER_AIRCRAFT is placed in the systems group alongside the other aircraft
                // events.
                simconnect.MapClientEventToSimEvent(EVENTS.RELOAD_USER_AIRCRAFT, "RELOAD_USER_AIRCRAFT");
                simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_SYSTEMS, EVENTS.RELOAD_USER_AIRCRAFT, false);


                // define a client data area AND ALSO a client events lists
                simconnect.MapClientDataNameToID("LLTXGaugeData", CLIENT_DATA_ID.GAUGE_DATA);
                // The whole struct is one block at offset 0, with a size of
                // Marshal.SizeOf(cdaGaugeDataTransmitStruct) and an epsilon of 0. The size is
                // computed at run time, so it follows the struct. Any other client mapping the
                // same name must use the same layout, because the area is shared by name.
                simconnect.AddToClientDataDefinition(DEFINITIONS.CLIENT_GAUGE_DATA, 0,
                    (uint)Marshal.SizeOf(typeof(cdaGaugeDataTransmitStruct)), 0, SimConnect.SIMCONNECT_UNUSED);
                // This is the form's own generic RegisterClientDataDefineStruct, called with the
                // struct type and CLIENT_GAUGE_DATA. It runs between defining the layout and
                // creating the area.
                this.RegisterClientDataDefineStruct<cdaGaugeDataTransmitStruct>(DEFINITIONS.CLIENT_GAUGE_DATA);
                // This allocates the area under GAUGE_DATA with the same size as the definition.
                // The DEFAULT flag leaves it writable by other clients, unlike the read-only flag.
                simconnect.CreateClientData(CLIENT_DATA_ID.GAUGE_DATA,
                    (uint)Marshal.SizeOf(typeof(cdaGaugeDataTransmitStruct)), SIMCONNECT_CREATE_CLIENT_DATA_FLAG.DEFAULT);

                // separate client data area for keys
                simconnect.MapClientDataNameToID("LLTXKeyEvents", CLIENT_DATA_ID.KEY_EVENTS);
                // Key events use a second area with its own definition, so gauge data and key
                // events are read and written independently. The same whole-struct, offset-0 rule
                // applies.
                simconnect.AddToClientDataDefinition(DEFINITIONS.CLIENT_KEY_EVENTS,
                    0, (uint)Marshal.SizeOf(typeof(cdaGaugeKeyEventsStruct)), 0, SimConnect.SIMCONNECT_UNUSED);
                this.RegisterClientDataDefineStruct<cdaGaugeKeyEventsStruct>(DEFINITIONS.CLIENT_KEY_EVENTS);
                // The KEY_EVENTS area is sized from cdaGaugeKeyEventsStruct. If that struct
                // changes, the definition above and this allocation change with it.
                simconnect.CreateClientData(CLIENT_DATA_ID.KEY_EVENTS,
                    (uint)Marshal.SizeOf(typeof(cdaGaugeKeyEventsStruct)), SIMCONNECT_CREATE_CLIENT_DATA_FLAG.DEFAULT);

                // configure simconnect: what will we transmit, what do we expect back?
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // AC_POSITIONSTRUCT is filled in exactly this order, starting with latitude above.
                // acPositionStruct must therefore declare its members in the same order with
                // matching types: FLOAT64 as double, INT64 as long, XYZ as three doubles, STRING64
                // as a 64-byte string. Adding a variable anywhere but the end means changing the
                // struct at the same place.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // The names say DEGREES, but the unit string decides the unit. Pitch, bank and
                // heading arrive in radians, so a heading of 90 degrees reads as about 1.5708.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // Ground speed and indicated airspeed come in knots. The vertical and body
                // velocities below come in feet per second; 10 knots is about 16.88 ft/s, so
                // mixing them needs a factor of 1.68781.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GROUND VELOCITY", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // Vertical speed is in feet per second, not per minute, so a 1000 ft/min climb
                // reads about 16.67.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VERTICAL SPEED", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // These are body-axis velocities: X sideways, Y vertical, Z along the nose. All
                // three are in feet per second.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VELOCITY BODY X", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VELOCITY BODY Y", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "VELOCITY BODY Z", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // Wind speed is also in feet per second, so a 20 knot wind reads about 33.8. Its
                // direction, next, is in degrees, unlike the aircraft heading.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT WIND VELOCITY", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT WIND DIRECTION", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // Temperature is requested in Celsius and visibility, next, in meters.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT TEMPERATURE", "Celsius", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT VISIBILITY", "Meters", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // Precipitation state and rate fill the two consecutive long fields precipState
                // and precipRate.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT PRECIP STATE", "Mask", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // This is requested as INT64, so a rate such as 2.6 millimeters arrives as a whole
                // number and the fraction is lost.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "AMBIENT PRECIP RATE", "millimeters of water", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // The day of week arrives as a plain number in a long field.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "LOCAL DAY OF WEEK", "number", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // This is a handle detent index, 0 when retracted. Each FLAPS_INCR event moves it
                // up one notch.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "FLAPS HANDLE INDEX", "Number", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "TURB ENG AFTERBURNER:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // Gear extension is a FLOAT64 percent: 0 is retracted, 100 is fully down, with
                // values in between while the gear moves.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GEAR TOTAL PCT EXTENDED", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "IS GEAR RETRACTABLE", "Bool", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // Bool variables requested as INT64 read 1 or 0; here 1 means on the ground.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // The elevator position uses the simulator's unitless Position scale. It is read
                // back here, and ELEVATOR_SET or CONTROL_SURFACES write it.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "ELEVATOR POSITION", "Position", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // Throttle, mixture and combustion for engines 1 to 4 are requested as INT64, so
                // each arrives as a whole percent with any fraction dropped.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:2", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:3", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:4", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG MIXTURE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG MIXTURE LEVER POSITION:2", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG MIXTURE LEVER POSITION:3", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG MIXTURE LEVER POSITION:4", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG COMBUSTION:2", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG COMBUSTION:3", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "GENERAL ENG COMBUSTION:4", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // The active COM frequency comes back in BCD16 held in a double. For example,
                // 122.80 is 0x2280, which reads as 8832, the same encoding COM_RADIO_SET takes.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "COM ACTIVE FREQUENCY:1", "Frequency BCD16", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // position of pilot's eyes
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "EYEPOINT POSITION", "feet", SIMCONNECT_DATATYPE.XYZ, 0,
                    SimConnect.SIMCONNECT_UNUSED);           

                // The three ATC strings end the position struct. Each STRING64 takes a fixed
                // 64-byte slot, so the struct field must have that size or the struct will not
                // match the received block.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "ATC AIRLINE", null, SIMCONNECT_DATATYPE.STRING64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_POSITIONSTRUCT, "ATC FLIGHT NUMBER", null, SIMCONNECT_DATATYPE.STRING64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                
                // This binds the 35 fields above to acPositionStruct, so data received for
                // AC_POSITIONSTRUCT is marshalled into it.
                simconnect.RegisterDataDefineStruct<acPositionStruct>(DEFINITIONS.AC_POSITIONSTRUCT);


                // for flight info update
                simconnect.AddToDataDefinition(DEFINITIONS.AC_FLIGHTDATA, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // AC_FLIGHTDATA repeats the three ATC strings alone, so a flight-info update
                // fetches only 3 × 64 = 192 bytes instead of the whole position block.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_FLIGHTDATA, "ATC AIRLINE", null, SIMCONNECT_DATATYPE.STRING64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_FLIGHTDATA, "ATC FLIGHT NUMBER", null, SIMCONNECT_DATATYPE.STRING64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                
                // flightInfoStruct must hold exactly the three 64-byte strings, in the order ID,
                // airline, flight number.
                simconnect.RegisterDataDefineStruct<flightInfoStruct>(DEFINITIONS.AC_FLIGHTDATA);




                // the following are tracked from other's planes, not my own plane
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC ETD", "seconds", SIMCONNECT_DATATYPE.INT64, 0,
                   SimConnect.SIMCONNECT_UNUSED);

                // not in use in FSX-SE
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC ETA", "seconds", SIMCONNECT_DATATYPE.INT64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                // in order to distinguish from other AC's
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "IS USER SIM", "Bool", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // AI_DATASTRUCT starts with ETD, ETA and IS USER SIM before any position field, so
                // aiDataStruct opens with three longs. IS USER SIM reads 1 only for the user's own
                // aircraft.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GROUND VELOCITY", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "VELOCITY BODY X", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "VELOCITY BODY Y", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "VELOCITY BODY Z", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);

                // AI aircraft also report indicated airspeed in knots and vertical speed in feet
                // per second, as in the position struct.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AIRSPEED INDICATED", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0, // 21.01.16 added here
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "VERTICAL SPEED", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // DESIGN SPEED VC gives the aircraft's design cruise speed in knots.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "DESIGN SPEED VC", "knots", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // ENGINE TYPE comes as an enumeration number, not text, in a long field.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ENGINE TYPE", "Enum", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // The engine count tells how many of the engine indices used elsewhere apply to
                // this aircraft.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "NUMBER OF ENGINES", "Number", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GENERAL ENG THROTTLE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "FLAPS HANDLE INDEX", "Number", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "TURB ENG AFTERBURNER:1", "Bool", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "GEAR TOTAL PCT EXTENDED", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "IS GEAR RETRACTABLE", "Bool", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // Wing span and the pushback contact points that follow are in feet.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "WING SPAN", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // PUSHBACK CONTACTX, Y and Z are three separate doubles here, not one XYZ field.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PUSHBACK CONTACTX", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PUSHBACK CONTACTY", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "PUSHBACK CONTACTZ", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // Static CG height is in feet and static pitch, next, in radians.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "STATIC CG TO GROUND", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED); //added 2015
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "STATIC PITCH", "Radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED); // added 2015 
                // Five fields switch to INT32 here: the waypoint index and four light states.
                // aiDataStruct needs int members at these places; a long would shift every later
                // field by 4 bytes.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI CURRENT WAYPOINT", "Number", SIMCONNECT_DATATYPE.INT32, 0,
                    SimConnect.SIMCONNECT_UNUSED); // added 2015
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "LIGHT LANDING", "Bool", SIMCONNECT_DATATYPE.INT32, 0,
                    SimConnect.SIMCONNECT_UNUSED); // add 2015
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "LIGHT STROBE", "Bool", SIMCONNECT_DATATYPE.INT32, 0,
                    SimConnect.SIMCONNECT_UNUSED); // add 2015
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "LIGHT NAV", "Bool", SIMCONNECT_DATATYPE.INT32, 0,
                    SimConnect.SIMCONNECT_UNUSED); // add 2015
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "LIGHT BEACON", "Bool", SIMCONNECT_DATATYPE.INT32, 0,
                    SimConnect.SIMCONNECT_UNUSED); // add 2015
                // COM frequency is BCD16 in a double, as in the position struct.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "COM ACTIVE FREQUENCY:1", "Frequency BCD16", SIMCONNECT_DATATYPE.FLOAT64, 0, // 03.11.16 add for stop announcements
                   SimConnect.SIMCONNECT_UNUSED);
                // Wind direction is in degrees, an ambient value read per object.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AMBIENT WIND DIRECTION", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                 SimConnect.SIMCONNECT_UNUSED);     
                // The eyepoint is an XYZ in feet, filling three doubles in order x, y, z.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "EYEPOINT POSITION", "feet", SIMCONNECT_DATATYPE.XYZ, 0,
                    SimConnect.SIMCONNECT_UNUSED);

                // TITLE is a STRING256, so it takes a 256-byte slot. The ATC strings after it take
                // 64 bytes each.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC AIRLINE", null, SIMCONNECT_DATATYPE.STRING64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC MODEL", null, SIMCONNECT_DATATYPE.STRING64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC TYPE", null, SIMCONNECT_DATATYPE.STRING64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "ATC FLIGHT NUMBER", null, SIMCONNECT_DATATYPE.STRING64, 0,
                   SimConnect.SIMCONNECT_UNUSED); 
                // The AI traffic state comes back as text in a 64-byte string, not as a number.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC STATE", null, SIMCONNECT_DATATYPE.STRING64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                // not used in fsx-se
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC FROMAIRPORT", null, SIMCONNECT_DATATYPE.STRING64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // The destination, assigned runway and assigned parking are also fixed 64-byte
                // strings.
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC TOAIRPORT", null, SIMCONNECT_DATATYPE.STRING64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC ASSIGNED RUNWAY", null, SIMCONNECT_DATATYPE.STRING64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AI_DATASTRUCT, "AI TRAFFIC ASSIGNED PARKING", null, SIMCONNECT_DATATYPE.STRING64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                // --------
                simconnect.RegisterDataDefineStruct<aiDataStruct>(DEFINITIONS.AI_DATASTRUCT);



                // ACNAME holds the same three ATC strings under its own definition ID and struct,
                // nameStruct. Replies to it are therefore told apart from AC_FLIGHTDATA replies by
                // definition ID.
                simconnect.AddToDataDefinition(DEFINITIONS.ACNAME, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ACNAME, "ATC AIRLINE", null, SIMCONNECT_DATATYPE.STRING64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ACNAME, "ATC FLIGHT NUMBER", null, SIMCONNECT_DATATYPE.STRING64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // nameStruct must be laid out as three 64-byte strings.
                simconnect.RegisterDataDefineStruct<nameStruct>(DEFINITIONS.ACNAME);       
                
                // individualized traffic: before transmission to remote client: check for existence
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0, 
                                               SimConnect.SIMCONNECT_UNUSED);
                // CHECK_OBJECT starts with two 256-byte strings, TITLE and CATEGORY, then three
                // 64-byte strings, six doubles and one long at the end.
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "CATEGORY", null, SIMCONNECT_DATATYPE.STRING256, 0, 
                                               SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "ATC ID", null, SIMCONNECT_DATATYPE.STRING64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "AI TRAFFIC FROMAIRPORT", null, SIMCONNECT_DATATYPE.STRING64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "AI TRAFFIC STATE", null, SIMCONNECT_DATATYPE.STRING64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "WING SPAN", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "PUSHBACK CONTACTZ", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "STATIC CG TO GROUND", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                   SimConnect.SIMCONNECT_UNUSED); //added 2015
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "STATIC PITCH", "Radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                   SimConnect.SIMCONNECT_UNUSED); // added 2015
                // IS USER SIM closes the struct as a long, 1 for the user's aircraft.
                simconnect.AddToDataDefinition(DEFINITIONS.CHECK_OBJECT, "IS USER SIM", "Bool", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // checkObjectStruct must follow this order: 2 strings of 256 bytes, 3 of 64, 6
                // doubles, 1 long.
                simconnect.RegisterDataDefineStruct<checkObjectStruct>(DEFINITIONS.CHECK_OBJECT);

                // waypoints of AI aircraft
                simconnect.AddToDataDefinition(DEFINITIONS.AIWAYPOINTS, "AI WAYPOINT LIST", "number", SIMCONNECT_DATATYPE.WAYPOINT, 0,
                    SimConnect.SIMCONNECT_UNUSED);


                // 15.09.15 - we now want more data from planes without AI flight plans to fly manouvers more accurately
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                // The WAYPOINT definition just above has no RegisterDataDefineStruct call in this
                // method. AC_DATA starts like CHECK_OBJECT with TITLE and CATEGORY as 256-byte
                // strings, followed by the elevator and engine values.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "CATEGORY", null, SIMCONNECT_DATATYPE.STRING256, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "ELEVATOR POSITION", "Position", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // Engines 1 to 4 throttle, mixture and combustion are INT64 percent, 12 long
                // fields in total.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "GENERAL ENG THROTTLE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "GENERAL ENG THROTTLE LEVER POSITION:2", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "GENERAL ENG THROTTLE LEVER POSITION:3", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "GENERAL ENG THROTTLE LEVER POSITION:4", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "GENERAL ENG MIXTURE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "GENERAL ENG MIXTURE LEVER POSITION:2", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "GENERAL ENG MIXTURE LEVER POSITION:3", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "GENERAL ENG MIXTURE LEVER POSITION:4", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "GENERAL ENG COMBUSTION:2", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "GENERAL ENG COMBUSTION:3", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_DATA, "GENERAL ENG COMBUSTION:4", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // --------             
                simconnect.RegisterDataDefineStruct<acStruct>(DEFINITIONS.AC_DATA);


                // to request and parse heading updates:
                simconnect.AddToDataDefinition(DEFINITIONS.AC_HEADING, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // AC_HEADING holds only the true heading, in radians, so a heading can be read
                // alone without the full position block.
                simconnect.RegisterDataDefineStruct<acHeadingStruct>(DEFINITIONS.AC_HEADING);

                // aircraft doors
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:0", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                // EXIT OPEN:0 to :3 cover four exits, each a FLOAT64 percent where 0 is closed.
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:2", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.EXITSTRUCT, "EXIT OPEN:3", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0,
                   SimConnect.SIMCONNECT_UNUSED);
                // exitStruct holds four doubles in exit order 0 to 3.
                simconnect.RegisterDataDefineStruct<exitStruct>(DEFINITIONS.EXITSTRUCT);

                // for TELEPORTING
                // v2.0.6:
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // REPOSITION_STRUCT holds latitude, longitude, altitude, heading, pitch, bank and
                // on-ground, in that order. Angles are in radians and altitude in feet.
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // 2,0.9d
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // 2,0.9d
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // added:
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // repositionStruct must hold six doubles followed by one long.
                simconnect.RegisterDataDefineStruct<repositionStruct>(DEFINITIONS.REPOSITION_STRUCT);

                // version w.pbh values - and others...
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // REPOSITION_STRUCT_PBH defines the same seven fields in the same order as
                // REPOSITION_STRUCT, but is bound to a different struct type.
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // 2,0.9d
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // 2,0.9d
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // added:
                simconnect.AddToDataDefinition(DEFINITIONS.REPOSITION_STRUCT_PBH, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // repositionStructPbh has to lay out six doubles and one long, exactly as
                // repositionStruct does.
                simconnect.RegisterDataDefineStruct<repositionStructPbh>(DEFINITIONS.REPOSITION_STRUCT_PBH);

                // agl plane altitude on specific lat/lon
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // AC_LLAGLSTRUCT holds latitude, longitude, height above ground in feet, and the
                // on-ground flag.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLAGLSTRUCT, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // acLLAGLStruct has three doubles and one long.
                simconnect.RegisterDataDefineStruct<acLLAGLStruct>(DEFINITIONS.AC_LLAGLSTRUCT);
                // agl end

                // lat/lon/alt only
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLASTRUCT, "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // AC_LLASTRUCT is the smallest position set: latitude and longitude in degrees,
                // and altitude in feet.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLASTRUCT, "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_LLASTRUCT, "Plane Altitude", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // acLLAStruct has three doubles.
                simconnect.RegisterDataDefineStruct<acLLAStruct>(DEFINITIONS.AC_LLASTRUCT);

                // pitch, bank and heading
                simconnect.AddToDataDefinition(DEFINITIONS.AC_PBHSTRUCT, "PLANE PITCH DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // AC_PBHSTRUCT holds pitch, bank and heading, all in radians; 180 degrees of
                // heading reads about 3.1416.
                simconnect.AddToDataDefinition(DEFINITIONS.AC_PBHSTRUCT, "PLANE BANK DEGREES", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AC_PBHSTRUCT, "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // acPBHStruct has three doubles in order pitch, bank, heading.
                simconnect.RegisterDataDefineStruct<acPBHStruct>(DEFINITIONS.AC_PBHSTRUCT);



                // v2.0.7 + 16.01.16
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "ZULU TIME", "seconds", SIMCONNECT_DATATYPE.INT32, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // ZULU TIME is seconds since Zulu midnight as an INT32, so 14:30:00Z reads 52200.
                // Day of year runs from 1 to 366.
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "ZULU DAY OF YEAR", "Number", SIMCONNECT_DATATYPE.INT32, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "ZULU YEAR", "Number", SIMCONNECT_DATATYPE.INT32, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // The time zone offset is also in seconds, so a one-hour offset reads 3600. All
                // four TIMEDATA fields are INT32.
                simconnect.AddToDataDefinition(DEFINITIONS.TIMEDATA, "TIME ZONE OFFSET", "seconds", SIMCONNECT_DATATYPE.INT32, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // timeStruct must hold four int members, not longs.
                simconnect.RegisterDataDefineStruct<timeStruct>(DEFINITIONS.TIMEDATA);

                // 12.02.16 - get helo rotor speed! to follow-me helos/planes can emanate a helo noise
                simconnect.AddToDataDefinition(DEFINITIONS.HELO_COMBUSTION, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);   // standard... good for jets
                // Here combustion is read as FLOAT64 percent, unlike the INT64 combustion fields
                // elsewhere, alongside rotor RPM percent.
                simconnect.AddToDataDefinition(DEFINITIONS.HELO_COMBUSTION, "ROTOR RPM PCT:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // combustionStruct has two doubles, combustion then rotor RPM.
                simconnect.RegisterDataDefineStruct<combustionStruct>(DEFINITIONS.HELO_COMBUSTION);

                // retrieve and reset velocity body z for taxiing planes
                simconnect.AddToDataDefinition(DEFINITIONS.Z_VELOCITY_STRUCT, "VELOCITY BODY Z", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // Z_VELOCITY_STRUCT holds the single body Z velocity in feet per second, so it can
                // be read or set alone.
                simconnect.RegisterDataDefineStruct<zveloStruct>(DEFINITIONS.Z_VELOCITY_STRUCT);

                // v2.0.1 - get engine locations - actually: relative to CG!
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_POS_1, "STRUCT ENGINE POSITION:1", "feet", SIMCONNECT_DATATYPE.XYZ, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // All four engine positions share enginePositionStruct, each under its own
                // definition ID. A reply's definition ID, not its struct type, tells which engine
                // it belongs to; each holds one XYZ in feet.
                simconnect.RegisterDataDefineStruct<enginePositionStruct>(DEFINITIONS.ENG_POS_1);

                simconnect.AddToDataDefinition(DEFINITIONS.ENG_POS_2, "STRUCT ENGINE POSITION:2", "feet", SIMCONNECT_DATATYPE.XYZ, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // The engine 2 position reuses enginePositionStruct.
                simconnect.RegisterDataDefineStruct<enginePositionStruct>(DEFINITIONS.ENG_POS_2);

                simconnect.AddToDataDefinition(DEFINITIONS.ENG_POS_3, "STRUCT ENGINE POSITION:3", "feet", SIMCONNECT_DATATYPE.XYZ, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<enginePositionStruct>(DEFINITIONS.ENG_POS_3);

                simconnect.AddToDataDefinition(DEFINITIONS.ENG_POS_4, "STRUCT ENGINE POSITION:4", "feet", SIMCONNECT_DATATYPE.XYZ, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<enginePositionStruct>(DEFINITIONS.ENG_POS_4);

                // for teaching an AI aircraft where to go
                simconnect.AddToDataDefinition(DEFINITIONS.VELOCITY_STRUCT, "VELOCITY BODY X", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // VELOCITY_STRUCT holds body X, Y and Z in feet per second, in that order.
                simconnect.AddToDataDefinition(DEFINITIONS.VELOCITY_STRUCT, "VELOCITY BODY Y", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.VELOCITY_STRUCT, "VELOCITY BODY Z", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // veloStruct has three doubles in X, Y, Z order.
                simconnect.RegisterDataDefineStruct<veloStruct>(DEFINITIONS.VELOCITY_STRUCT);

                // AVATAR_CONTROL_STRUCT holds body accelerations in feet per second squared, X, Y,
                // Z.
                simconnect.AddToDataDefinition(DEFINITIONS.AVATAR_CONTROL_STRUCT, "ACCELERATION BODY X", "feet per second squared", SIMCONNECT_DATATYPE.FLOAT64, 0,
                     SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AVATAR_CONTROL_STRUCT, "ACCELERATION BODY Y", "feet per second squared", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.AVATAR_CONTROL_STRUCT, "ACCELERATION BODY Z", "feet per second squared", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // accelStruct has three doubles.
                simconnect.RegisterDataDefineStruct<accelStruct>(DEFINITIONS.AVATAR_CONTROL_STRUCT);

                // hold line: turn rate and sideways speed
                simconnect.AddToDataDefinition(DEFINITIONS.HOLD_LINE_STRUCT, "ROTATION VELOCITY BODY Y", "Radians per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // Sideways speed follows the body Y rotation rate (radians per second), so
                // holdLineStruct holds the turn rate first and the sideways speed second.
                simconnect.AddToDataDefinition(DEFINITIONS.HOLD_LINE_STRUCT, "VELOCITY BODY X", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.RegisterDataDefineStruct<holdLineStruct>(DEFINITIONS.HOLD_LINE_STRUCT);

                // rudder pedals
                simconnect.AddToDataDefinition(DEFINITIONS.RUDDER_STRUCT, "RUDDER PEDAL POSITION", "Position", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // The rudder pedal definition is bound to turnStruct, whose name does not match
                // the definition's. Data for RUDDER_STRUCT is marshalled into it.
                simconnect.RegisterDataDefineStruct<turnStruct>(DEFINITIONS.RUDDER_STRUCT);

                // 10.08.15 - engine control for thrust settings (e.g. engine counter on take off)
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_COMBUSTION, "GENERAL ENG THROTTLE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                SimConnect.SIMCONNECT_UNUSED);
                // ENG_COMBUSTION lists the same twelve INT64 engine fields as the end of AC_DATA,
                // without the strings and elevator.
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_COMBUSTION, "GENERAL ENG THROTTLE LEVER POSITION:2", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_COMBUSTION, "GENERAL ENG THROTTLE LEVER POSITION:3", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_COMBUSTION, "GENERAL ENG THROTTLE LEVER POSITION:4", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_COMBUSTION, "GENERAL ENG MIXTURE LEVER POSITION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_COMBUSTION, "GENERAL ENG MIXTURE LEVER POSITION:2", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_COMBUSTION, "GENERAL ENG MIXTURE LEVER POSITION:3", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_COMBUSTION, "GENERAL ENG MIXTURE LEVER POSITION:4", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_COMBUSTION, "GENERAL ENG COMBUSTION:1", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_COMBUSTION, "GENERAL ENG COMBUSTION:2", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_COMBUSTION, "GENERAL ENG COMBUSTION:3", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                simconnect.AddToDataDefinition(DEFINITIONS.ENG_COMBUSTION, "GENERAL ENG COMBUSTION:4", "Percent", SIMCONNECT_DATATYPE.INT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // setCombustionStruct has twelve longs: four throttle, four mixture, four
                // combustion.
                simconnect.RegisterDataDefineStruct<setCombustionStruct>(DEFINITIONS.ENG_COMBUSTION);

                // elevator setting
                simconnect.AddToDataDefinition(DEFINITIONS.CONTROL_SURFACES, "ELEVATOR POSITION", "Position", SIMCONNECT_DATATYPE.FLOAT64, 0,
                    SimConnect.SIMCONNECT_UNUSED);
                // setElevatorStruct has one double for the elevator position.
                simconnect.RegisterDataDefineStruct<setElevatorStruct>(DEFINITIONS.CONTROL_SURFACES);

            }
            catch (COMException ex)
            {
                // Only COMException is caught. Its message goes to profile.logIt and the method
                // returns normally, but every call after the failing one is skipped. Other
                // exception types reach the caller.
                profile.logIt(ex.Message);
            }
        }
    }
}
