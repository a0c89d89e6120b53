using UnityEngine;

/// <summary>
/// Vertical anchor choice: center, top, bottom or stretch.
/// </summary>
public enum UIBuilderAnchorY{
    Center,
    Top,
    Bottom,
    Stretch
}
