namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Commands of the general collection in the firmware's own names (the shifter's firmware); the same numbers as
	/// <see cref="Race_Hub_Scripts.MelteNo.Devices.Wheel.GeneralGroupCommands"/>.
	/// </summary>
	public enum USB_Command_tag : byte
	{
		USB_COMMAND_GET_FIRMWARE_VERSION = 2,
		USB_COMMAND_EXIT_APPLICATION = 4
	}
}
