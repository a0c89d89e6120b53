namespace Mediators.Handlers.Pedals
{
    /// <summary>
    /// Preset shapes of a pedal map.
    /// </summary>
    public enum PedalMapPreset
    {
        LINEAR,
        EXPONENTIAL,
        LOGARITHMIC
    }
}
