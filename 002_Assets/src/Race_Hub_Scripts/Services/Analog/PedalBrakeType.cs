namespace Race_Hub_Scripts.Services.Analog
{
	/// <summary>
	/// Brake sensing of a pedal set.
	/// </summary>
	public enum PedalBrakeType : byte
	{
		BrakeTypeUndefined = 0,
		BrakeTypeLoadCell = 1,
		BrakeTypeHydraulic = 2
	}
}
