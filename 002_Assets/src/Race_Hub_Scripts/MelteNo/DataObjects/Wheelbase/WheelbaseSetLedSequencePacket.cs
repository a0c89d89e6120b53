using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// LED sequence command of a wheelbase.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WheelbaseSetLedSequencePacket
	{
		public byte reportID;
		public byte command;
		public byte value1;
		public WheelbaseLedLightSequence ledLightSequence;
	}
}
