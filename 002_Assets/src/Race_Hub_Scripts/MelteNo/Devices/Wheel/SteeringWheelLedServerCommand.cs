using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	/// <summary>
	/// LED server frame a wheelbase relays to a wheel on its CAN bus.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SteeringWheelLedServerCommand
	{
		public byte Id;
		public byte Command;
		public byte LedServerCommand;
		public SteeringWheelLedServerSequenceData ledData;
	}
}
