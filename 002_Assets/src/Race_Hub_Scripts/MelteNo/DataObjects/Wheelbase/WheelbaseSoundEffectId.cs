namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Sounds a wheelbase can play.
	/// </summary>
	public enum WheelbaseSoundEffectId
	{
		Sound_None = 0,
		Sound_TorqueActiveWhileIdling = 1
	}
}
