namespace Race_Hub_Scripts.Services.Analog
{
	/// <summary>
	/// LEDs fitted to a pedal set.
	/// </summary>
	public enum PedalLedLayoutType : byte
	{
		LedLayoutUndefined = 0,
		LedLayoutNone = 1,
		LedLayoutFull = 2
	}
}
