namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// Calibration values of an analog pin of a pedal set or handbrake.
	/// </summary>
	public enum PedalCalibration
	{
		MinCalibration,
		MaxCalibration,
		InnerDeadzone,
		OuterDeadzone,
		SensorMin,
		SensorMax
	}
}
