using UnityEngine;

/// <summary>
/// Keys for float settings; OspAudioVolume is the only one.
/// </summary>
public enum RaceHubSettingsFloat{
    OspAudioVolume,
}
