// ACC broadcasting protocol (the SDK Kunos ships with Assetto Corsa Competizione), written from its readers in ACC
namespace ksBroadcastingNetwork.Structs
{
    /// <summary>
    /// Setters are internal, so values come only from within this assembly.
    /// </summary>
    public class TrackData
    {
        public string TrackName { get; internal set; }
        public int TrackId { get; internal set; }
        public int TrackMeters { get; internal set; }
    }
}
