namespace Mediators.LedRendering
{
    //The effect the device LEDs play while no game runs (setting RaceHubSettingsEnum.LedIdleMode)
    public enum DeviceIdleModeEffect
    {
        Off,
        Random,
        NONE,
    }
}
