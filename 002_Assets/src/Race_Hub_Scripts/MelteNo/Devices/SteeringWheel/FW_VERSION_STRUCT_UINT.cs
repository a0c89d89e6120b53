using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Firmware version as newer firmware reports it; the top bit of BUILD marks a debug build.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct FW_VERSION_STRUCT_UINT
	{
		public uint MAJOR;
		public uint MINOR;
		public uint BUILD;
	}
}
