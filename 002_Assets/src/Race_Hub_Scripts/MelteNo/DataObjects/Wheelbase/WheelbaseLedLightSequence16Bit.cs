using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Part of an LED sequence of a wheelbase in RGB555: 27 colours; refreshLeds on the last part.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct WheelbaseLedLightSequence16Bit
	{
		public byte firstLedIndex;
		public byte ledCount;
		public byte refreshLeds;
		public fixed ushort colors[27];
	}
}
