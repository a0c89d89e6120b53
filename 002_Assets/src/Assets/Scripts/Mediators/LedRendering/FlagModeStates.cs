namespace Mediators.LedRendering
{
    //How the flag lights are driven: all LEDs show the flag, by priority, or by SimHub
    public enum FlagModeStates
    {
        AllLeds,
        Priority,
        SimHub,
    }
}
