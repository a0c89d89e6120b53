// ACC broadcasting protocol (the SDK Kunos ships with Assetto Corsa Competizione), written from its readers in ACC
namespace ksBroadcastingNetwork.Structs
{
    public class BroadcastingEvent
    {
        /// <summary>
        /// Setters are internal, so only this assembly fills events; outside code reads them.
        /// </summary>
        public byte Type { get; internal set; }
        public string Msg { get; internal set; }
        public int TimeMs { get; internal set; }
        public int CarId { get; internal set; }
    }
}
