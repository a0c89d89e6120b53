/*
 * Inspector-editable temperature thresholds for tires and brakes, three levels each, that
 * WheelInfoElement reads from the current display profile to color its readouts.
 */
using System;
using UnityEngine;

[Serializable]
public class WheelInfoElementData {
  [SerializeField]
  public float wheelTempNormal = 85.0f;

  [SerializeField]
  public float wheelTempWarning = 100.0f;
  
  [SerializeField]
  public float wheelTempCritical = 120.0f;

  [SerializeField]
  public float brakeTempNormal = 750.0f;
  
  [SerializeField]
  public float brakeTempWarning = 900.0f;

  [SerializeField]
  public float brakeTempCritical = 1000.0f;
}
