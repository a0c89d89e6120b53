/*
 * Generic 64-byte button command: three header bytes, then 61 data bytes, packed without padding.
 */
using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct USB_SET_BUTTON_COMMAND_TYPE
	{
		public byte UsbCollection;
		public byte UsbGroupCommand;
		public byte UsbButtonCommand;
		public fixed byte Data[61];
	}
}
