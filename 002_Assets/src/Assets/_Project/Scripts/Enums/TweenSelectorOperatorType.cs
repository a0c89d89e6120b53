using UnityEngine;

/// <summary>
/// Tween kinds: position, rotation, scale, rect-to-rect, fade or none.
/// </summary>
public enum TweenSelectorOperatorType{
    NONE,
    POSITIONOFFSET,
    POSITIONTARGET,
    ROTATION,
    SCALE,
    RECT2RECT,
    FADE,
}
