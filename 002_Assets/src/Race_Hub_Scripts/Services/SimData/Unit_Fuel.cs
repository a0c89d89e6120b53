namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>Unit of the fuel values a game sends.</summary>
    public enum Unit_Fuel
    {
        Unknown,
        Liters,
        Gallons,
        Kilo,
    }
}
