namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>Colours that a value takes from its state.</summary>
    public enum DynamicColors
    {
        White,
        Green,
        Yellow,
        Orange,
        Red,
        Purple,
        Blue,
    }
}
