/*
 * Steering wheel model ids, as ints counted from zero in order.
 */
namespace Race_Hub_Scripts.MelteNo.Devices.SteeringWheel
{
	public enum RenroTorWheelHardwareId
	{
		Default,
		Forte,
		ForteGt,
		ForteDisplay,
		InitiumGt,
		LaPrima,
		LaPrimaGt,
		Invicta,
		ARW26_1
	}
}
