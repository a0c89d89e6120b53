/*
 * Checks how a pedal's override record reads its packed Fields byte into flags and a brake type,
 * and how SetNonOverriddenValues then fills it from a mechanical layout. The brake type given by
 * the override bits survives that fill, while brake variant, LED layout and singles end up with
 * the layout's values.
 */
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.Services.Analog;
using Xunit;

namespace RaceHub.Tests.Devices
{
    public class PedalMechOverridesTests
    {
        [Fact]
        public void OverridesDecodeTheirFieldsAndTakeTheLayoutWhereUndefined()
        {
            // The brake variant is left undefined on purpose, so the layout below has something to
            // fill in; overridesLoaded is set here by hand.
            var overrides = new PedalMechOverridesContainer(new PedalMechOverrides
            {
                HwIdOverride = RenroTorPedalHardwareId.InvictaS,
                BrakeVariant = PedalBrakeVariant.BrakeVariantUndefined,
                // singles, ABS capable, brake type 2 (hydraulic), ABS override used
                Fields = 0b0100_1011
            }) { overridesLoaded = true };

            Assert.True(overrides.IsSingles);
            Assert.True(overrides.AbsCapable);
            Assert.True(overrides.UseAbsCapableOverride);
            Assert.Equal(PedalBrakeType.BrakeTypeHydraulic, overrides.BrakeType);
            Assert.True(overrides.PedalHasOverrides());

            // The layout's own brake type is a load cell, so the hydraulic type asserted
            // afterwards can only come from the override bits.
            overrides.SetNonOverriddenValues(new PedalMechLayoutContainer(new PedalMechLayout
            {
                BrakeVariant = PedalBrakeVariant.BrakeVariantLoadCell,
                BrakeType = PedalBrakeType.BrakeTypeLoadCell,
                LedLayout = PedalLedLayoutType.LedLayoutFull
            }));
            Assert.Equal(PedalBrakeVariant.BrakeVariantLoadCell, overrides.BrakeVariant);
            Assert.Equal(PedalBrakeType.BrakeTypeHydraulic, overrides.BrakeType);
            Assert.Equal(PedalLedLayoutType.LedLayoutFull, overrides.LedLayout);
            // The layout sets no singles value, yet IsSingles is now false although the override
            // bits said true, so singles follows the layout.
            Assert.False(overrides.IsSingles);
        }
    }
}
