using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.Services.DeviceCommunication;

namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
	/// <summary>
	/// Reply with the mechanical layout of a pedal set.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_GET_MECH_LAYOUT_COMMAND_TYPE
	{
		public DeviceCollection UsbCollection;
		public PedalSubFunctions UsbGroupCommand;
		public PedalMechLayout Layout;
	}
}
