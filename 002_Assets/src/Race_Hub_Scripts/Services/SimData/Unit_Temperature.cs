namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>Unit of temperatures.</summary>
    public enum Unit_Temperature
    {
        Celsius,
    }
}
