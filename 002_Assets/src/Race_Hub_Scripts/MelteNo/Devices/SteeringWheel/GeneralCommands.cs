namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Commands of the general collection as the handbrake names them; the same numbers as
	/// <see cref="Race_Hub_Scripts.MelteNo.Devices.Wheel.GeneralGroupCommands"/>.
	/// </summary>
	public enum GeneralCommands : byte
	{
		Get_Firmware_Version = 2,
		JumpToBootloader = 4
	}
}
