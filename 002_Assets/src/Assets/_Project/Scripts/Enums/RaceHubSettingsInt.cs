using UnityEngine;

/// <summary>
/// Keys for integer settings: the sync count and the selected display layout.
/// </summary>
public enum RaceHubSettingsInt{
    DeviceRenderingSyncCount,
    DisplayLayoutSelected,
}
