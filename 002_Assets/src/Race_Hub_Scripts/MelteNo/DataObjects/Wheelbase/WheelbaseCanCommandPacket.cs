using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Command a wheelbase relays on its CAN bus, and its reply.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct WheelbaseCanCommandPacket
	{
		public WheelbaseReportIDs reportID;
		public WheelbaseUsbCommand command;
		public WheelbaseCanCommand canCommand;
		public WheelbaseCanPayload payload;
	}
}
