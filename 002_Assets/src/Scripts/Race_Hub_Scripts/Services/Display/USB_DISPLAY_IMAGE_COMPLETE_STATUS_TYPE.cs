using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.DataObjects.Display;

namespace Race_Hub_Scripts.Services.Display
{
    /// <summary>
    /// The display's answer to the last packet of an image: which of its buffers shows, how long since they swapped,
    /// and its status.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_DISPLAY_IMAGE_COMPLETE_STATUS_TYPE
    {
        public byte UsbGroupCommand;
        public uint TimeSinceBufferSwap;
        public byte BufferSelect;
        public USB_DISPLAY_STATUS_TYPE DisplayStatus;
    }
}
