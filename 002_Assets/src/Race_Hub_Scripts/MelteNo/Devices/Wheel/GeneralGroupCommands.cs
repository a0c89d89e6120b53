namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	/// <summary>
	/// Command groups of the general collection of a steering wheel.
	/// </summary>
	public enum GeneralGroupCommands : byte
	{
		FirmwareVersionCommand = 2,
		RebootCommand = 3,
		LaunchBootloader = 4,
		StatusCommand = 5,
		SaveCurrentValues = 6,
		ButtonsCommands = 20,
		ButtonsGetCommands = 21,
		LedCommands = 30,
		LedGetCommands = 31,
		SetHidDescriptorCommand = 40,
		GetHidDescriptorCommand = 41,
		ProductSerialCommand = 112
	}
}
