using UnityEngine;

/// <summary>
/// Wheelbase error kinds; NONE is the only member.
/// </summary>
public enum WheelbaseErrorTypes {
    NONE,
}
