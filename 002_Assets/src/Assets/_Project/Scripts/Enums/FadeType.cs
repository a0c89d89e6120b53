using UnityEngine;

/// <summary>
/// Direction of a fade: in or out.
/// </summary>
public enum FadeType{
    FadeIn,
    FadeOut,
}
