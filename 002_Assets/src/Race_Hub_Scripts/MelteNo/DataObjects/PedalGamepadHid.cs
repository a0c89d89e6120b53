using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// Gamepad report of a pedal set: throttle, brake and clutch axes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct PedalGamepadHid
	{
		public byte id;
		public ushort x;
		public ushort y;
		public ushort z;
	}
}
