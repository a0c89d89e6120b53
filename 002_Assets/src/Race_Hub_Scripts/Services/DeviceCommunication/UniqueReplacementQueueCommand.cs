namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	/// <summary>
	/// Commands of which only the latest request waits in the replacement queue.
	/// </summary>
	public enum UniqueReplacementQueueCommand
	{
		GetStatus,
		GetInput,
		GetMode,
		GetConnectedDevices,
		GetAutoCalibrationData,
		GetSmpRegister,
		SetAllLeds,
		SetRpm,
		SetSimDataBufferFlag
	}
}
