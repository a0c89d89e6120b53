namespace Race_Hub_Scripts.MelteNo.Devices.Handbrake
{
	/// <summary>
	/// How a handbrake reports: as an axis or as a button.
	/// </summary>
	public enum HandbrakeInputModes
	{
		Analog = 0,
		Button = 1
	}
}
