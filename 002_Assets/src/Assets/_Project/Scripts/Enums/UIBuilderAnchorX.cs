using UnityEngine;

/// <summary>
/// Horizontal anchor choice: center, left, right or stretch.
/// </summary>
public enum UIBuilderAnchorX{
    Center,
    Left,
    Right,
    Stretch
}
