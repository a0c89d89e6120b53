using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Reply to the firmware version command of a wheel with a display: wheel, bootloader and display versions.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_FIRMWARE_VERSION_RESPONSE_EXTENDED
	{
		public byte UsbGroupCommand;
		public FW_VERSION_STRUCT_UINT FirmwareVersion;
		public FW_VERSION_STRUCT_UINT BootloaderVersion;
		public FW_VERSION_STRUCT_UINT DisplayFirmwareVersion;
	}
}
