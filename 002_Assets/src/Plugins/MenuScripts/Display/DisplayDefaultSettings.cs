namespace Display.Profile
{
    //The unit settings of the display profile
    public enum DisplayDefaultSettings
    {
        SPEED,
        FUEL,
        PRESSURE,
        TEMPERATURE,
        TIME,
    }
}
