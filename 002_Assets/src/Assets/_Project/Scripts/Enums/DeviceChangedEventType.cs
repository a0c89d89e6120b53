/*
 * Kinds of device change: a device was added or removed.
 */
using UnityEngine;

public enum DeviceChangedEventType{
    Added,
    Removed,
}
