using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	/// <summary>
	/// Command report of the devices on pedal electronics (pedals, handbrake, shifter): report id (collection),
	/// command group, sub command and the command's data, 64 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct UsbCommandPacketHid
	{
		public byte id;
		public byte usbCommand;
		public byte subCommand;
		public UsbCommandPacketHidData data;
	}
}
