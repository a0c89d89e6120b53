namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
	/// <summary>
	/// Sub commands of <see cref="PedalSubFunctions.FFBExtendedSetting"/> on the pedal collection.
	/// </summary>
	public enum FFBExtendedOptions : byte
	{
		CurrentAnalogIndex = 1,
		SetCurrentAnalogIndex = 2
	}
}
