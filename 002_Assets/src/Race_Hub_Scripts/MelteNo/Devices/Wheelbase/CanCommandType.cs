namespace Race_Hub_Scripts.MelteNo.Devices.Wheelbase
{
	/// <summary>
	/// Commands of the CAN gateway of a wheelbase.
	/// </summary>
	public enum CanCommandType
	{
		TpTransmit = 1
	}
}
