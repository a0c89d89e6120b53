using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
	/// <summary>
	/// Colour of a selection of LEDs (by index bits) on a selection of LED strips of a wheelbase.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WheelbaseLedLightData
	{
		public uint ledSelect;
		public byte ledStripSelect;
		public byte r;
		public byte g;
		public byte b;
	}
}
