namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// Latest input of one pedal, at each stage from the sensor to the gamepad value.
	/// </summary>
	public class PedalInputHolder
	{
		public ushort raw;
		public ushort filtered;
		public ushort calibrated;
		public ushort linearized;
		public ushort responseCurve;
		public ushort gamepad;
		public ushort sensorMin;
		public ushort sensorMax;
		public ushort deadzone;
	}
}
