namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	/// <summary>
	/// HID report id (collection) a command is sent to; the reply comes back on the same report id.
	/// </summary>
	public enum DeviceCollection : byte
	{
		Gamepad = 1,
		General = 2,
		Pedals = 3,
		PedalCollection = 4,
		RenroTor_PIC_Device_class = 5
	}
}
