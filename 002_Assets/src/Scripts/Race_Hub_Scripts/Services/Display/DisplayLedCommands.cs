namespace Race_Hub_Scripts.Services.Display
{
    //LED commands sent through a display to the LEDs of its wheel
    public enum DisplayLedCommands : byte
    {
        Set_LED_Colors = 0x01,
    }
}
