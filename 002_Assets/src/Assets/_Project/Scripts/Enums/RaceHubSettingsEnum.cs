using UnityEngine;

/// <summary>
/// Keys for enum-valued settings; LedIdleMode, at zero, is the only one.
/// </summary>
public enum RaceHubSettingsEnum{
    LedIdleMode,
}
