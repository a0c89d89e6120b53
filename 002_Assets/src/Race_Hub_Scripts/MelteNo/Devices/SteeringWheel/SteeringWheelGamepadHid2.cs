using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Buttons-only gamepad report of a wheel with the three-gamepad descriptor.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SteeringWheelGamepadHid2
	{
		public byte id;
		public uint buttons;
	}
}
