using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// First gamepad report of a wheel with the three-gamepad descriptor: buttons and clutch axes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SteeringWheelGamepadHid1
	{
		public byte id;
		public uint buttons;
		public ushort analogX;
		public ushort analogY;
	}
}
