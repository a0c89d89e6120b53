namespace Race_Hub_Scripts.Services.Analog
{
	/// <summary>
	/// Mechanical variant of a brake pedal.
	/// </summary>
	public enum PedalBrakeVariant : byte
	{
		BrakeVariantUndefined = 0,
		BrakeVariantLoadCell = 1,
		BrakeVariantHydraulic = 2
	}
}
