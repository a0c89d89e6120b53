namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
	/// <summary>
	/// Analog option commands of a pedal set.
	/// </summary>
	public enum SetAnalogOptions : byte
	{
		Set_Input_Mode = 1,
		Set_Calibration_Mode = 2,
		Set_Calibration_In_Progress = 3,
		Set_Game_Profile_ID = 4
	}
}
