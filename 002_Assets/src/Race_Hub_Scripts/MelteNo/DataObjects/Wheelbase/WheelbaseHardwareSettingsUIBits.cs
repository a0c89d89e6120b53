namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Bits of the setting addr_reserved_ui_bits, kept for the program.
	/// </summary>
	public enum WheelbaseHardwareSettingsUIBits
	{
		BIT_TRACKING_CENTER_DAMPING = 0,
		BIT_LED_STRIPS_ENA = 1
	}
}
