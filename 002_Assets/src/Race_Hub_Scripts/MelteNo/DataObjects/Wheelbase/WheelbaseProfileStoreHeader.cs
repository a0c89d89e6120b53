using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Header of the profile store of a wheelbase: the version of the profile layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WheelbaseProfileStoreHeader
	{
		public byte structversion_major;
		public byte structversion_minor;
		public ushort profileSize;
	}
}
