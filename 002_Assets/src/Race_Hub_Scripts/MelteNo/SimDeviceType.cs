namespace Race_Hub_Scripts.MelteNo
{
	/// <summary>
	/// Kind of sim-racing device.
	/// </summary>
	public enum SimDeviceType
	{
		None,
		SteeringWheel,
		Wheelbase,
		Pedal,
		Handbrake,
		GearShifter,
		ButtonBox,
		Display,
		RaceLCD,
		MotionRig
	}
}
