using UnityEngine;

/// <summary>
/// Payload kinds for a display notification: a bool or a string.
/// </summary>
public enum DisplayNotificationDataType{
    BOOL,
    STRING,
}
