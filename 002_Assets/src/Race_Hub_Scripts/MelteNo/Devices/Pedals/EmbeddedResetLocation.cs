namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
	/// <summary>
	/// Where the pedal electronics start after a <see cref="PedalSubFunctions.ResetMCU"/>: the application or the bootloader.
	/// </summary>
	public enum EmbeddedResetLocation : byte
	{
		APPLICATION = 0,
		BOOT_LOADER = 1
	}
}
