namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes
{
	/// <summary>
	/// Kind of HID input.
	/// </summary>
	public enum HIDInputType
	{
		Button,
		Axis,
		Hat
	}
}
