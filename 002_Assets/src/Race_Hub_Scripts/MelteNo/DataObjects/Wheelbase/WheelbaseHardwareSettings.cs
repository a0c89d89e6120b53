namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Hardware settings of a wheelbase, by their address among the drive parameters.
	/// </summary>
	public enum WheelbaseHardwareSettings
	{
		addr_max_motor_current = 6001,
		addr_desktop_spring_gain = 6002,
		addr_simucube_options = 6003,
		addr_standbys_settings = 6004,
		addr_various_settings_bits_1 = 6005,
		addr_reserved_ui_bits = 6006
	}
}
