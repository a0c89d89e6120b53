/*
 * Names the reasons a game's data output is in its state, numbered from zero in order; Max comes
 * last, so its value, 20, equals the number of reasons before it.
 */
namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>Why the data output of a game is in its state.</summary>
    public enum StateReason
    {
        Unknown,
        Enabled,
        Disabled,
        NoSetupNeeded,
        ManualSetup,
        DifferentlyConfigured,
        NotUsingUDP,
        NotUsingPlugin,
        PlugInNotFound,
        PlugInFolderNotFound,
        PlugInVersionOld,
        PlugInVersionNewer,
        PlugInVersionUnknown,
        SourcePlugInNotFound,
        SourcePlugInVersionUnknown,
        ConfigNotFound,
        ConfigFileError,
        MissingInstallPath,
        AccessDenied,
        UnknownError,
        Max,
    }
}
