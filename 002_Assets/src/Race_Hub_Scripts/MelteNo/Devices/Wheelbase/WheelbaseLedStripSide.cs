namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
	/// <summary>
	/// LED strips of a wheelbase.
	/// </summary>
	public enum WheelbaseLedStripSide
	{
		Top,
		Left,
		Right
	}
}
