using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// LED sequence command of a wheelbase with 16-bit colours.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WheelbaseSetLedSequencePacket16Bit
	{
		public byte reportID;
		public byte command;
		public byte value1;
		public WheelbaseLedLightSequence16Bit ledLightSequence;
	}
}
