namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// HID report ids of a wheelbase.
	/// </summary>
	public enum WheelbaseReportIDs : byte
	{
		joystick = 1,
		outgoing = 2,
		incoming = 108,
		hid_button = 4,
		wheelbase_smp_read = 5
	}
}
