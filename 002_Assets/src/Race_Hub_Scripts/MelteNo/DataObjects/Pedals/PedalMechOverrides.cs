using System.Runtime.InteropServices;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.Services.Analog;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Pedals
{
	/// <summary>
	/// Mechanical overrides of a pedal set as it reports them; Fields holds singles (bit 0), ABS capable (bit 1), the brake type (bits 2-5) and whether the ABS override is used (bit 6).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct PedalMechOverrides
	{
		public RenroTorPedalHardwareId HwIdOverride;
		public PedalBrakeVariant BrakeVariant;
		public PedalThrottleVariant ThrottleVariant;
		public PedalClutchVariant ClutchVariant;
		public byte Fields;
		public PedalLedLayoutType LedLayout;
	}
}
