using System;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;

namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// Identifier of a pedal set (or a handbrake, which is built on the pedal electronics): adds whether the
	/// pedals are singles and their hardware id.
	/// </summary>
	[Serializable]
	public class RenroTorPedalIdentifier : RenroTorDeviceIdentifier
	{
		public bool IsSingles;
		public RenroTorPedalHardwareId PedalHardwareId;

		public RenroTorPedalIdentifier()
		{
		}

		public RenroTorPedalIdentifier(SimDeviceType deviceType, SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer,
			bool isSingles, RenroTorPedalHardwareId pedalHardwareId = RenroTorPedalHardwareId.Default)
			: base(deviceType, deviceClass, deviceManufacturer)
		{
			IsSingles = isSingles;
			PedalHardwareId = pedalHardwareId;
		}

		public override bool Equals(RenroTorDeviceIdentifier other)
		{
			// a handbrake on the pedal electronics has a plain device identifier: matched by its device type, class and maker
			if (other?.GetType() == typeof(RenroTorDeviceIdentifier)) return new RenroTorDeviceIdentifier(DeviceType, DeviceClass, DeviceManufacturer).Equals(other);
			return base.Equals(other) && other is RenroTorPedalIdentifier pedal && IsSingles == pedal.IsSingles && PedalHardwareId == pedal.PedalHardwareId;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
