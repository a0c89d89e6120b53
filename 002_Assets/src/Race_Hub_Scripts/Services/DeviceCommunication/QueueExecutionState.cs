namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	/// <summary>
	/// What the execution thread of a device communicator runs next.
	/// </summary>
	public enum QueueExecutionState
	{
		NoActions,
		PrimaryQueue,
		ReplacementQueue,
		SendLedOverride
	}
}
