namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Fault bits of the motor drive of a wheelbase.
	/// </summary>
	public enum WheelbaseMotorFaultBits
	{
		FLT_PSTAGE_FORCED_OFF = 0,
		FLT_OVERCURRENT = 1,
		FLT_OVERVOLTAGE = 2,
		FLT_UNDERVOLTAGE = 3,
		FLT_OVERTEMP = 4,
		FLT_ENCODER = 5
	}
}
