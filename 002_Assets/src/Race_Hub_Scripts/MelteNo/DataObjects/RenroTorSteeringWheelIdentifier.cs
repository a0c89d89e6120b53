/*
 * Identifies a steering wheel, extending the base equality with its shape, display flag and
 * hardware id. The hardware id is Default when the caller leaves it out.
 */
using System;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;

namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// Identifier of a steering wheel: adds its shape (formula or GT), whether it has a display, and its hardware id.
	/// </summary>
	[Serializable]
	public class RenroTorSteeringWheelIdentifier : RenroTorDeviceIdentifier
	{
		public SimDeviceWheelType SteeringWheelType;
		public bool HasDisplay;
		public RenroTorWheelHardwareId WheelHardwareId;

		public RenroTorSteeringWheelIdentifier()
		{
		}

		public RenroTorSteeringWheelIdentifier(SimDeviceType deviceType, SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer,
			SimDeviceWheelType steeringWheelType, bool hasDisplay, RenroTorWheelHardwareId wheelHardwareId = RenroTorWheelHardwareId.Default)
			: base(deviceType, deviceClass, deviceManufacturer)
		{
			SteeringWheelType = steeringWheelType;
			HasDisplay = hasDisplay;
			WheelHardwareId = wheelHardwareId;
		}

		public override bool Equals(RenroTorDeviceIdentifier other)
		{
			// base.Equals already requires the same runtime type, so the pattern match only adds
			// the cast. Two wheels that differ only in HasDisplay are unequal.
			return base.Equals(other) && other is RenroTorSteeringWheelIdentifier wheel &&
			       SteeringWheelType == wheel.SteeringWheelType && HasDisplay == wheel.HasDisplay && WheelHardwareId == wheel.WheelHardwareId;
		}

		public override int GetHashCode()
		{
			// The hash mixes the base hash with the three wheel fields, so it agrees with Equals.
			return HashCode.Combine(base.GetHashCode(), SteeringWheelType, HasDisplay, WheelHardwareId);
		}
	}
}
