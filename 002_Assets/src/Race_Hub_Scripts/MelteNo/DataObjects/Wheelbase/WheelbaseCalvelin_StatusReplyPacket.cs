using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Status reply of a wheelbase about the maker's own hardware.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WheelbaseCalvelin_StatusReplyPacket
	{
		public byte reportID;
		public byte command;
	}
}
