namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Bits of the status word of a wheelbase.
	/// </summary>
	public enum WheelbaseSimucubeStatusBits
	{
		SERVO_STANDBY_BIT = 0,
		HIGH_TORQUE_MODE_BIT = 1,
		UNSAVED_SETTINGS_BIT = 2
	}
}
