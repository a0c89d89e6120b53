namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Fault bits of the SimpleMotion drive of a wheelbase.
	/// </summary>
	public enum WheelbaseSMPFaults
	{
		FLT_FOLLOWERROR = 0,
		FLT_OVERCURRENT = 1,
		FLT_COMMUNICATION = 2,
		FLT_ENCODER = 3,
		FLT_OVERTEMP = 4,
		FLT_UNDERVOLTAGE = 5,
		FLT_OVERVOLTAGE = 6,
		FLT_PROGRAM_OR_MEM = 7,
		FLT_HARDWARE = 8,
		FLT_OVERVELOCITY = 9,
		FLT_INIT = 10,
		FLT_MOTION = 11,
		FLT_RANGE = 12,
		FLT_PSTAGE_FORCED_OFF = 13,
		FLT_HOST_COMM_ERROR = 14,
		FLT_CONFIG = 15
	}
}
