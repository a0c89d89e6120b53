using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.Services.Display
{
    /// <summary>
    /// Header of the LED colors sent through a display: the colors (red, green, blue a LED) of LedCount LEDs from
    /// StartIndex on follow it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_SET_LED_COMMAND_EXTERNAL_INDEXED_FOR_DISPLAY_TYPE
    {
        public byte UsbCollection;
        public byte UsbGroupCommand;
        public byte UsbLedCommand;
        public byte StartIndex;
        public byte LedCount;
    }
}
