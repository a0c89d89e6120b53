namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>What a time (CustomTimes) stands for, and how it is shown.</summary>
    public enum TimeType
    {
        other,
        None,
        isLap,
        isdelta,
        Lap,
        Sector,
        Delta,
        Difference,
        Realtime,
        TimeSpan,
        TimerDown,
        Seconds,
        Standard,
        NotValid,
        INVALID,
        NoLapData,
        NO_DATA,
    }
}
