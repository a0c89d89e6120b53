namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>Where a car is in the pits.</summary>
    public enum PitState
    {
        None,
        FastLane,
        Box,
        Garage,
    }
}
