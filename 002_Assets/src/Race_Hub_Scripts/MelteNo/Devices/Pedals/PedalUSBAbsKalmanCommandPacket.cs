using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.Services.DeviceCommunication;

namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
	/// <summary>
	/// Sets or reads the Kalman filter of the ABS module of a pedal set (measurement error and Q); the reply has the same layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct PedalUSBAbsKalmanCommandPacket
	{
		public DeviceCollection UsbCollection;
		public PedalSubFunctions UsbGroupCommand;
		public PedalAbsCommand AbsCommand;
		public uint MeasurementError;
		public float QValue;
	}
}
