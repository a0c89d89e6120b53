using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Gamepad report of a wheel with the three-gamepad descriptor that carries the hat.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SteeringWheelGamepadHid3
	{
		public byte id;
		public uint buttons;
		public byte hats;
	}
}
