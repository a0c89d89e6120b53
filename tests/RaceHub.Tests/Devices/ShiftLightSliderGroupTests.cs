using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RaceHub.Tests.Devices
{
    // The wheel's rev-light sliders: a curve button spreads the limits from the lowest to the highest in the order
    // the lights come on, mirrored from the sides to the center, and hands them on to be sent and saved.
    [Collection("Engine")]
    public class ShiftLightSliderGroupTests
    {
        [Fact]
        public void ExponentialSpreadRisesSlowlyFirstAndMirrorsTheSides()
        {
            var group = new GameObject("RevLightSliders").AddComponent<SliderGroupHandler>();
            // GenerateSliders needs the private prefab, set here by reflection.
            typeof(SliderGroupHandler).GetField("sliderPrefab", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(group, new GameObject("SliderPrefab").AddComponent<Slider>());
            group.GenerateSliders(5);
            group.SetNewRuleset(SliderGroupRuleset.GetRulesetFromShiftLightSetting(Mediators.SteeringWheel.ShiftLightDropdownSettings.RACEHUB), false);
            group.SetSliderValues(new[] { 0.1f, 0.5f, 0.9f, 0.5f, 0.1f }, true, true);
            List<float> handedOn = null;
            // Registered after the first values, so only the curve's values are handed on.
            group.AddSliderDragEndAction(values => handedOn = values);

            group.SetSliderValuesExponential(2f);

            // left to right 0.1 + 0.8 * (i/4)^2 = 0.1, 0.15, 0.3, 0.55, 0.9; two steps a slider from the sides in
            var expected = new[] { 0.1f, 0.3f, 0.9f, 0.3f, 0.1f };
            Assert.NotNull(handedOn);
            for (int i = 0; i < expected.Length; i++)
            {
                // Compared to 4 decimal places.
                Assert.Equal(expected[i], handedOn[i], 4);
                Assert.Equal(expected[i], group.GetSliderValuesAsList()[i], 4);
            }
            // The center slider is the highest.
            Assert.Equal(2, group.GetSliderWithHighestValueIndex());
        }
    }
}
