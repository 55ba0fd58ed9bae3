namespace BellaRia
{
    /// <summary>
    /// Argument of MainDialog's per-flight background worker: the client that completes the
    /// flight's details (GetFlightData) and the aircraft to be created.
    /// </summary>
    public class OnlineTypeWorkerObject
    {
        public OnlineClientSC onlineClient;
        public AiAircraft createAc;
    }
}
