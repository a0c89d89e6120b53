using UnityEngine;

/// <summary>
/// Safety slider kinds numbered one to three, so zero names no member.
/// </summary>
public enum SafetySliderSetting {
    HandsOffSensitivity = 1,
    AutomaticCenteringStrength = 2,
    SafeMode = 3,
}
