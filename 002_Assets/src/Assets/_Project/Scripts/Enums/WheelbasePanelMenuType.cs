using UnityEngine;

/// <summary>
/// Wheelbase panel menus, from CenterCalibration to Debug, numbered zero to five.
/// </summary>
public enum WheelbasePanelMenuType {
    CenterCalibration,
    Torque,
    LED,
    Safety,
    Notifications,
    Debug,
}
