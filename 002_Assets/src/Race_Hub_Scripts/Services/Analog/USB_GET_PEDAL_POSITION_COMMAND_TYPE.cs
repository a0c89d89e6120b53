using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.Services.DeviceCommunication;

namespace Race_Hub_Scripts.Services.Analog
{
	/// <summary>
	/// Asks a pedal set where one pedal sits (its first three bytes); the reply adds the position.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_GET_PEDAL_POSITION_COMMAND_TYPE
	{
		public DeviceCollection UsbCollection;
		public PedalSubFunctions UsbGroupCommand;
		public byte AnalogIndex;
		public PedalPosition PedalPosition;
	}
}
