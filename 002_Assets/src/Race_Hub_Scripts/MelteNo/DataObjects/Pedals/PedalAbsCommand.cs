namespace Race_Hub_Scripts.MelteNo.DataObjects.Pedals
{
	/// <summary>
	/// Commands of the ABS module of a pedal set.
	/// </summary>
	public enum PedalAbsCommand
	{
		State = 0,
		Frequency = 1,
		DutyCycle = 2,
		Offset = 3,
		KalmanSettings = 4
	}
}
