namespace Race_Hub_Scripts.Services.SoftwareUpdate
{
	/// <summary>
	/// Where a firmware version stands against the versions the program supports.
	/// </summary>
	public enum UpdateState
	{
		NoState,
		Unknown,
		Official,
		Beta,
		OutDated,
		Corrupt,
		UnsupportedTooOld,
		UnsupportedTooNew
	}
}
