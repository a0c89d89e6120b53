using System;

namespace Race_Hub_Scripts.MelteNo.DataObjects
{
	/// <summary>
	/// Identifier of a display: adds whether the display stands on its own (not built into a wheel).
	/// </summary>
	[Serializable]
	public class RenroTorDisplayIdentifier : RenroTorDeviceIdentifier
	{
		public bool IsStandalone;

		public RenroTorDisplayIdentifier()
		{
		}

		public RenroTorDisplayIdentifier(SimDeviceType deviceType, SimDeviceClass deviceClass, SimDeviceManufacturer deviceManufacturer, bool isStandalone)
			: base(deviceType, deviceClass, deviceManufacturer)
		{
			IsStandalone = isStandalone;
		}

		public override bool Equals(RenroTorDeviceIdentifier other)
		{
			return base.Equals(other) && other is RenroTorDisplayIdentifier display && IsStandalone == display.IsStandalone;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(base.GetHashCode(), IsStandalone);
		}
	}
}
