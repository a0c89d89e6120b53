namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Bits of the setting addr_simucube_options above the two bits of hands-off sensitivity.
	/// </summary>
	public enum WheelbaseSimucubeOptionFlags
	{
		torqueSaturationFlag = 2,
		resonanceReductionFlag = 3,
		trackingCenterDampingPosition = 4
	}
}
