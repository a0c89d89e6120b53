using UnityEngine;

/// <summary>
/// Sensor kinds: hall, pressure or potentiometer.
/// </summary>
public enum SensorType {
    Hall,
    Pressure,
    Potentiometer,
}
