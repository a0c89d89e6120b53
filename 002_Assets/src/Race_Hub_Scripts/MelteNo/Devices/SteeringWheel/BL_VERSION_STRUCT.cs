using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Bootloader version as a wheel reports it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct BL_VERSION_STRUCT
	{
		public byte MAJOR;
		public byte MINOR;
	}
}
