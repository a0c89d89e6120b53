using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// One entry of the wheelbase's list of devices on its CAN bus.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct CanDeviceInfoShort
	{
		public ushort pid;
	}
}
