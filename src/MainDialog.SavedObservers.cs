using System;
using System.Collections.Generic;

using Microsoft.FlightSimulator.SimConnect;

using BellaRia.Database;
using BellaRia.RunwayCam;

namespace BellaRia
{
    /// <summary>
    /// Runway cameras: the observers saved in the profile, and the simulator position of an
    /// observer.
    /// </summary>
    public partial class MainDialog
    {
        /// <summary>
        /// On connecting to a simulator with observers: the saved observers are created again,
        /// aimed at the user aircraft.
        /// </summary>
        private void CreateSavedObservers()
        {
            this.observers.Clear();
            this.trackingObserver = null;
            foreach (Observer obs in profile.SavedObservers)
            {
                obs.targetId = SimConnect.SIMCONNECT_OBJECT_ID_USER;
                obs.attachedToId = 0;
                this.CreateObserver(obs);
            }
        }

        /// <summary>
        /// The observer's simulator position. ownLoc.Altitude is the height in feet above the
        /// airport the observer is named after (the name starts with its ICAO); the simulator
        /// takes metres above sea level.
        /// </summary>
        private SIMCONNECT_DATA_LATLONALT ObserverPosition(Observer obs)
        {
            double elevation = 0;
            string icao = obs.szName.Split(' ')[0];
            AirportInformation airport = profile.rwDB == null ? null : profile.rwDB.GetAirport(icao);
            if (airport != null)
            {
                elevation = airport.altitude;
            }
            SIMCONNECT_DATA_LATLONALT position = new SIMCONNECT_DATA_LATLONALT();
            position.Latitude = obs.ownLoc.Latitude;
            position.Longitude = obs.ownLoc.Longitude;
            position.Altitude = (elevation + obs.ownLoc.Altitude) * Definitions.FeetInMeters;
            return position;
        }
    }
}
