namespace Race_Hub_Scripts.Services.SimData
{
    /// <summary>What of a lap a game has confirmed when it is added: its time, its final sector, both, or nothing yet.</summary>
    public enum Confirmed
    {
        Unconfirmed,
        LapTimeConfirmed,
        FinalSectorConfirmed,
        LapAndFinalSectorConfirmed,
    }
}
