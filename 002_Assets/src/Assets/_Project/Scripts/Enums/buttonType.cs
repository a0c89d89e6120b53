using UnityEngine;

/// <summary>
/// Button kinds: active or text.
/// </summary>
public enum buttonType{
    active,
    text
}
