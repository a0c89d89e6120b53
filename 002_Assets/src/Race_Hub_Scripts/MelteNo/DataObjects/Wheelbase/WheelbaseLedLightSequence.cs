using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Part of an LED sequence of a wheelbase: 18 colours of 3 bytes; refreshLeds on the last part.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct WheelbaseLedLightSequence
	{
		public byte firstLedIndex;
		public byte ledCount;
		public byte refreshLeds;
		public fixed byte colors[54];
	}
}
