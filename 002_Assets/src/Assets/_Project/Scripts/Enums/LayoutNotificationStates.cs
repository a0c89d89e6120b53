using UnityEngine;

/// <summary>
/// Notification phases from start through hold to end; NONE comes last, so a default value is
/// START.
/// </summary>
public enum LayoutNotificationStates{
    START,
    HOLD,
    HOLDSNAP,
    RESUME,
    END,
    ALTSTART,
    ALTEND,
    NONE,
}
