using UnityEngine;

/// <summary>
/// Radio button state; ON is zero, so it is the default value.
/// </summary>
public enum RadioButtonState{
    ON,
    OFF,
}
