using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.Services.Analog
{
	/// <summary>
	/// Analog values of one pin as a pedal set, handbrake or shifter reports them.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct PedalAnalogValues
	{
		public ushort raw;
		public ushort filtered;
		public ushort calibrated;
		public ushort linear;
		public ushort mapped;
		public ushort deadzone;
		public ushort sensorMin;
		public ushort sensorMax;
	}
}
