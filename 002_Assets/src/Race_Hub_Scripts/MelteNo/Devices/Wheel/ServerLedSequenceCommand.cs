namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	/// <summary>
	/// Parts of an LED sequence sent through the LED server of a wheelbase.
	/// </summary>
	public enum ServerLedSequenceCommand : byte
	{
		Start = 0,
		Data = 1,
		End = 2
	}
}
