/*
 * Serializable class copy of the packed firmware layout struct: the struct constructor copies each
 * field across, and ToString hands every value with its name to the log formatter. Built with no
 * argument, every variant, the brake type and the LED layout start at their Undefined values and
 * IsSingles at false.
 */
using System;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Utils;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Pedals
{
	/// <summary>
	/// Mechanical layout of a pedal set: variants of its pedals, brake type, LEDs fitted, singles or not.
	/// </summary>
	[Serializable]
	public class PedalMechLayoutContainer
	{
		public PedalBrakeVariant BrakeVariant = PedalBrakeVariant.BrakeVariantUndefined;
		public PedalThrottleVariant ThrottleVariant = PedalThrottleVariant.ThrottleVariantUndefined;
		public PedalClutchVariant ClutchVariant = PedalClutchVariant.ClutchVariantUndefined;
		public PedalBrakeType BrakeType = PedalBrakeType.BrakeTypeUndefined;
		public PedalLedLayoutType LedLayout = PedalLedLayoutType.LedLayoutUndefined;
		public bool IsSingles;

		public PedalMechLayoutContainer()
		{
		}

		public PedalMechLayoutContainer(PedalMechLayout layout)
		{
			BrakeVariant = layout.BrakeVariant;
			ThrottleVariant = layout.ThrottleVariant;
			ClutchVariant = layout.ClutchVariant;
			BrakeType = layout.BrakeType;
			LedLayout = layout.LedLayout;
			// Any nonzero byte counts as singles, so 1 and 255 both give true and only 0 gives
			// false.
			IsSingles = layout.IsSingles != 0;
		}

		public override string ToString()
		{
			return StringUtil.GetLogString((BrakeVariant, nameof(BrakeVariant)),
				(ThrottleVariant, nameof(ThrottleVariant)),
				(ClutchVariant, nameof(ClutchVariant)),
				(BrakeType, nameof(BrakeType)),
				(LedLayout, nameof(LedLayout)),
				(IsSingles, nameof(IsSingles)));
		}
	}
}
