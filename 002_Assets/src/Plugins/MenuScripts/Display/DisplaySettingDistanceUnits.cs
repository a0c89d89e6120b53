namespace Display.Profile
{
    //Unit shown on the display, chosen by index in the display settings dropdown
    public enum DisplaySettingDistanceUnits
    {
        Kilometers,
        Miles,
    }
}
