namespace Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds
{
	/// <summary>
	/// What the LEDs of a pedal set show on their own: nothing, the input on the whole strip, or the input of each pedal.
	/// </summary>
	public enum PedalProgrammedLedEffect
	{
		None,
		InputFullStrip,
		InputPerPedal
	}
}
