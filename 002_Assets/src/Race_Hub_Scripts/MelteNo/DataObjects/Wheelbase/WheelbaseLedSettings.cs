namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// What the LED strips of a wheelbase show.
	/// </summary>
	public enum WheelbaseLedSettings
	{
		Off,
		SolidColor,
		Rpm,
		Flags,
		Custom
	}
}
