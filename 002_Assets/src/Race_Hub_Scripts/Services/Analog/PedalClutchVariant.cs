namespace Race_Hub_Scripts.Services.Analog
{
	/// <summary>
	/// Mechanical variant of a clutch pedal.
	/// </summary>
	public enum PedalClutchVariant : byte
	{
		ClutchVariantUndefined = 0,
		ClutchVariantStandard = 1
	}
}
