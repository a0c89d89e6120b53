/*
 * Packed button command that sets how one switch of a wheel acts: three header bytes, the switch
 * index, then its ButtonMode.
 */
using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_SET_SWITCH_BUTTON_STATE_TYPE
	{
		public byte UsbCollection;
		public byte UsbGroupCommand;
		public byte UsbButtonCommand;
		public byte SwitchIndex;
		public ButtonMode PushMode;
	}
}
