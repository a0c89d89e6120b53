namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes
{
	/// <summary>
	/// How RPM LEDs follow the RPM.
	/// </summary>
	public enum RpmLedRenderMode
	{
		Direct,
		Smooth
	}
}
