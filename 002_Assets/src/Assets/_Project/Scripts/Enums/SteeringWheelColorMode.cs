using UnityEngine;

/// <summary>
/// Which button color applies: unpressed or pressed.
/// </summary>
public enum SteeringWheelColorMode {
    Unpressed,
    Pressed,
}
