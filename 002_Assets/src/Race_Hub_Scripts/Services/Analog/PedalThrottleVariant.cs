namespace Race_Hub_Scripts.Services.Analog
{
	/// <summary>
	/// Mechanical variant of a throttle pedal.
	/// </summary>
	public enum PedalThrottleVariant : byte
	{
		ThrottleVariantUndefined = 0,
		ThrottleVariantStandard = 1
	}
}
