using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	/// <summary>
	/// LED command; for Led_Sequence, Data[0] holds (first LED index &lt;&lt; 1) | last-message bit and the colours follow.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public unsafe struct USB_SET_LED_COMMAND_TYPE
	{
		public byte UsbCollection;
		public byte UsbGroupCommand;
		public byte UsbLedCommand;
		public fixed byte Data[61];
	}
}
