namespace Race_Hub_Scripts.MelteNo.Devices.Display
{
	/// <summary>
	/// Panel of a display.
	/// </summary>
	public enum DisplayTypeType
	{
		Factory = 0,
		Wave35_DPTM = 1
	}
}
