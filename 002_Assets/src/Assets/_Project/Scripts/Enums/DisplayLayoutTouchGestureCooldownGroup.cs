using UnityEngine;

/// <summary>
/// Cooldown groups for touch gestures: none, swipe, press or release.
/// </summary>
public enum DisplayLayoutTouchGestureCooldownGroup{
    None,
    Swipe,
    Press,
    Release,
}
