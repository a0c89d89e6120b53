namespace Race_Hub_Scripts.Services.DeviceCommunication
{
	/// <summary>
	/// HID report type, as the first byte of a report read from a device (HID spec: input 1, output 2, feature 3).
	/// </summary>
	public enum ReportType : byte
	{
		/// <summary>
		/// The values equal the HID report type codes, so they must not be renumbered.
		/// </summary>
		Input = 1,
		Output = 2,
		Feature = 3
	}
}
