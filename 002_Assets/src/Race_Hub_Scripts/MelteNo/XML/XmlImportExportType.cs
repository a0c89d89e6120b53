namespace Race_Hub_Scripts.MelteNo.XML
{
	/// <summary>
	/// What an XML file holds: a device profile or a preset.
	/// </summary>
	public enum XmlImportExportType
	{
		Profile,
		Preset
	}
}
