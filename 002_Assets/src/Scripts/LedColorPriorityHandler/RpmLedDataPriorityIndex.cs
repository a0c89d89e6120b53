namespace Mediators.LedRendering
{
    //The color priorities of an RPM LED
    public enum RpmLedDataPriorityIndex
    {
        RpmNormActive,
        RpmNormBlink,
        PitLimiter,
    }
}
