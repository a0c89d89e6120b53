namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>State of a game's data output (plugin or config).</summary>
    public enum is_enabled
    {
        Unknown,
        Enabled,
        Disabled,
        Disconnect,
        Info,
    }
}
