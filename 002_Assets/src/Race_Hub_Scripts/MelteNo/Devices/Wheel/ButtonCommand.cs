/*
 * Sub commands of a steering wheel's button groups, carried in the third command byte.
 */
namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	public enum ButtonCommand : byte
	{
		SetPushButtonState = 1,
		SetSwitchButtonState = 2,
		SetRotaryConfigState = 3,
		GetRotaryConfigState = 4,
		SetPaddleConfigValues = 5,
		GetPaddleConfigValues = 6,
		ActivateDigitalButton = 7
	}
}
