namespace Race_Hub_Scripts.MelteNo
{
	/// <summary>
	/// Maker a device is sold under.
	/// </summary>
	public enum SimDeviceManufacturer
	{
		Calvelin,
		TonyLorvetor,
		Tellaza,
		IXNENOR,
		RenroTorOfficial
	}
}
