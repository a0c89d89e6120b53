using UnityEngine;

/// <summary>
/// Horizontal pivot choice: center, left or right.
/// </summary>
public enum UIBuilderPivotX{
    Center,
    Left,
    Right
}
