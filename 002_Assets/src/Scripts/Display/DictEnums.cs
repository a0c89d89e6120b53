namespace Display
{
    /// <summary>
    /// Which dictionary of the game data a value is read from: the standard values, or a driver's delta times.
    /// </summary>
    public enum DictEnums
    {
        DEFAULT,
        DRIVERDELTADICT,
    }
}
