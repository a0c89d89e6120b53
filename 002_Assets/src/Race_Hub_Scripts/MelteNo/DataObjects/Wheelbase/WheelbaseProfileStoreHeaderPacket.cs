using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Reply carrying the profile store header.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WheelbaseProfileStoreHeaderPacket
	{
		public byte reportID;
		public byte command;
		public WheelbaseProfileStoreHeader profileHeader;
	}
}
