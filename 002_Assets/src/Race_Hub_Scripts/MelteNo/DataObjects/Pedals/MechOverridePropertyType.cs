namespace Race_Hub_Scripts.MelteNo.DataObjects.Pedals
{
	/// <summary>
	/// Mechanical properties of a pedal set the user may override.
	/// </summary>
	public enum MechOverridePropertyType : byte
	{
		AbsCapableOverride,
		LedLayoutOverride,
		PedalBrakeTypeOverride,
		PedalBrakeVariantOverride
	}
}
