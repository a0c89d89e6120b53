namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes
{
	/// <summary>
	/// Kind of visual element of a device.
	/// </summary>
	public enum SimDeviceVisualType
	{
		LED,
		LEDButton,
		LEDRPM,
		LEDFlag,
		Display
	}
}
