using System.Collections.Generic;

namespace BellaRia.UserAdjustment
{
    /// <summary>
    /// The user's own corrections (BellaRia_USER_DB.XML): per-airport tee corrections and
    /// per-aircraft-folder engine-effect offsets.
    /// </summary>
    public class UserAdjustmentsDB
    {
        /// <summary>Airport corrections.</summary>
        public List<AirportCorrection> apCorrections = new List<AirportCorrection>();
        /// <summary>Engine effect offsets.</summary>
        public List<EngineEffectAdjustment> acEngEffectAdjust = new List<EngineEffectAdjustment>();
    }

    /// <summary>
    /// A correction of the parking tee positions of an airport, in metres.
    /// </summary>
    public class AirportCorrection
    {
        /// <summary>Airport ICAO code.</summary>
        public string icao;
        /// <summary>Shift of the parking tees in metres.</summary>
        public double teeAdjustMeters;
    }

    /// <summary>
    /// The offset of the engine exhaust effects for the models of one aircraft folder
    /// (metres, aircraft axes: X right, Y up, Z forward).
    /// </summary>
    public class EngineEffectAdjustment
    {
        /// <summary>Aircraft folder the offsets apply to.</summary>
        public string aircraftFolder;
        /// <summary>Title of the model the offsets were made with.</summary>
        public string title;
        /// <summary>Sideways offset.</summary>
        public double shiftX;
        /// <summary>Vertical offset.</summary>
        public double shiftY;
        /// <summary>Forward offset.</summary>
        public double shiftZ;

        /// <summary>
        /// A copy of this adjustment.
        /// </summary>
        public EngineEffectAdjustment Clone()
        {
            return (EngineEffectAdjustment)MemberwiseClone();
        }
    }
}
