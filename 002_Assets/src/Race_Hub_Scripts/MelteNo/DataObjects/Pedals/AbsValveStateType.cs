namespace Race_Hub_Scripts.MelteNo.DataObjects.Pedals
{
	/// <summary>
	/// State of a valve of the ABS module, as a pedal set reports it.
	/// </summary>
	public enum AbsValveStateType : byte
	{
		Closed = 0,
		Open = 1
	}
}
