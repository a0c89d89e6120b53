using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Input report of a wheelbase: its axis and buttons.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WheelbaseHidButtonReport
	{
		public ushort X;
		public uint buttons;
	}
}
