namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// Who drives the LEDs of a wheel: its own firmware (standalone) or the program (external control).
	/// </summary>
	public enum LED_OVERALL_STATE_TYPE : byte
	{
		LED_NO_STATE = 0,
		LED_STANDALONE_STATE = 1,
		LED_EXTERNAL_CONTROL = 2
	}
}
