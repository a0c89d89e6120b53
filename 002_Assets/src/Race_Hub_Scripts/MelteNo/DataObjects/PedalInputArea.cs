namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// Areas of the calibration bar of a pedal: the travel and the deadzones at either end.
	/// </summary>
	public enum PedalInputArea
	{
		Primary,
		DeadzoneLow,
		DeadzoneHigh
	}
}
