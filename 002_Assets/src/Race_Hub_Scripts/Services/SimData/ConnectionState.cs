namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>State of the connection to the running game.</summary>
    public enum ConnectionState
    {
        Off,
        Initializing,
        Connected,
        Paused,
        PortUnavailable,
        PortOutOfRange,
        UnknownError,
    }
}
