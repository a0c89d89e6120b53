using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
	/// <summary>
	/// Header of a message of the CAN gateway of a wheelbase.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WheelbaseHiCanCommandPacket
	{
		public byte reportID;
		public byte command;
		public byte canCommand;
		public ushort pid;
		public byte dataSize;
	}
}
