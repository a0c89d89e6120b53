using System.Runtime.InteropServices;

namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	/// <summary>
	/// Rainbow effect a wheel runs on its LEDs in standalone mode: brightness, hue range and speed.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct USB_SET_LED_RAINBOW_SETTINGS_TYPE
	{
		public byte UsbCollection;
		public byte UsbGroupCommand;
		public byte UsbLedCommand;
		public byte hsvValue;
		public ushort HueStart;
		public ushort HueStop;
		public short Speed;
	}
}
