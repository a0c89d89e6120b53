namespace Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper
{
    /// <summary>Type of the value a game data handler gives to the UI.</summary>
    public enum GameDataType
    {
        Unknown,
        Bool,
        Int,
        Float,
        Double,
        String,
        Time,
        CustomInt,
        CustomDouble,
    }
}
