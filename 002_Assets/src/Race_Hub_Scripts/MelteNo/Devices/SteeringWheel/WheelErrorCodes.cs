namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Errors a wheel reports in its status.
	/// </summary>
	public enum WheelErrorCodes
	{
		None = 0,
		LedDriverFault = 1,
		DisplayFault = 2,
		InputFault = 3,
		PowerFault = 4
	}
}
