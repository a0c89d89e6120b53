namespace Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds
{
	/// <summary>
	/// What the LEDs of a shifter show on their own: the gear in the H pattern or in sequential mode.
	/// </summary>
	public enum ShifterProgrammedLedEffect
	{
		None,
		ShifterHPattern,
		ShifterSequential
	}
}
