using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	/// <summary>
	/// Status reply of a steering wheel, after the report id: who drives its LEDs and its LED timer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_STEERING_WHEEL_STATUS_TYPE
	{
		public byte UsbCollection;
		public byte UsbGroupCommand;
		public LED_OVERALL_STATE_TYPE LedOverallState;
		public byte GlobalLedTimerCount;
	}
}
