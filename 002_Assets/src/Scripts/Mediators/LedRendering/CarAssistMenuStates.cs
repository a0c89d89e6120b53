namespace Mediators.LedRendering
{
    //Keys of the LED profile's car assist and flag menu settings
    public enum CarAssistMenuStates
    {
        FLAGLEDMODEALL,
    }
}
