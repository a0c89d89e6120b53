namespace Race_Hub_Scripts.MelteNo.DataObjects.Display
{
	/// <summary>
	/// Touch kinds a display reports.
	/// </summary>
	public enum DISPLAY_TOUCH_TYPE
	{
		TT_NONE = 0,
		TT_SINGLE = 1,
		TT_DOUBLE = 2,
		TT_LONG = 3
	}
}
