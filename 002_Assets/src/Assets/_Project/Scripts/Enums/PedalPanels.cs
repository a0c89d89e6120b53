using UnityEngine;

/// <summary>
/// Pedal panel pages: showroom, calibration, pedal maps and debug.
/// </summary>
public enum PedalPanels{
    SHOWROOM,
    CALIBRATION,
    PEDAL_MAPS,
    DEBUG,
}
