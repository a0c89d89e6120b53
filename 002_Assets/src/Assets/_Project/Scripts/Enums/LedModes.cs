using UnityEngine;

/// <summary>
/// Three rainbow LED patterns, numbered zero to two in the order listed.
/// </summary>
public enum LedModes{
    SequentialRainbow,
    RadialRainbow,
    LenghtwiseRainbow,
}
