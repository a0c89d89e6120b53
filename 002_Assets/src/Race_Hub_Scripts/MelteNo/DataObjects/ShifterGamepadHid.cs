using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// Gamepad report of a shifter: one button a gear.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct ShifterGamepadHid
	{
		public byte id;
		public uint buttons;
	}
}
