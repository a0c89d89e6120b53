using Mediators.LedRendering;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.UI
{
    // An LED colour priority gives its colour scaled by its tween: a shift light in smooth mode fades in over the range
    // of revs between the light before it and its own limit; without a tween the colour is full.
    public class LedColorPriorityRulesTests
    {
        /// <summary>
        /// With the range 0.6 .. 0.8 and a linear tween: revs 0.5 are below it, scale 0; 0.7 is
        /// halfway, (0.7 - 0.6) / (0.8 - 0.6) = 0.5; 0.9 is above it, scale 1. NONE gives the full
        /// colour at any revs.
        /// </summary>
        [Theory]
        [InlineData(TweenType.LINEAR, 0.5f, 0f)]
        [InlineData(TweenType.LINEAR, 0.7f, 0.5f)]
        [InlineData(TweenType.LINEAR, 0.9f, 1f)]
        [InlineData(TweenType.NONE, 0.5f, 1f)]
        public void AShiftLightsColourFollowsTheRevsWithinItsRange(TweenType tweenType, float revs, float scale)
        {
            // as LedMediatorSteeringWheel makes a shift light's priority, its range set for smooth mode (0.6 .. its limit 0.8)
            var tweenData = new PrioritizedTweenDataHandler
            {
                dataPriorityType = DataPriorityType.GameData, DataType = GameDataType.Float, identifierGameData = GameDataIdentifier.RpmNormalized,
                activeValue = 1f, priorityLevel = 150, tweenType = tweenType
            };
            // Called by hand as after loading; the tween is only read after it, and the range is
            // set only where a tween exists.
            tweenData.OnAfterDeserialize();
            if (tweenData.tween != null)
            {
                tweenData.tween.normalizeTweenTime = true;
                tweenData.tween.normalizationRangeMin = 0.6f;
                tweenData.tween.normalizationRangeMax = 0.8f;
            }
            var priority = new LedColorPriorityHandler { color = new Color(1f, 0.5f, 0f), overrideColorStyle = true };
            priority.SetTweenDataHandler(tweenData);

            Color colour = priority.GetColor(revs);

            // Blue stays 0 at every scale, since 0 scaled is 0; the compare is to three decimals
            // because of float rounding.
            Assert.Equal(1f * scale, colour.r, 3);
            Assert.Equal(0.5f * scale, colour.g, 3);
            Assert.Equal(0f, colour.b, 3);
        }
    }
}
