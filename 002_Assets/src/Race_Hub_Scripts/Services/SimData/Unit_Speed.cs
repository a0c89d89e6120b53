namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>Unit of speed shown.</summary>
    public enum Unit_Speed
    {
        KPH,
        MPH,
    }
}
