using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.Services.DeviceCommunication;

namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
	/// <summary>
	/// Automatic calibration state of a pedal set: each pedal, the time to the next save (ms) and the count of saves.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_GET_AUTOCAL_DATA_COMMAND_TYPE
	{
		public DeviceCollection UsbCollection;
		public PedalSubFunctions UsbGroupCommand;
		public PedalAutoCalData AutoCalDataThrottle;
		public PedalAutoCalData AutoCalDataBrake;
		public PedalAutoCalData AutoCalDataClutch;
		public uint SaveTimer;
		public ushort SaveCounter;
	}
}
