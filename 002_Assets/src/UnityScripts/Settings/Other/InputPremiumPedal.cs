/*
 * Keeps the latest throttle, brake and clutch values delivered by Input System action messages.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;

public class InputPremiumPedal : MonoBehaviour
{
    public float throttle;
    public float brake;
    public float clutch;

    public float lastInputTimeStamp;

    public void OnThrottle(InputValue value)
    {
        throttle = value.Get<float>();
        // Only throttle input refreshes the timestamp.
        lastInputTimeStamp = Time.realtimeSinceStartup;
    }
    
    public void OnBrake(InputValue value)
    {
        brake = value.Get<float>();
    }
    
    public void OnClutch(InputValue value)
    {
        clutch = value.Get<float>();
    }
}
