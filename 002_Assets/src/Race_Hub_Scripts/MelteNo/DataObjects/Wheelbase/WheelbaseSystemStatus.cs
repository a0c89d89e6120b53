namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// State of a wheelbase.
	/// </summary>
	public enum WheelbaseSystemStatus
	{
		operational = 0,
		test_mode = 1,
		fault = 2,
		initializing = 3
	}
}
