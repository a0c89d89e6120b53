namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes
{
	/// <summary>
	/// How a paddle (or clutch paddle) reports.
	/// </summary>
	public enum PaddleMode : byte
	{
		None = 0,
		Button = 1,
		Axis = 2,
		AxisMinusMax = 3,
		Clutch = 4,
		Continuously = 5,
		Split = 6
	}
}
