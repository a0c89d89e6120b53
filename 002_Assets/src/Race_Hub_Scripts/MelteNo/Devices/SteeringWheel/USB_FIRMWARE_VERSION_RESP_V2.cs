using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Reply to the firmware version command of newer firmware, after the report id.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_FIRMWARE_VERSION_RESP_V2
	{
		public byte UsbGroupCommand;
		public FW_VERSION_STRUCT_UINT FirmwareVersion;
		public FW_VERSION_STRUCT_UINT BootloaderVersion;
	}
}
