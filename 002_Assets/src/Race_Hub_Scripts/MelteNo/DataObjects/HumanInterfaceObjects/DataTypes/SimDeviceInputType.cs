namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes
{
	/// <summary>
	/// Kind of input element of a device.
	/// </summary>
	public enum SimDeviceInputType
	{
		Button,
		Encoder,
		AbsoluteEncoder,
		Paddle,
		Hat,
		RockerSwitch,
		KinkySwitch
	}
}
