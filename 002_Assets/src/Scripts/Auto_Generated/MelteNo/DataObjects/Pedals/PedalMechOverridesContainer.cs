/*
 * Holds mechanical overrides for a pedal set in a serialisable form. SetValuesFromOverrides
 * unpacks an overrides record, including flags packed in its Fields bits. SetNonOverriddenValues
 * then fills any value still undefined from a layout container. PedalHasOverrides reports whether
 * anything meaningful was overridden, but only once overridesLoaded is set.
 */
using System;
using MyBox;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Utils;
using VoCore;

namespace Race_Hub_Scripts.MelteNo.DataObjects.Pedals
{
    [Serializable]
    public class PedalMechOverridesContainer
    {
        /// <summary>
        /// HwIdActual is never written by this class's methods; it only appears in ToString.
        /// </summary>
        public RenroTorPedalHardwareId HwIdActual;
        public RenroTorPedalHardwareId HwIdOverride;
        public PedalBrakeVariant BrakeVariant = PedalBrakeVariant.BrakeVariantUndefined;
        public PedalThrottleVariant ThrottleVariant = PedalThrottleVariant.ThrottleVariantUndefined;
        public PedalClutchVariant ClutchVariant = PedalClutchVariant.ClutchVariantUndefined;
        public PedalBrakeType BrakeType = PedalBrakeType.BrakeTypeUndefined;
        public PedalLedLayoutType LedLayout = PedalLedLayoutType.LedLayoutUndefined;
        public bool IsSingles;
        public bool AbsCapable;
        public bool UseAbsCapableOverride;
        /// <summary>
        /// Gate for PedalHasOverrides. No method here sets it, so it must be set before overrides
        /// are reported.
        /// </summary>
        public bool overridesLoaded;

        public PedalMechOverridesContainer()
        { }

        public PedalMechOverridesContainer(PedalMechOverrides overrides)
        {
            SetValuesFromOverrides(overrides);
        }

        public void SetValuesFromOverrides(PedalMechOverrides overrides)
        {
            HwIdOverride = overrides.HwIdOverride;
            BrakeVariant = overrides.BrakeVariant;
            ThrottleVariant = overrides.ThrottleVariant;
            ClutchVariant = overrides.ClutchVariant;
            // Fields is unpacked as bit 0 for IsSingles, bit 1 for AbsCapable, bits 2 to 5 for
            // BrakeType and bit 6 for UseAbsCapableOverride. For example, Fields 75 (0b1001011)
            // gives IsSingles true, AbsCapable true, BrakeType 2 ((75 >> 2) & 15) and
            // UseAbsCapableOverride true (75 >> 6 is 1).
            IsSingles = Convert.ToBoolean(overrides.Fields & 1);
            AbsCapable = Convert.ToBoolean((overrides.Fields >> 1) & 1);
            BrakeType = (PedalBrakeType)((overrides.Fields >> 2) & 0b1111);
            UseAbsCapableOverride = Convert.ToBoolean((overrides.Fields >> 6) & 1);
            LedLayout = overrides.LedLayout;
        }

        public bool PedalHasOverrides()
        {
            if (!overridesLoaded)
            {
                return false;
            }
            // Any defined enum value or a true AbsCapable counts as an override. IsSingles,
            // UseAbsCapableOverride and HwIdOverride do not.
            return !BrakeType.Equals(PedalBrakeType.BrakeTypeUndefined) || 
                   !BrakeVariant.Equals(PedalBrakeVariant.BrakeVariantUndefined) ||
                   !ThrottleVariant.Equals(PedalThrottleVariant.ThrottleVariantUndefined) ||
                   !ClutchVariant.Equals(PedalClutchVariant.ClutchVariantUndefined) || 
                   !LedLayout.Equals(PedalLedLayoutType.LedLayoutUndefined) ||
                   AbsCapable == true;
        }

        public override string ToString()
        {
            return StringUtil.GetLogString((HwIdActual, nameof(HwIdActual)),
                (HwIdOverride, nameof(HwIdOverride)),
                (BrakeVariant, nameof(BrakeVariant)),
                (ThrottleVariant, nameof(ThrottleVariant)),
                (ClutchVariant, nameof(ClutchVariant)),
                (IsSingles, nameof(IsSingles)),
                (AbsCapable, nameof(AbsCapable)),
                (BrakeType, nameof(BrakeType)),
                (UseAbsCapableOverride, nameof(UseAbsCapableOverride)),
                (LedLayout, nameof(LedLayout)));
        }

        /// <summary>
        /// Only undefined values are replaced, so overridden ones survive.
        /// </summary>
        public void SetNonOverriddenValues(PedalMechLayoutContainer container)
        {
            BrakeVariant = BrakeVariant == PedalBrakeVariant.BrakeVariantUndefined ? container.BrakeVariant : BrakeVariant;
            ThrottleVariant = ThrottleVariant == PedalThrottleVariant.ThrottleVariantUndefined ? container.ThrottleVariant : ThrottleVariant;
            ClutchVariant = ClutchVariant == PedalClutchVariant.ClutchVariantUndefined ? container.ClutchVariant : ClutchVariant;
            BrakeType = BrakeType == PedalBrakeType.BrakeTypeUndefined ? container.BrakeType : BrakeType;
            LedLayout = LedLayout == PedalLedLayoutType.LedLayoutUndefined ? container.LedLayout : LedLayout;
            // IsSingles is taken from the layout unconditionally, replacing any value unpacked
            // from the override bits.
            IsSingles = container.IsSingles;
        }
    }
}
