namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Bits of the second status word of a wheelbase.
	/// </summary>
	public enum WheelbaseSimucubeStatusBits2
	{
		COMPATIBLE_360 = 0,
		ACTIVE_360 = 1
	}
}
