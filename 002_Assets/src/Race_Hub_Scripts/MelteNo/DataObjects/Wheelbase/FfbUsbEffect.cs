namespace Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase
{
	/// <summary>
	/// Force feedback effects of the USB PID class.
	/// </summary>
	public enum FfbUsbEffect
	{
		ConstantForce,
		Ramp,
		Square,
		Sine,
		Triangle,
		SawtoothUp,
		SawtoothDown,
		Spring,
		Damper,
		Inertia,
		Friction
	}
}
