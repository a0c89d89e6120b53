namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
	/// <summary>
	/// Command groups of the general collection of a pedal set (and of the handbrake and shifter built on its electronics).
	/// </summary>
	public enum PedalSubFunctions : byte
	{
		PedalsGeneral = 0x40,
		GetFirmwareVersion = 0x41,
		ResetMCU = 0x42,
		Get_Factory_Defaults = 0x43,
		Set_Analog_Options = 0x44,
		Get_Analog_Options = 0x45,
		Set_Abs_State = 0x46,
		Get_Abs_State = 0x47,
		Set_Mech_Overrides = 0x48,
		Get_Mech_Overrides = 0x49,
		Get_Mech_Layout = 0x4A,
		Get_Pedal_Position = 0x4B,
		FFBExtendedSetting = 0x4C
	}
}
