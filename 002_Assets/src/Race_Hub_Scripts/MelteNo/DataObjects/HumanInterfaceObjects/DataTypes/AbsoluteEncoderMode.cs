namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes
{
	/// <summary>
	/// How an absolute (multi-position) encoder reports.
	/// </summary>
	public enum AbsoluteEncoderMode
	{
		Off = 0,
		AbsolutePulse = 1,
		IncrementalPulse = 2
	}
}
