namespace Mediators.Handlers.Shifter
{
    /// <summary>
    /// Gear of the shifter, the index of its pressed button (-1: none)
    /// </summary>
    public enum ShifterGearLevels
    {
    }
}
