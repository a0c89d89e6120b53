namespace Mediators.Handbrake
{
    /// <summary>
    /// Keys of the handbrake's LED settings kept in the LED profile (whether the LEDs show the handbrake input).
    /// </summary>
    public enum handbrakeLEDStates
    {
        HANDBRAKEINPUT
    }
}
