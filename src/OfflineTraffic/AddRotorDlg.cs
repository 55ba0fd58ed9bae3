/*
 * Shows a simulated copy of the model being edited on the ground just ahead of the user's
 * aircraft, with a separate rotor object whose offset and pitch are set by four number boxes, and
 * writes those values back to the model on Apply. Control runs as a chain of SimConnect callbacks:
 * Load opens the connection and asks once for the user position. That reply creates the model
 * object, its assigned ID creates the rotor, and later box changes move the rotor in place. All
 * callbacks arrive through DefWndProc on the UI thread, and closing the form removes both objects
 * and drops the connection.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.FlightSimulator.SimConnect;

namespace BellaRia.OfflineTraffic
{
  public partial class AddRotorDlg : Form
  {
    /// <summary>
    /// Message number handed to SimConnect in Load; DefWndProc watches for it to pump incoming
    /// SimConnect data.
    /// </summary>
    const int WM_USER_SIMCONNECT = 0x0453;

    /// <summary>
    /// Request IDs come back in dwRequestID and are used to route assigned-ID and data replies;
    /// REMOVE_OBJECT is shared by both removals.
    /// </summary>
    enum DATA_REQUESTS
    {
      GET_USER_POS,
      CREATE_SIMOBJECT,
      CREATE_ROTOR,
      REMOVE_OBJECT
    };

    enum DEFINITIONS
    {
      USER_POSITION,
      ROTOR_POSITION
    };

    /// <summary>
    /// Mapped to the simulator's freeze toggle events in initDataRequest; each is sent once per
    /// object, toggling that freeze on.
    /// </summary>
    enum EVENTS
    {
      FREEZE_LATITUDE_LONGITUDE_TOGGLE,
      FREEZE_ALTITUDE_TOGGLE,
      FREEZE_ATTITUDE_TOGGLE,
    };

    enum NOTIFICATION_GROUPS
    {
      GROUP_FREEZE
    }

    /// <summary>
    /// Pack = 1 with sequential layout keeps the six doubles back to back, matching the FLOAT64
    /// fields of the USER_POSITION definition.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct positionStruct
    {
      public double latitude;
      public double longitude;
      public double altAgl;
      /// <summary>
      /// In radians, because USER_POSITION asks for the heading in that unit; altAgl and altitude
      /// are in feet.
      /// </summary>
      public double heading;
      public double staticCgToGround;
      public double altitude;
    };

    /// <summary>
    /// Position and attitude of the rotor object, set through ROTOR_POSITION.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct rotorStruct
    {
      public double latitude;
      public double longitude;
      public double altitude;
      public double pitch;
      public double bank;
      public double heading;
    };

    SimConnect simconnect = null;

    private OfflineModel toEdit;
    Definitions profile = Definitions.Instance;
    /// <summary>
    /// Both IDs stay 0 until the simulator assigns them, and RepositionRotor does nothing while
    /// either is 0.
    /// </summary>
    private UInt32 toEditObjectId;
    private UInt32 rotorObjectId;
    /// <summary>
    /// In degrees, as set from the user heading; used for both the model and the rotor.
    /// </summary>
    private double objectHeading;
    /// <summary>Position of the edited object, with the ground altitude in feet.</summary>
    private GeoLocation objectLoc;

    public AddRotorDlg (OfflineModel model)
    {
      InitializeComponent();
      // load settings
      this.toEdit = model;
      // Setting Value raises nud_ValueChanged, which does nothing yet because simconnect is still
      // null; a model value outside a box's Minimum/Maximum makes the setter throw.
      nudUD.Value = Convert.ToDecimal(model.shiftY);
      nudFB.Value = Convert.ToDecimal(model.shiftZ);
      nudLR.Value = Convert.ToDecimal(model.shiftX);
      nudPitch.Value = Convert.ToDecimal(model.shiftPitch);

      // Load runs once the window handle exists, which SimConnect needs to post its messages.
      Load    += AddRotorDlg_Load;
      FormClosing += AddRotorDlg_FormClosing;
    }

    private void AddRotorDlg_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (simconnect != null)
      {
        try 
        {
          // Removes the rotor before the model object; failures are swallowed so the form still
          // closes.
          simconnect.AIRemoveObject(rotorObjectId, DATA_REQUESTS.REMOVE_OBJECT);
          simconnect.AIRemoveObject(toEditObjectId, DATA_REQUESTS.REMOVE_OBJECT); 
          simconnect.Dispose();
        } catch { }
        // Cleared so later box changes no longer try to move the rotor.
        simconnect = null;
      }
    }

    private void AddRotorDlg_Load (object sender, EventArgs e)
    {
      try
      {
        // Any failure here, such as no simulator running, is swallowed and leaves the dialog open
        // with no objects shown.
        simconnect = new SimConnect("LLTXAddRotor", Handle, WM_USER_SIMCONNECT, null, 0);
        if (simconnect != null)
        {
          initDataRequest ();
          // ONCE means a single GET_USER_POS reply, so the model object is created only one time
          // per dialog.
          simconnect.RequestDataOnSimObject (DATA_REQUESTS.GET_USER_POS,
                                             DEFINITIONS.USER_POSITION,
                                             SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                             SIMCONNECT_PERIOD.ONCE, 0, 0, 0, 0);
        }
      }
      catch { }
    }

    /// <summary>
    /// Every exception while dispatching SimConnect messages closes the dialog rather than
    /// propagating.
    /// </summary>
    protected override void DefWndProc (ref Message m)
    {
      try
      {
        if (m.Msg == WM_USER_SIMCONNECT)
        {
          // let SimConnect receive messages
          if (simconnect != null)
            simconnect.ReceiveMessage();
        }
        else
          base.DefWndProc (ref m);
      }
      catch
      {
        Close();
      }
    }

    /// <summary>
    /// Must run before any request, since the handlers and definitions it registers are what
    /// interpret the replies.
    /// </summary>
    void initDataRequest ()
    {
      try
      {
        // listen to connect and quit msgs
        simconnect.OnRecvOpen += new SimConnect.RecvOpenEventHandler(simconnect_OnRecvOpen);
        simconnect.OnRecvQuit += new SimConnect.RecvQuitEventHandler(simconnect_OnRecvQuit);

        // freeze latitude / longitude
        simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, "FREEZE_LATITUDE_LONGITUDE_TOGGLE");
        simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, false);

        // freeze altitude
        simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_ALTITUDE_TOGGLE, "FREEZE_ALTITUDE_TOGGLE");
        simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_ALTITUDE_TOGGLE, false);

        // freeze attitude
        simconnect.MapClientEventToSimEvent(EVENTS.FREEZE_ATTITUDE_TOGGLE, "FREEZE_ATTITUDE_TOGGLE");
        simconnect.AddClientEventToNotificationGroup(NOTIFICATION_GROUPS.GROUP_FREEZE, EVENTS.FREEZE_ATTITUDE_TOGGLE, false);
        // Both creations answer through this handler, telling the model and the rotor apart by
        // request ID.
        simconnect.OnRecvAssignedObjectId += Simconnect_OnRecvAssignedObjectId;

        // user position
        simconnect.AddToDataDefinition(DEFINITIONS.USER_POSITION,
            "Plane Latitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simconnect.AddToDataDefinition(DEFINITIONS.USER_POSITION,
            "Plane Longitude", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simconnect.AddToDataDefinition(DEFINITIONS.USER_POSITION,
            "PLANE ALT ABOVE GROUND", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simconnect.AddToDataDefinition(DEFINITIONS.USER_POSITION,
            "PLANE HEADING DEGREES TRUE", "radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simconnect.AddToDataDefinition(DEFINITIONS.USER_POSITION,
            "STATIC CG TO GROUND", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simconnect.AddToDataDefinition(DEFINITIONS.USER_POSITION,
            "PLANE ALTITUDE", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        // Registers positionStruct so the data reply can be cast directly to it.
        simconnect.RegisterDataDefineStruct<positionStruct>(DEFINITIONS.USER_POSITION);

        // rotor position
        simconnect.AddToDataDefinition(DEFINITIONS.ROTOR_POSITION,
            "PLANE LATITUDE", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simconnect.AddToDataDefinition(DEFINITIONS.ROTOR_POSITION,
            "PLANE LONGITUDE", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        // These six fields match rotorStruct in order and type, which RepositionRotor sends as one
        // block.
        simconnect.AddToDataDefinition(DEFINITIONS.ROTOR_POSITION,
            "PLANE ALTITUDE", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simconnect.AddToDataDefinition(DEFINITIONS.ROTOR_POSITION,
            "PLANE PITCH DEGREES", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simconnect.AddToDataDefinition(DEFINITIONS.ROTOR_POSITION,
            "PLANE BANK DEGREES", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simconnect.AddToDataDefinition(DEFINITIONS.ROTOR_POSITION,
            "PLANE HEADING DEGREES TRUE", "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
        simconnect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);
      }
      catch { }
    }

    private void Simconnect_OnRecvAssignedObjectId(SimConnect sender, SIMCONNECT_RECV_ASSIGNED_OBJECT_ID data)
    {
      switch ((DATA_REQUESTS)data.dwRequestID)
      {
      case DATA_REQUESTS.CREATE_SIMOBJECT:
        // Stored before AttachRotor so RepositionRotor's check passes once the rotor ID also
        // arrives.
        toEditObjectId = data.dwObjectID;
        simconnect.TransmitClientEvent(data.dwObjectID, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1,
                          NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        simconnect.TransmitClientEvent(data.dwObjectID, EVENTS.FREEZE_ATTITUDE_TOGGLE, 1,
                          NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        // The rotor is created only after the model exists, using the box values current at that
        // moment.
        AttachRotor();
        break;

      case DATA_REQUESTS.CREATE_ROTOR:
          rotorObjectId = data.dwObjectID;
          // the rotor stays where it is put, only RepositionRotor moves it
          simconnect.TransmitClientEvent(data.dwObjectID, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1,
                            NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
          simconnect.TransmitClientEvent(data.dwObjectID, EVENTS.FREEZE_ALTITUDE_TOGGLE, 1,
                            NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
          simconnect.TransmitClientEvent(data.dwObjectID, EVENTS.FREEZE_ATTITUDE_TOGGLE, 1,
                            NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
          break;
      }
    }

    /// <summary>
    /// Only GET_USER_POS is expected here; other request IDs are ignored.
    /// </summary>
    private void simconnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
    {
      DATA_REQUESTS request = (DATA_REQUESTS)data.dwRequestID;
      switch (request)
      {
      case DATA_REQUESTS.GET_USER_POS: 
        // data.dwData[0] is only a positionStruct because USER_POSITION registers that struct and
        // its six fields are added in the same order and as FLOAT64; adding, removing or
        // reordering a field in either place misreads the data.
        positionStruct pointAcft = (positionStruct)data.dwData[0];

        // get pos in front of aircraft
        GeoLocation pointFront = GeoCalc.FindPointAtDistanceFrom(
                                 new GeoLocation (pointAcft.latitude, pointAcft.longitude),
                                 GeoCalc.RadiansToDegrees (pointAcft.heading), 0.02);
        // With OnGround set to 1, the 1000 feet altitude is left to the simulator to place on the
        // ground.
        SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION();
        position.Altitude = 1000;
        position.Latitude = pointFront.Latitude;
        position.Longitude = pointFront.Longitude; 
        position.Pitch = 0;
        position.Bank = 0;
        // Adding a quarter turn places the model sideways across the user's view; a user heading
        // of 0 radians gives an object heading of 90 degrees.
        objectHeading = GeoCalc.RadiansToDegrees (pointAcft.heading + Math.PI / 2); 
        position.Heading = objectHeading;
        position.OnGround = 1;
        position.Airspeed = 0;
        // the object stands on the ground below the user's position
        objectLoc = new GeoLocation(pointFront.Latitude, pointFront.Longitude, pointAcft.altitude - pointAcft.altAgl);
        // The created object's ID arrives later in Simconnect_OnRecvAssignedObjectId under
        // CREATE_SIMOBJECT.
        simconnect.AICreateSimulatedObject(toEdit.title, position, DATA_REQUESTS.CREATE_SIMOBJECT);
        break;
      }
    }

    private void simconnect_OnRecvOpen (SimConnect sender, SIMCONNECT_RECV data)
    {
    }

    /// <summary>
    /// Closing when the simulator quits runs FormClosing, which tries to remove the objects and
    /// dispose the connection.
    /// </summary>
    void simconnect_OnRecvQuit (SimConnect sender, SIMCONNECT_RECV data)
    {
      Close();
    }

    #region events

    /// <summary>
    /// Only Apply writes back to the model; UD maps to shiftY, FB to shiftZ and LR to shiftX,
    /// matching the constructor.
    /// </summary>
    private void bApply_Click(object sender, EventArgs e)
    {
      toEdit.shiftY = Convert.ToDouble(nudUD.Value);
      toEdit.shiftZ = Convert.ToDouble(nudFB.Value);
      toEdit.shiftX = Convert.ToDouble(nudLR.Value);
      toEdit.shiftPitch = Convert.ToDouble(nudPitch.Value);
      // Set on Apply only, so Cancel or closing the window leaves the model unchanged.
      toEdit.attachRotor = true;
      // done
      Close();
    }

    private void bCancel_Click(object sender, EventArgs e)
    {
      Close();
    }
    #endregion events
    
    #region methods
    /// <summary>
    /// Argument order is LR, UD, FB, Pitch, matching RotorPosition's shiftX, shiftY, shiftZ,
    /// shiftPitch.
    /// </summary>
    private void AttachRotor()
    {
      if (simconnect == null)
        return;
      simconnect.AICreateSimulatedObject(MainDialog.RotorModel, RotorPosition(objectLoc, objectHeading,
        (double)nudLR.Value, (double)nudUD.Value, (double)nudFB.Value, (double)nudPitch.Value), DATA_REQUESTS.CREATE_ROTOR);
    }

    /// <summary>
    /// Moves the existing rotor in place instead of recreating it; runs on every box change once
    /// both objects exist.
    /// </summary>
    private void RepositionRotor()
    {
      if (toEditObjectId == 0 || rotorObjectId == 0) 
        return;
      SIMCONNECT_DATA_INITPOSITION pos = RotorPosition(objectLoc, objectHeading,
        (double)nudLR.Value, (double)nudUD.Value, (double)nudFB.Value, (double)nudPitch.Value);
      rotorStruct rotor = new rotorStruct();
      rotor.latitude = pos.Latitude;
      rotor.longitude = pos.Longitude;
      rotor.altitude = pos.Altitude;
      rotor.pitch = pos.Pitch;
      rotor.bank = pos.Bank;
      rotor.heading = pos.Heading;
      // rotor is sent as one block laid out in ROTOR_POSITION order.
      simconnect.SetDataOnSimObject(DEFINITIONS.ROTOR_POSITION, rotorObjectId, SIMCONNECT_DATA_SET_FLAG.DEFAULT, rotor);
    }

    /// <summary>
    /// Where the rotor of a helicopter goes: shiftZ feet forward and shiftX feet to the right of
    /// the helicopter at objectLoc (its ground altitude in feet) with the given heading, shiftY
    /// feet above the ground, pitched by shiftPitch degrees.
    /// </summary>
    internal static SIMCONNECT_DATA_INITPOSITION RotorPosition(GeoLocation objectLoc, double heading,
      double shiftX, double shiftY, double shiftZ, double shiftPitch)
    {
      // Moves forward along the heading first; dividing by NmInFeet turns the feet offset into the
      // unit FindPointAtDistanceFrom uses, as the 0.02 step in front of the user does.
      GeoLocation p = GeoCalc.FindPointAtDistanceFrom(objectLoc, heading, shiftZ / Definitions.NmInFeet);
      // Then moves sideways to the right; for heading 270, (270 + 90) % 360 gives 0, so a positive
      // shiftX moves the point toward 0 degrees.
      p = GeoCalc.FindPointAtDistanceFrom(p, (heading + 90) % 360, shiftX / Definitions.NmInFeet);
      SIMCONNECT_DATA_INITPOSITION pos = new SIMCONNECT_DATA_INITPOSITION();
      pos.Latitude = p.Latitude;
      pos.Longitude = p.Longitude;
      // Height above the stored ground level, not above the user: ground at 500 feet with shiftY
      // 3.5 gives 503.5.
      pos.Altitude = objectLoc.Altitude + shiftY;
      pos.Heading = heading;
      pos.Pitch = shiftPitch;
      pos.Bank = 0;
      // Not on the ground, so the simulator keeps the computed altitude instead of putting the
      // rotor on the terrain.
      pos.OnGround = 0;
      pos.Airspeed = 0;
      return pos;
    }
      
    #endregion methods
    /// <summary>
    /// Shared by all four boxes; the null check skips the calls made while the constructor loads
    /// values and after closing.
    /// </summary>
    private void nud_ValueChanged(object sender, EventArgs e)
    {
      if (simconnect != null)
        RepositionRotor();
    }
  }
}
