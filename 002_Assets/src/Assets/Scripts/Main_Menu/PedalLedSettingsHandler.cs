/*
 * Keeps a static flag for showing the LED page button and applies it to the single live instance.
 * Extra instances remove themselves.
 */
using UnityEngine;

public class PedalLedSettingsHandler : MonoBehaviour
{
    private static bool ledPageEnabled = true;
    public GameObject ledButton;
    private static PedalLedSettingsHandler _instance;
    void Awake()
    {
        // Destroying the component only leaves the duplicate's GameObject in place.
        if (this != _instance && _instance != null)
        {
            Destroy(this);
            return;
        }

        // Awake does not apply the flag, so a state set before this instance exists shows only
        // after the next SetButtonState call.
        _instance = this;
    }

    private void StateCheck()
    {
        ledButton.SetActive(ledPageEnabled);
    }

    public static void SetButtonState(bool state)
    {
        ledPageEnabled = state;
        if (_instance != null)
        {
            _instance.StateCheck();
        }
    }
}
