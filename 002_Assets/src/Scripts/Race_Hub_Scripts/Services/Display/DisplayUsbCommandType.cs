namespace Race_Hub_Scripts.Services.Display
{
    //The commands of a display's USB protocol (after the collection byte); the display answers with the same command
    public enum DisplayUsbCommandType : byte
    {
        USB_COMMAND_DISPLAY_GET_STATUS = 0x01,
        USB_COMMAND_DISPLAY_IMG_PART = 0x02,
        USB_COMMAND_DISPLAY_IMG_LAST = 0x03,
        USB_COMMAND_DISPLAY_IMGNEXT = 0x04,
        USB_COMMAND_DISPLAY_FRAME_SKIP_COUNT = 0x05,
        USB_COMMAND_DISPLAY_BRIGHTNESS = 0x06,
        USB_COMMAND_DISPLAY_BACKLIGHT = 0x07,
        USB_COMMAND_DISPLAY_TOUCH_INPUT = 0x08,
        USB_COMMAND_DISPLAY_SET_LED_INDEXED = 0x09,
    }
}
