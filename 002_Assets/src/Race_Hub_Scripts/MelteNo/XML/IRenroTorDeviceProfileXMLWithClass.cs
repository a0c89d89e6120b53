namespace Race_Hub_Scripts.MelteNo.XML
{
	/// <summary>
	/// A device profile in XML that names the product line and maker it was made for.
	/// </summary>
	public interface IRenroTorDeviceProfileXMLWithClass : IRenroTorDeviceProfileXML
	{
		SimDeviceClass DeviceClass { get; set; }
		SimDeviceManufacturer DeviceManufacturer { get; set; }
	}
}
