using UnityEngine;

/// <summary>
/// Touch gestures with fixed codes from zero to six, where zero means no gesture.
/// </summary>
public enum DisplayLayoutTouchGesture{
    None = 0,
    SwipeUp = 1,
    SwipeDown = 2,
    SwipeLeft = 3,
    SwipeRight = 4,
    press = 5,
    release = 6,
}
