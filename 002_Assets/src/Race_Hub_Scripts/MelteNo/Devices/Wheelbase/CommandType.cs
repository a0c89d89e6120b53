namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
	/// <summary>
	/// Report ids of the CAN gateway of a wheelbase.
	/// </summary>
	public enum CommandType
	{
		CanCommand = 108
	}
}
