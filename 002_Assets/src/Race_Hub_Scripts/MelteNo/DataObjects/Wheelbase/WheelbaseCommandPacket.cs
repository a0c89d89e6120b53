using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Command of the outgoing report of a wheelbase with up to two values.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WheelbaseCommandPacket
	{
		public byte reportID;
		public byte command;
		public ushort value;
		public ushort value2;
	}
}
