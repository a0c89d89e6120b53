/*
 * Byte ids of pedal set models, counted from zero in declared order.
 */
namespace Race_Hub_Scripts.MelteNo.Devices.Pedals
{
	public enum RenroTorPedalHardwareId : byte
	{
		Default,
		Initium,
		Forte,
		ForteS,
		LaPrima,
		Invicta,
		InvictaS,
		InvictaThorp2,
		InvictaSThorp2,
		Tellaza,
		TonyLorvetor
	}
}
