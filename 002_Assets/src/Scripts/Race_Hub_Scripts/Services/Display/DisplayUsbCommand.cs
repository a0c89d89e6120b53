using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.Services.Display
{
    /// <summary>
    /// A command to a display: collection, command, get or set, and the value to set.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DisplayUsbCommand
    {
        public byte UsbCollection;
        public DisplayUsbCommandType UsbCommand;
        public byte SubCommand;
        public ushort Value;
    }
}
