using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.Services.Analog;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Pedals
{
	/// <summary>
	/// Mechanical layout of a pedal set as its firmware reports it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct PedalMechLayout
	{
		public PedalBrakeVariant BrakeVariant;
		public PedalThrottleVariant ThrottleVariant;
		public PedalClutchVariant ClutchVariant;
		public PedalBrakeType BrakeType;
		public PedalLedLayoutType LedLayout;
		public byte IsSingles;
	}
}
