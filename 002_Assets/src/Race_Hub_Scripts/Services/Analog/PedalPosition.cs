namespace Race_Hub_Scripts.Services.Analog
{
	/// <summary>
	/// Place of a pedal in the pedal set, as its analog pin reports it.
	/// </summary>
	public enum PedalPosition : byte
	{
		Undefined = 0,
		Left = 1,
		Middle = 2,
		Right = 3
	}
}
