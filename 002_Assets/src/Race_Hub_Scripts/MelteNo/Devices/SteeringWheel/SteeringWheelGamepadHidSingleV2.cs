using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Gamepad report of a wheel whose firmware reports 128 buttons.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SteeringWheelGamepadHidSingleV2
	{
		public byte id;
		public uint buttons;
		public uint buttons3;
		public uint buttons4;
		public ushort analogX;
		public ushort analogY;
		public byte hats;
		public uint buttons5;
	}
}
