namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Report ids of the gamepad collections of a wheel with the three-gamepad descriptor.
	/// </summary>
	public enum SteeringWheelReportId : byte
	{
		GamepadCol1 = 1,
		GamepadCol2 = 3,
		GamepadCol3 = 4,
		GamepadCol4 = 5
	}
}
