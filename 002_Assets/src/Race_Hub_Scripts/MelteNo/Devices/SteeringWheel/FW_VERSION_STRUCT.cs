using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Firmware version as a wheel reports it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FW_VERSION_STRUCT
	{
		public byte MAJOR;
		public byte MINOR;
		public ushort BUILD;
	}
}
