using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Payload of a CAN command of a wheelbase (the first byte; 57 bytes follow it).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 58)]
	public struct WheelbaseCanPayload
	{
		public byte FixedElementField;
	}
}
