using UnityEngine;

/// <summary>
/// LED selector variants: left, center, right or off.
/// </summary>
public enum LEDSelectorVariantType {
    LEFT,
    CENTER,
    RIGHT,
    OFF
}
