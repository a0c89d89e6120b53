/*
 * Rim shape of a steering wheel; Formula is the default value, zero.
 */
namespace Race_Hub_Scripts.MelteNo
{
	public enum SimDeviceWheelType
	{
		Formula,
		GT
	}
}
