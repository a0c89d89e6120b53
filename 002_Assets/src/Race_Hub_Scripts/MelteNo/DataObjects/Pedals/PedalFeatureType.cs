namespace Race_Hub_Scripts.MelteNo.DataObjects.Pedals
{
	/// <summary>
	/// Features a pedal set may support, by firmware version.
	/// </summary>
	public enum PedalFeatureType
	{
		CalibrationModes,
		CalibrationModeManual,
		CalibrationModeAutomatic,
		CalibrationInProgressState,
		AbsModule,
		AnalogValuesExtended,
		Leds,
		PedalMaps,
		PedalPosition,
		ClutchRuntimeDetection
	}
}
