namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
	/// <summary>
	/// Features a wheelbase may support, by firmware version.
	/// </summary>
	public enum WheelbaseFeatureType
	{
		HighTorqueMode,
		iRacing360Hz,
		CANSupport
	}
}
