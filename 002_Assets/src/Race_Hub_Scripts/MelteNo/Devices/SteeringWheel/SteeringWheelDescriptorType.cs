namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	/// <summary>
	/// HID descriptor a wheel presents: its inputs in one gamepad or in three.
	/// </summary>
	public enum SteeringWheelDescriptorType
	{
		OneGamepad = 1,
		ThreeGamepads = 3
	}
}
