/*
 * Wheelbase hardware models and their Plus variants; None is zero, the default.
 */
namespace Race_Hub_Scripts.MelteNo
{
	public enum WheelbaseHardwareType
	{
		None,
		Initium,
		InitiumPlus,
		Forte,
		LaPrima,
		LaPrimaPlus,
		Invicta,
		DD10,
		DD10Plus,
		TonyLorvetor,
		TonyLorvetorPlus
	}
}
