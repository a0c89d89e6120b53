namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// The calibration values and deadzones of an analog pin at one moment, to compare with later values.
	/// </summary>
	public readonly record struct ReadOnlyAnalogPin(ushort CalibrationMin, ushort CalibrationMax, ushort DeadzoneMin, ushort DeadzoneMax,
		int DeadzoneMinPercent, int DeadzoneMaxPercent);
}
