namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>The race flags a game shows to the driver.</summary>
    public enum FIA_Flags
    {
        GreenFlag = 1,
        YellowFlag,
        DoubleYellow,
        BlueFlag,
        WhiteFlag,
        RedFlag,
        BlackFlag,
        ChequeredFlag,
        SafetyCar,
        VSC,
        NumberOfFlags,
        Max,
    }
}
