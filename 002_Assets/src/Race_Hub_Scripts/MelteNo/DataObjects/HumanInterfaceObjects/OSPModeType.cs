namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
	/// <summary>
	/// Optimal shift point indication mode.
	/// </summary>
	public enum OSPModeType
	{
		Off,
		On,
		Disabled,
		Disable,
		ShiftLights,
		ShiftLightColor,
		CustomColor
	}
}
