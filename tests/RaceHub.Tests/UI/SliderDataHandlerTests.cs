/*
 * Each test builds a SliderDataHandlerMulti, registers a callback through AddRawRangeReturnAction,
 * and then calls OnSliderDragEndNormalizedToRaw with a normalized position. The first test uses a
 * min–max range, and the other two use a preset array.
 */
using Mediators.Handlers;
using Xunit;

namespace RaceHub.Tests.UI
{
    // When the user lets go of a settings slider, the device setting gets the raw value the slider stands for.
    public class SliderDataHandlerTests
    {
        /// <summary>
        /// A one-member enum is enough to check which setting the callback reports.
        /// </summary>
        private enum Setting { Strength }

        [Fact]
        public void ASliderLetGoOfAtTwoThirdsGivesTheRoundedRawValueOfItsRange()
        {
            var handler = new SliderDataHandlerMulti<Setting> { backEndEnum = Setting.Strength, rawRangeMinCustom = 10, rawRangeMaxCustom = 100 };
            int raw = -1;
            Setting setting = default;
            // The callback copies both arguments into locals so the asserts can inspect them.
            handler.AddRawRangeReturnAction((value, which) => { raw = value; setting = which; });

            handler.OnSliderDragEndNormalizedToRaw(2f / 3f);

            // The range 10..100 spans 90, and two thirds of 90 is 60, so the expected value is 10
            // + 60 = 70.
            Assert.Equal(70, raw);
            Assert.Equal(Setting.Strength, setting);
        }

        [Fact]
        public void ASliderOfPresetsGivesThePresetNearestToWhereItWasLetGo()
        {
            var handler = new SliderDataHandlerMulti<Setting> { usePresetArray = true, presets = new[] { 180, 360, 540, 900, 1080 } };
            int raw = -1;
            handler.AddRawRangeReturnAction((value, _) => raw = value);

            handler.OnSliderDragEndNormalizedToRaw(0.7f);

            // At 0.7, the expected value is the fourth of the five presets.
            Assert.Equal(900, raw);
        }

        [Fact]
        public void ASliderOfPresetsAskedForItsRawValueGivesThePresetItWouldGiveWhenLetGo()
        {
            var handler = new SliderDataHandlerMulti<Setting> { usePresetArray = true, presets = new[] { 180, 360, 540, 900, 1080 } };
            int raw = -1;
            handler.AddRawRangeReturnAction((value, _) => raw = value);

            handler.OnSliderDragEndNormalizedToRaw(0.7f);

            // The test compares against the callback's value rather than a fixed number, so it
            // checks only that the two paths agree.
            Assert.Equal(raw, handler.GetRawValue(0.7f));
        }
    }
}
