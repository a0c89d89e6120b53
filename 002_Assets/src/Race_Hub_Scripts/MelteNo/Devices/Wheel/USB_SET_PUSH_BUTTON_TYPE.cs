/*
 * Lays out the command that sets the push mode of one button, chosen by ButtonIndex. The fields
 * sit in this order with no padding.
 */
using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_SET_PUSH_BUTTON_TYPE
	{
		public byte UsbCollection;
		public byte UsbGroupCommand;
		public byte UsbButtonCommand;
		public byte ButtonIndex;
		public ButtonMode PushMode;
	}
}
