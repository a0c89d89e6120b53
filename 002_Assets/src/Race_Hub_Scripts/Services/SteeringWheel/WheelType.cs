namespace Race_Hub_Scripts.Services.SteeringWheel
{
	/// <summary>
	/// Main board of a wheel, where the command layouts differ.
	/// </summary>
	public enum WheelType
	{
		H503 = 0,
		H523 = 1
	}
}
