// ACC broadcasting protocol (the SDK Kunos ships with Assetto Corsa Competizione), written from its readers in ACC
namespace ksBroadcastingNetwork
{
    public enum CarLocationEnum : byte
    {
        /// <summary>
        /// Zero, so a default or unset CarLocationEnum value reads as NONE.
        /// </summary>
        NONE = 0,
        Track = 1,
        Pitlane = 2,
        PitEntry = 3,
        PitExit = 4
    }
}
