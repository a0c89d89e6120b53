using UnityEngine;

/// <summary>
/// Display notification categories: flag, car assist or lap result.
/// </summary>
public enum DisplayNotificationType{
    FLAG,
    CARASSIST,
    LAPRESULT,
}
