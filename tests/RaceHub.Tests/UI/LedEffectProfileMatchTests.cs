/*
 * Builds LED effect identifiers through one helper and checks Compare against a saved wheel
 * flag-light identifier. An exact copy matches, while changing only the device type, only the game
 * data identifier or only the element type makes Compare return false.
 */
using System.Collections.Generic;
using Display;
using Display.Profile;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Xunit;

namespace RaceHub.Tests.UI
{
    // A saved LED effect setting belongs to the effect of the same device, game data and kind of effect.
    public class LedEffectProfileMatchTests
    {
        /// <summary>
        /// Every identifier gets the same name and a one-element game data list, so the cases
        /// differ only in the argument each assertion changes.
        /// </summary>
        private static DisplayLayoutElementIdentifierSerializables Effect(SimDeviceType device, GameDataIdentifier data, DisplayLayoutElementType type) =>
            new DisplayLayoutElementIdentifierSerializables
            {
                SimDeviceType = device,
                GameDataIdentifiers = new List<GameDataIdentifier> { data },
                DisplayLayoutElementType = type,
                name = "saved name does not matter",
            };

        [Fact]
        public void TheFlagLightSettingOfTheWheelMatchesOnlyTheWheelsGreenFlagLights()
        {
            var saved = Effect(SimDeviceType.SteeringWheel, GameDataIdentifier.FlagGreen, DisplayLayoutElementType.LEDFLAGLIGHTS);

            // The exact copy must match; this is the baseline for the three mismatches below.
            Assert.True(saved.Compare(Effect(SimDeviceType.SteeringWheel, GameDataIdentifier.FlagGreen, DisplayLayoutElementType.LEDFLAGLIGHTS)));
            Assert.False(saved.Compare(Effect(SimDeviceType.Pedal, GameDataIdentifier.FlagGreen, DisplayLayoutElementType.LEDFLAGLIGHTS)));
            Assert.False(saved.Compare(Effect(SimDeviceType.SteeringWheel, GameDataIdentifier.AbsActive, DisplayLayoutElementType.LEDFLAGLIGHTS)));
            Assert.False(saved.Compare(Effect(SimDeviceType.SteeringWheel, GameDataIdentifier.FlagGreen, DisplayLayoutElementType.LEDEFFECTFLAG)));
        }
    }
}
