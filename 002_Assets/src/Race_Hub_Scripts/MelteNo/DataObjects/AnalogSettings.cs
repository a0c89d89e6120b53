using Race_Hub_Scripts.MelteNo.Devices;

namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// The analog pins of a device (throttle, brake and clutch of a pedal set; the axis of a handbrake).
	/// </summary>
	public class AnalogSettings
	{
		public readonly AnalogPin[] AnalogPins;
		public RenroTorDevice Device { get; }

		public AnalogSettings(int numberOfAnalogPins, RenroTorDevice device)
		{
			Device = device;
			AnalogPins = new AnalogPin[numberOfAnalogPins];
			for (var i = 0; i < numberOfAnalogPins; i++)
			{
				AnalogPins[i] = new AnalogPin { pinNumber = i };
			}
		}
	}
}
