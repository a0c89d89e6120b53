/*
 * Index bytes of a wheel's two clutch paddles, starting at zero.
 */
namespace Race_Hub_Scripts.MelteNo.Devices.Wheel
{
	public enum PaddleIndex : byte
	{
		Clutch = 0,
		PrimaryClutch2 = 1
	}
}
