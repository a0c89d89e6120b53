namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Hardware settings of a wheelbase, by address.
	/// </summary>
	public enum WheelbaseHardwareSettings
	{
		addr_max_motor_current,
		addr_desktop_spring_gain,
		addr_simucube_options,
		addr_standbys_settings,
		addr_various_settings_bits_1,
		addr_reserved_ui_bits
	}
}
