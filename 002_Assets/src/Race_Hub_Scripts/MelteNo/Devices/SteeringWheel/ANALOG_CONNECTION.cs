/*
 * Byte flag in unit commands: whether an analog unit is connected.
 */
namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	public enum ANALOG_CONNECTION : byte
	{
		NOT_CONNECTED = 0,
		CONNECTED = 1
	}
}
