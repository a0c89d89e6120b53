using UnityEngine;

/// <summary>
/// Keys for Vector4 settings; UserColor1 is the only one.
/// </summary>
public enum RaceHubSettingsVector4{
    UserColor1,
}
