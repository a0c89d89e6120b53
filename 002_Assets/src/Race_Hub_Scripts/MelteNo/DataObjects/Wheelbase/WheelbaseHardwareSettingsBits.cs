namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Bits of the setting addr_various_settings_bits_1.
	/// </summary>
	public enum WheelbaseHardwareSettingsBits
	{
		BIT_AUDIBLE_NOTIFICATIONS_ENA = 0,
		BIT_HANDS_OFF_DETECTION_ENA = 1,
		BIT_TORQUE_SATURATION_SOUND_ENA = 2,
		BIT_RESONANCE_REDUCTION_ENA = 3
	}
}
