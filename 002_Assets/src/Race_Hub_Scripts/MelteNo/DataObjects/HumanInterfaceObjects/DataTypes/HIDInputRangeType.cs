namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes
{
	/// <summary>
	/// Range of a HID axis.
	/// </summary>
	public enum HIDInputRangeType
	{
		UINT8,
		UINT16
	}
}
