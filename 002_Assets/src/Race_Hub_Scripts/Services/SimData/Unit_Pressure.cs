namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>Unit of pressure values.</summary>
    public enum Unit_Pressure
    {
        Unknown,
        Bar,
        PSI,
        kPa,
    }
}
