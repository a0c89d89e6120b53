using UnityEngine;

/// <summary>
/// Where a radio button's label sits: left, right, or OFF.
/// </summary>
public enum RadioButtonTextPosition{
    LEFT,
    RIGHT,
    OFF,
}
