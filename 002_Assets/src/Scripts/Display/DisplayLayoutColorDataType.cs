namespace Display
{
    //The game data type a color element is driven by
    public enum DisplayLayoutColorDataType
    {
        Bool,
        Float,
        String,
        BackendControl,
    }
}
