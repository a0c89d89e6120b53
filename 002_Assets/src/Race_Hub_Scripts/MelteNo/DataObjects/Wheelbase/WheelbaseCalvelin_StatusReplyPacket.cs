using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Status reply of a wheelbase about the maker's own hardware and firmware: firmware and bootloader versions
	/// and the product serial number.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct WheelbaseCalvelin_StatusReplyPacket
	{
		public byte reportID;
		public byte command;
		public FW_VERSION_STRUCT_UINT firmwareVersion;
		public FW_VERSION_STRUCT_UINT bootloaderVersion;
		public fixed byte serialNumber[10];
	}
}
