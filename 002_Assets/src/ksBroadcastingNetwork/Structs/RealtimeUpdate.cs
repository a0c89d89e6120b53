// ACC broadcasting protocol (the SDK Kunos ships with Assetto Corsa Competizione), written from its readers in ACC
using System;

namespace ksBroadcastingNetwork.Structs
{
    /// <summary>
    /// A struct, so copies are independent, except that BestSessionLap is a class reference that
    /// copies share.
    /// </summary>
    public struct RealtimeUpdate
    {
        public int EventIndex { get; internal set; }
        public int SessionIndex { get; internal set; }
        public byte SessionType { get; internal set; }
        public SessionPhase Phase { get; internal set; }
        public TimeSpan SessionTime { get; internal set; }
        public TimeSpan SessionEndTime { get; internal set; }
        public int FocusedCarIndex { get; internal set; }
        public bool IsReplayPlaying { get; internal set; }
        public byte AmbientTemp { get; internal set; }
        public byte TrackTemp { get; internal set; }
        public LapInfo BestSessionLap { get; internal set; }
    }
}
