namespace Race_Hub_Scripts.MelteNo.Enums
{
	/// <summary>
	/// Microcontroller a device is built on, where its firmware differs by it.
	/// </summary>
	public enum SimDeviceHwPlatform
	{
		STM32H503,
		STM32H523
	}
}
