using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// One part of a wheelbase profile as the wheelbase sends and takes it: part 0 holds the name (24 bytes) and the eight settings, parts 1 and 2 the byte store.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct WheelbaseProfileDataPacket
	{
		public byte reportID;
		public byte command;
		public ushort profileIndex;
		public byte part;
		public fixed byte data[56];
	}
}
