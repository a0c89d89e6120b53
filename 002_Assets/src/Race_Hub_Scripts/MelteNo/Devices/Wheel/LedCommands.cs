/*
 * Sub commands of a wheel's LED group, in the third command byte.
 */
namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	public enum LedCommands : byte
	{
		Led_Sequence = 1,
		Led_SetOverallLedState = 2,
		Led_GetOverallLedState = 3
	}
}
