namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	/// <summary>
	/// Outcome of an exchange with a device. A communicator puts it in the first byte of the reply it hands back, where a good reply holds the report id of the general collection (2): so Success has that value and the errors lie out of the range of report ids.
	/// </summary>
	public enum CommunicationResult : byte
	{
		ErrorUnknown = 0,
		Success = 2,
		ErrorSend = 0xF1,
		ErrorReceive = 0xF2,
		ErrorTimeout = 0xF3,
		ErrorException = 0xF4
	}
}
