namespace Race_Hub_Scripts.MelteNo
{
	/// <summary>
	/// Product line of a device.
	/// </summary>
	public enum SimDeviceClass
	{
		None,
		Initium,
		Forte,
		LaPrima,
		Invicta,
		ARW26_1,
		RaceLCD,
		Classic
	}
}
