namespace Race_Hub_Scripts.MelteNo
{
	/// <summary>
	/// How the program reaches a device: HID through Win32 file handles, WinUSB, or through the CAN bus of a wheelbase.
	/// </summary>
	public enum SimDeviceUsbConnectionType
	{
		Win32,
		WinUsb,
		HiCan
	}
}
