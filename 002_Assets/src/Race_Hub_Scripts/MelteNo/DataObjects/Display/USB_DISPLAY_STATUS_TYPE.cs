using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Display
{
	/// <summary>
	/// Status reply of a display, after the report id.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_DISPLAY_STATUS_TYPE
	{
		public byte UsbGroupCommand;
		public byte TouchStatus;
		public ushort TouchX;
		public ushort TouchY;
	}
}
