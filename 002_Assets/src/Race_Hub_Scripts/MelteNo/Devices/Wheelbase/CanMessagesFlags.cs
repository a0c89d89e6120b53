namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
	/// <summary>
	/// How the CAN gateway of a wheelbase handles a message.
	/// </summary>
	public enum CanMessagesFlags
	{
		StdTransmitWithOutReply = 0,
		StdTransmitWithReply = 1,
		TargetedDeviceRequiredOnSuccess = 2
	}
}
