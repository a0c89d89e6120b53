using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Settings or drive registers written to (or read from) a wheelbase: addresses and their values.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WheelbaseSetSettingsDataPacket
	{
		public byte reportID;
		public byte command;
		public byte value1;
		public byte value2;
		public FixedArray32<ushort> addrs;
		public FixedArray32<int> values;
	}
}
