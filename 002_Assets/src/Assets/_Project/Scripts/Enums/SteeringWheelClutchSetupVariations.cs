using UnityEngine;

/// <summary>
/// Which clutch paddles are set up: none, both, right or left.
/// </summary>
public enum SteeringWheelClutchSetupVariations{
    None,
    Both,
    Right,
    Left,
}
