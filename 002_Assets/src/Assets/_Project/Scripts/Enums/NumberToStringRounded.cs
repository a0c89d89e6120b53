using UnityEngine;

/// <summary>
/// Whether a number is rounded; a default value of zero is NOTROUNDED.
/// </summary>
public enum NumberToStringRounded{
    NOTROUNDED,
    ROUNDED,
}
