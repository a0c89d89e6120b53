/*
 * Platform a game or device runs on; PC is the default value, zero.
 */
namespace Race_Hub_Scripts.MelteNo.Enums
{
	public enum PlatformType
	{
		PC,
		Xbox,
		Playstation
	}
}
