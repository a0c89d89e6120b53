namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>Result of setting a UDP port or forwarding address.</summary>
    public enum PortResult
    {
        Success,
        AlreadySet,
        AccessDenied,
        SimIsRunning,
        NotUsingUDP,
        OutOfRange,
        UsedForForwarding,
        UsedForReceiving,
        InvalidIP,
        InvalidFormat,
        UnknownError,
    }
}
