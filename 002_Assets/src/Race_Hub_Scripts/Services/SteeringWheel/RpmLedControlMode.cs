namespace Race_Hub_Scripts.Services.SteeringWheel
{
	/// <summary>
	/// What drives the RPM LEDs of a wheel.
	/// </summary>
	public enum RpmLedControlMode
	{
		None,
		Preset,
		FixedSpeed,
		IntelligentShiftingSystem,
		SimControl,
		ProfileOverride
	}
}
