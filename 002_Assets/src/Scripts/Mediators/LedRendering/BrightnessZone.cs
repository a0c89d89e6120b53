namespace Mediators.LedRendering
{
    //The LED groups whose brightness is set on its own
    public enum BrightnessZone
    {
        IDLE_MODE,
        STEERINGWHEEL_BUTTONS,
        STEERINGWHEEL_SHIFTLIGHTS,
        STEERINGWHEEL_FLAGLIGHTS,
        WHEELBASE,
        PEDALS,
        HANDBRAKE,
        SHIFTER,
    }
}
