using UnityEngine;

/// <summary>
/// Holds the minimum and maximum anchor coordinates on X and Y as floats.
/// </summary>
public struct UIBuilderAnchor{
    public float minX;
    public float minY;
    public float maxX;
    public float maxY;
}
