/*
 * Packed button command for one analog unit of a wheel: three header bytes, the unit index, its
 * connection flag, its PaddleMode and a bite point byte.
 */
using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_SET_UNIT_STATE_TYPE
	{
		public byte UsbCollection;
		public byte UsbGroupCommand;
		public byte UsbButtonCommand;
		public byte UsbUnitIndex;
		public ANALOG_CONNECTION Connection;
		public PaddleMode Mode;
		public byte Bitepoint;
	}
}
