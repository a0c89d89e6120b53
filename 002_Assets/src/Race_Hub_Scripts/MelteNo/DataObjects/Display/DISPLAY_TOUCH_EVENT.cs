namespace Race_Hub_Scripts.MelteNo.DataObjects.Display
{
	/// <summary>
	/// Touch events a display reports.
	/// </summary>
	public enum DISPLAY_TOUCH_EVENT
	{
		TE_NO_EVENT = 0,
		TE_DOWN = 1,
		TE_UP = 2,
		TE_MOVE = 3
	}
}
