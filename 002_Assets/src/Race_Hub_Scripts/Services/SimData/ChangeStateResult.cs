namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>Result of a request to change the data output (plugin or config) of a game.</summary>
    public enum ChangeStateResult
    {
        none,
        Success,
        AlreadySet,
        AccessDenied,
        SimIsRunning,
        NotUsingUDP,
        NotUsingPlugIn,
        PlugInNotFound,
        SourcePlugInNotFound,
        ConfigNotFound,
        ConfigFileError,
        MissingInstallPath,
        ManualSetup,
        UnknownError,
    }
}
