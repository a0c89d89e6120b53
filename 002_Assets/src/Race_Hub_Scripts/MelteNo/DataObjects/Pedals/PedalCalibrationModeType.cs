namespace Race_Hub_Scripts.MelteNo.DataObjects.Pedals
{
	/// <summary>
	/// How the pedal ranges are calibrated.
	/// </summary>
	public enum PedalCalibrationModeType
	{
		Manual = 0,
		Automatic = 1
	}
}
