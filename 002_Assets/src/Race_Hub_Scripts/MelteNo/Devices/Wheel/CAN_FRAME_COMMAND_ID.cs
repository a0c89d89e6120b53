namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	/// <summary>
	/// Commands of the CAN frames a wheel takes from a wheelbase.
	/// </summary>
	public enum CAN_FRAME_COMMAND_ID : byte
	{
		LED_SERVER_COMMAND = 0x20
	}
}
