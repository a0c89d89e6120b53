namespace Display
{
    //Which of the game data dictionaries a value is read from: the current values, or the deltas between drivers
    public enum DictEnums
    {
        DEFAULT,
        DRIVERDELTADICT,
    }
}
