using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.Services.DeviceCommunication;

namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
	/// <summary>
	/// Sets or reads one setting of an ABS valve of a pedal set; the reply has the same layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct PedalUSBAbsCommandPacket
	{
		public DeviceCollection UsbCollection;
		public PedalSubFunctions UsbGroupCommand;
		public PedalAbsCommand AbsCommand;
		public PedalAbsValve Valve;
		public byte Value;
	}
}
