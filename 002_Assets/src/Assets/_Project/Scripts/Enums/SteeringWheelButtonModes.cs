using UnityEngine;

/// <summary>
/// Button behavior: active while pressing, or constant.
/// </summary>
public enum SteeringWheelButtonModes {
    WhilePressing,
    Constant
}
