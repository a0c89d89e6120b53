namespace Mediators.SteeringWheel
{
    /// <summary>
    /// Who drives the shift lights of a wheel: the program's own rule set, or SimHub.
    /// </summary>
    public enum ShiftLightDropdownSettings
    {
        RACEHUB,
        SIMHUB
    }
}
