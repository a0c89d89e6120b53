using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Reply to the firmware version command, after the report id.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_FIRMWARE_VERSION_RESP
	{
		public byte UsbGroupCommand;
		public FW_VERSION_STRUCT Version;
		public BL_VERSION_STRUCT BootloaderVersion;
	}
}
