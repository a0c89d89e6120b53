namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
	/// <summary>
	/// Analog option reads of a pedal set (sub commands of <see cref="PedalSubFunctions.Get_Analog_Options"/>).
	/// </summary>
	public enum GetAnalogOptions : byte
	{
		Get_Input_Mode = 1,
		Get_Calibration_Mode = 2,
		Get_Analog_Inputs = 3,
		Get_AutoCal_Data = 4,
		Game_Profile_ID = 5
	}
}
