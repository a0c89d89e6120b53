namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes
{
	/// <summary>
	/// How a button reports: held while pushed, or toggled on each push.
	/// </summary>
	public enum ButtonMode : byte
	{
		Push = 0,
		Toggle = 1
	}
}
