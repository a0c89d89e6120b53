namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	/// <summary>
	/// How hard a command is pushed to a device: the retries given to a send that must get through (reboot, bootloader).
	/// </summary>
	public enum CommandPriority : uint
	{
		Normal = 0,
		High = 3,
		Highest = 5
	}
}
