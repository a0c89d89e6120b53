using UnityEngine;

/// <summary>
/// Layout group kind: horizontal, vertical, grid or none.
/// </summary>
public enum UIBuilderLayoutGroup{
    Horizontal,
    Vertical,
    Grid,
    None
}
