namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// How a device enumerates: as a HID interface (hid#vid_...) or, on older firmware, as a USB device (usb#vid_...).
	/// </summary>
	public enum UsbRevisionType
	{
		USB2_0,
		USB2_0_Old
	}
}
