namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
	/// <summary>
	/// Sub commands of <see cref="PedalSubFunctions.PedalsGeneral"/> (pedal electronics, handbrake).
	/// </summary>
	public enum PedalGeneralFunctions : byte
	{
		Get_Game_Profile_ID = 1,
		Set_Game_Profile_ID = 2,
		HandbrakeButtonThreshold = 3,
		Set_HandbrakeButtonThreshold = 4
	}
}
