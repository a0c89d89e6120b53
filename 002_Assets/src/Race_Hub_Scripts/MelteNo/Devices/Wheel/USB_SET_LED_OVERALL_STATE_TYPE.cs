/*
 * Packed four-byte LED command that hands a wheel's LEDs to its firmware or to the program.
 */
using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_SET_LED_OVERALL_STATE_TYPE
	{
		public byte UsbCollection;
		public byte UsbGroupCommand;
		public byte UsbLedCommand;
		public LED_OVERALL_STATE_TYPE UsbOverallState;
	}
}
