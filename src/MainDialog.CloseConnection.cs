using Microsoft.FlightSimulator.SimConnect;
using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;

namespace BellaRia
{
	public partial class MainDialog : Form
	{
        private void closeConnection()
		{
			// Cleared before the try, so the flag is false even if the teardown below throws.
			SimConnectActive = false;
			try
			{
				pictureBox1.Image = BellaRia.Properties.Resources.arkearth_fix;
				if (simconnect != null)
				{
					// Period NEVER cancels the recurring request registered under this request ID.
					if (simconnect != null) { simconnect.RequestDataOnSimObject(DATA_REQUESTS.ONE_SECOND_LOOP, DEFINITIONS.AC_POSITIONSTRUCT, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0u, 0u, 0u); }
					if (simconnect != null) { simconnect.RequestDataOnSimObject(DATA_REQUESTS.USER_DATA_LOOP, DEFINITIONS.AC_POSITIONSTRUCT, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0u, 0u, 0u); }

					// Cancel the subscription to catch the Client Data
					if (simconnect != null) { simconnect.RequestClientData(CLIENT_DATA_ID.KEY_EVENTS, DATA_REQUESTS.REQUEST_CLIENT_KEY_EVENTS, DEFINITIONS.CLIENT_KEY_EVENTS, SIMCONNECT_CLIENT_DATA_PERIOD.NEVER, SIMCONNECT_CLIENT_DATA_REQUEST_FLAG.CHANGED, 0u, 0u, 0u); }

					if (simconnect != null) { simconnect.RequestDataOnSimObject(DATA_REQUESTS.GE_ONE_SECOND_LOOP, DEFINITIONS.AC_DATA, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.NEVER, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0u, 0u, 0u); }
					if (aiHandler != null)
					{
						aiHandler.RemoveAllAi();
					}
					simconnect.Dispose();
					simconnect = null;
				}
				// Runs even when there was no simulator connection.
				if (myOnlineClient != null)
				{
					myOnlineClient.Close();
				}
			}
			catch (Exception)
			{
				// A failure above, such as a cancel refused by a simulator that has quit, still
				// disposes the connection. The callers have asked the online client to stop, and
				// it closes its window when its loop ends.
				try
				{
					if (simconnect != null) { simconnect.Dispose(); }
				}
				catch (Exception)
				{
				}
				simconnect = null;
			}
		}
	}
}
