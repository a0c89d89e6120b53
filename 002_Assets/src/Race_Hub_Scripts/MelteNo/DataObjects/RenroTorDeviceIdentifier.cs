/*
 * Identifies a device by type, class and maker, with value equality that subclasses extend by
 * overriding the typed Equals. Equals(object) goes through the typed Equals, so null or a
 * non-identifier gives false.
 */
using System;

namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// What a device is: its kind, product line and maker. Two identifiers are equal when all three are.
	/// </summary>
	[Serializable]
	public class RenroTorDeviceIdentifier : IEquatable<RenroTorDeviceIdentifier>
	{
		public SimDeviceType DeviceType;
		public SimDeviceClass DeviceClass;
		public SimDeviceManufacturer DeviceManufacturer;

		public RenroTorDeviceIdentifier()
		{
		}

		public RenroTorDeviceIdentifier(SimDeviceType deviceType, SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer)
		{
			DeviceType = deviceType;
			DeviceClass = deviceClass;
			DeviceManufacturer = deviceManufacturer;
		}

		public virtual bool Equals(RenroTorDeviceIdentifier other)
		{
			// The runtime type check keeps a plain identifier unequal to a subclass holding the
			// same three fields; subclasses reach this check through base.Equals.
			return other != null && GetType() == other.GetType() && DeviceType == other.DeviceType &&
			       DeviceClass == other.DeviceClass && DeviceManufacturer == other.DeviceManufacturer;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as RenroTorDeviceIdentifier);
		}

		public override int GetHashCode()
		{
			// The hash uses the same three fields as Equals, so equal identifiers hash alike.
			return HashCode.Combine(DeviceType, DeviceClass, DeviceManufacturer);
		}

		public override string ToString()
		{
			return $"{DeviceManufacturer} {DeviceClass} {DeviceType}";
		}
	}
}
