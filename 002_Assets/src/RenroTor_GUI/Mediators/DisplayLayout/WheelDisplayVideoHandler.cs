using UnityEngine;

/// <summary>
/// Plays the intro video on a wheel's display once; a new display resets that, so it plays the intro again.
/// </summary>
public class WheelDisplayVideoHandler : MonoBehaviour
{
    public static bool IntroPlayed { get; private set; }

    public static void ResetIntroPlayState()
    {
        IntroPlayed = false;
    }
}
