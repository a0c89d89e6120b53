using UnityEngine;

/// <summary>
/// Text styles: small, normal, large, and two heading levels.
/// </summary>
public enum TextType{
    Small,
    Normal,
    Large,
    H1,
    H2
}
