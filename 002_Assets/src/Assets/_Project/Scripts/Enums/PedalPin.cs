using UnityEngine;

/// <summary>
/// Pedal inputs: throttle, brake and clutch, numbered zero to two.
/// </summary>
public enum PedalPin{
    Throttle,
    Brake,
    Clutch
}
