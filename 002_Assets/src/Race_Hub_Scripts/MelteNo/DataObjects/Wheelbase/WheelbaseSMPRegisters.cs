namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Registers of the SimpleMotion drive of a wheelbase.
	/// </summary>
	public enum WheelbaseSMPRegisters
	{
		SMP_SYSTEM_CONTROL = 554,
		SMP_TORQUELIMIT_CONT = 402,
		SMP_TORQUELIMIT_PEAK = 403,
		SMP_MAX_OUTPUT_POWER = 404
	}
}
