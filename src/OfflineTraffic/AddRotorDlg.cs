using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.FlightSimulator.SimConnect;

namespace BellaRia.OfflineTraffic
{
  public partial class AddRotorDlg : Form
  {
    /// <summary>
    /// Private window message that SimConnect posts to this form's handle; DefWndProc must handle
    /// the same value.
    /// </summary>
    const int WM_USER_SIMCONNECT = 0x0453;

    enum DATA_REQUESTS
    {
      GET_USER_POS,
      CREATE_SIMOBJECT,
      CREATE_ROTOR,
      REMOVE_OBJECT
    };

    enum DEFINITIONS
    {
      USER_POSITION
    };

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
    /// Pack = 1 with sequential layout keeps the five doubles back to back, matching the FLOAT64
    /// fields of the USER_POSITION definition.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct positionStruct
    {
      public double latitude;
      public double longitude;
      public double altAgl;
      public double heading;
      public double staticCgToGround;
    };

    SimConnect simconnect = null;

    private OfflineModel toEdit;
    Definitions profile = Definitions.Instance;
    private UInt32 toEditObjectId;
    private UInt32 rotorObjectId;
    private double objectHeading;

    public AddRotorDlg (OfflineModel aic)
    {
      InitializeComponent();
      // load settings
      this.toEdit = aic;
      // Setting Value here raises nud_ValueChanged, but simconnect is still null so nothing is
      // repositioned.
      nudUD.Value = Convert.ToDecimal(aic.shiftY);
      nudFB.Value = Convert.ToDecimal(aic.shiftZ);
      nudLR.Value = Convert.ToDecimal(aic.shiftX);
      nudPitch.Value = Convert.ToDecimal(aic.shiftPitch);

      Load    += AddRotorDlg_Load;
      FormClosing += AddRotorDlg_FormClosing;
    }

    private void AddRotorDlg_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (simconnect != null)
      {
        try 
        {
          // The rotor is removed before the object it sits on; errors are swallowed so the form
          // can still close when the simulator is gone.
          simconnect.AIRemoveObject(rotorObjectId, DATA_REQUESTS.REMOVE_OBJECT);
          simconnect.AIRemoveObject(toEditObjectId, DATA_REQUESTS.REMOVE_OBJECT); 
          simconnect.Dispose();
        } catch { }
        // Cleared even after a failure, so the nud handlers stop calling into a dead connection.
        simconnect = null;
      }
    }

    private void AddRotorDlg_Load (object sender, EventArgs e)
    {
      try
      {
        // The connection needs the window handle, so it is opened in Load rather than in the
        // constructor; any failure leaves the dialog working without the simulator.
        simconnect = new SimConnect("LLTXAddRotor", Handle, WM_USER_SIMCONNECT, null, 0);
        if (simconnect != null)
        {
          initDataRequest ();
          simconnect.RequestDataOnSimObject (DATA_REQUESTS.GET_USER_POS,
                                             DEFINITIONS.USER_POSITION,
                                             SimConnect.SIMCONNECT_OBJECT_ID_USER,
                                             SIMCONNECT_PERIOD.ONCE, 0, 0, 0, 0);
        }
      }
      catch { }
    }

    /// <summary>
    /// Every SimConnect event handler runs from ReceiveMessage here on the UI thread; any exception
    /// closes the dialog.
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
        simconnect.RegisterDataDefineStruct<positionStruct>(DEFINITIONS.USER_POSITION);
        simconnect.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(simconnect_OnRecvSimobjectData);
      }
      catch { }
    }

    private void Simconnect_OnRecvAssignedObjectId(SimConnect sender, SIMCONNECT_RECV_ASSIGNED_OBJECT_ID data)
    {
      // Request IDs tell the two creations apart, so each creation must pass its own DATA_REQUESTS
      // value to get its object ID stored in the right field.
      switch ((DATA_REQUESTS)data.dwRequestID)
      {
      case DATA_REQUESTS.CREATE_SIMOBJECT:
        toEditObjectId = data.dwObjectID;
        // Only position and attitude are frozen here; the altitude freeze event is mapped but
        // never sent.
        simconnect.TransmitClientEvent(data.dwObjectID, EVENTS.FREEZE_LATITUDE_LONGITUDE_TOGGLE, 1,
                          NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        simconnect.TransmitClientEvent(data.dwObjectID, EVENTS.FREEZE_ATTITUDE_TOGGLE, 1,
                          NOTIFICATION_GROUPS.GROUP_FREEZE, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
        // The rotor is attached only once the edited object's ID has arrived, because its
        // placement depends on that object.
        AttachRotor();
        break;

      case DATA_REQUESTS.CREATE_ROTOR:
          rotorObjectId = data.dwObjectID;
          break;
      }
    }

    private void simconnect_OnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
    {
      DATA_REQUESTS request = (DATA_REQUESTS)data.dwRequestID;
      switch (request)
      {
      case DATA_REQUESTS.GET_USER_POS: 
        // data.dwData[0] is only a positionStruct because USER_POSITION registers that struct and
        // its five fields are added in the same order and as FLOAT64; adding, removing or
        // reordering a field in either place misreads the data.
        positionStruct pointAcft = (positionStruct)data.dwData[0];

        // get pos in front of aircraft
        GeoLocation pointFront = GeoCalc.FindPointAtDistanceFrom(
                                 new GeoLocation (pointAcft.latitude, pointAcft.longitude),
                                 GeoCalc.RadiansToDegrees (pointAcft.heading), 0.02);
        SIMCONNECT_DATA_INITPOSITION position = new SIMCONNECT_DATA_INITPOSITION();
        position.Altitude = 1000;
        position.Latitude = pointFront.Latitude;
        position.Longitude = pointFront.Longitude; 
        position.Pitch = 0;
        position.Bank = 0;
        // The object faces 90 degrees to the right of the user's heading; for example, a true
        // heading of 0 rad gives an object heading of 90 degrees.
        objectHeading = GeoCalc.RadiansToDegrees (pointAcft.heading + Math.PI / 2); 
        position.Heading = objectHeading;
        position.OnGround = 1;
        position.Airspeed = 0;
        break;
      }
    }

    private void simconnect_OnRecvOpen (SimConnect sender, SIMCONNECT_RECV data)
    {
    }

    void simconnect_OnRecvQuit (SimConnect sender, SIMCONNECT_RECV data)
    {
      Close();
    }

    #region events

    /// <summary>
    /// Only Apply writes back to the model; Cancel and closing the window leave it unchanged.
    /// </summary>
    private void bApply_Click(object sender, EventArgs e)
    {
      toEdit.shiftY = Convert.ToDouble(nudUD.Value);
      toEdit.shiftZ = Convert.ToDouble(nudFB.Value);
      toEdit.shiftX = Convert.ToDouble(nudLR.Value);
      toEdit.shiftPitch = Convert.ToDouble(nudPitch.Value);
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
    private void AttachRotor()
    {
      if (simconnect == null)
        return;
    }

    private void RepositionRotor()
    {
      // An ID of 0 means the object has not been assigned yet, so nothing can be moved.
      if (toEditObjectId == 0 || rotorObjectId == 0) 
        return;
    }
      
    #endregion methods
    private void nud_ValueChanged(object sender, EventArgs e)
    {
      if (simconnect != null)
        RepositionRotor();
    }
  }
}
