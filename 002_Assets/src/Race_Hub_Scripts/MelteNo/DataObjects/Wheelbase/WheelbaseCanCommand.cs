namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Commands a wheelbase relays on its CAN bus.
	/// </summary>
	public enum WheelbaseCanCommand : byte
	{
		CAN_HID_CMD_GET_ALL_DEV = 7
	}
}
