// ACC broadcasting protocol (the SDK Kunos ships with Assetto Corsa Competizione), written from its readers in ACC
namespace ksBroadcastingNetwork
{
    public enum SessionPhase : byte
    {
        /// <summary>
        /// Zero, so the Phase of a new RealtimeUpdate reads as NONE until set.
        /// </summary>
        NONE = 0,
        Starting = 1,
        PreFormation = 2,
        FormationLap = 3,
        PreSession = 4,
        Session = 5,
        SessionOver = 6,
        PostSession = 7,
        ResultUI = 8
    }
}
