/*
 * Lays out the command that sets the mode of the rotary at RotaryIndex, as five bytes in field
 * order.
 */
using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_SET_ROTARY_STATE_TYPE
	{
		public byte UsbCollection;
		public byte UsbGroupCommand;
		public byte UsbButtonCommand;
		public byte RotaryIndex;
		public byte RotaryMode;
	}
}
