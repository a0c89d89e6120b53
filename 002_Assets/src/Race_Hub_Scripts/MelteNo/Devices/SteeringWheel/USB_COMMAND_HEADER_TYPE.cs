using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Command of a collection and group with its data, 64 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct USB_COMMAND_HEADER_TYPE
	{
		public byte UsbCollection;
		public byte UsbGroupCommand;
		public fixed byte Data[62];
	}
}
