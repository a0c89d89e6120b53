namespace Race_Hub_Scripts.MelteNo.DataObjects.Pedals
{
	/// <summary>
	/// Valves of the ABS module of a pedal set.
	/// </summary>
	public enum PedalAbsValve
	{
		AbsValveIn = 0,
		AbsValveOut = 1
	}
}
