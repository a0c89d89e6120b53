namespace Race_Hub_Scripts.MelteNo.Devices.Shifter
{
	/// <summary>
	/// Calibration values of a sequential shifter.
	/// </summary>
	public enum ShifterCalibrationType
	{
		CalMin = 0,
		CalMax = 1,
		CalThresholdS = 2,
		CalThresholdH = 3,
		CalThresholdDebounceS = 4,
		CalThresholdDebounceH = 5
	}
}
