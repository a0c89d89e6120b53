using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Gamepad report of a wheel with the one-gamepad descriptor: 96 buttons, two clutch axes, a hat.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SteeringWheelGamepadHidSingle
	{
		public byte id;
		public uint buttons;
		public uint buttons3;
		public uint buttons4;
		public ushort analogX;
		public ushort analogY;
		public byte hats;
	}
}
