using Microsoft.FlightSimulator.SimConnect;

namespace BellaRia
{
    /// <summary>
    /// Engine exhaust effects of the AI aircraft.
    /// </summary>
    public partial class MainDialog
    {
        /// <summary>
        /// The answer to one GET_ENGINE_POS request of AiAircraft.AttachEngineEffects: creates the
        /// exhaust effect object behind that engine of the AI aircraft, shifted by the aircraft's
        /// stored adjustment; the CREATE_ENGINE_EFFECT reply adds its id to the aircraft's effects.
        /// </summary>
        private void PlaceEngineEffect(uint objectId, enginePositionStruct engine)
        {
            AiAircraft ac = aiHandler == null ? null : aiHandler.getAiAircraft(objectId);
            if (ac == null)
            {
                return;
            }
            CreateEngineEffectFiFo.Add(ac);
            simconnect.AICreateSimulatedObject(UserAdjustment.AdjustEngineEffect.EffectTitle,
                UserAdjustment.AdjustEngineEffect.EffectPosition(ac.currentLoc, engine.enginePos, ac.effectsAdjust),
                DATA_REQUESTS.CREATE_ENGINE_EFFECT);
        }
    }
}
