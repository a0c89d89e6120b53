/*
 * Packed 8-byte command: collection, group, button sub command, button index, then a 32-bit active
 * time.
 */
using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_ACTIVATE_VIRTUAL_BUTTON_TYPE
	{
		public byte UsbCollection;
		public byte UsbGroupCommand;
		public byte UsbButtonCommand;
		public byte ButtonIndex;
		public uint ActiveTimeMs;
	}
}
