using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	/// <summary>
	/// Colours of up to 18 LEDs (3 bytes each) in one LED server frame.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct SteeringWheelLedServerSequenceData
	{
		public fixed byte Colors[54];
	}
}
