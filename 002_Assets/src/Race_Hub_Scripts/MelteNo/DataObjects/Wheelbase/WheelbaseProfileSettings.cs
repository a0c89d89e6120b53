namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Settings of a wheelbase profile, by address.
	/// </summary>
	public enum WheelbaseProfileSettings
	{
		addr_main_gain,
		addr_max_angle,
		addr_slew_rate_limit,
		addr_endstop_offset,
		addr_damping,
		addr_friction,
		addr_inertia,
		addr_static_force_reduction
	}
}
