namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// How the firmware of a wheel behaves where versions differ.
	/// </summary>
	public enum SteeringWheelFirmwareBehaviorType
	{
		LedSequenceCommandHandlesMissingIndexes,
		ButtonCount128
	}
}
