using UnityEngine;

/// <summary>
/// Vertical pivot choice: center, top or bottom.
/// </summary>
public enum UIBuilderPivotY{
    Center,
    Top,
    Bottom
}
