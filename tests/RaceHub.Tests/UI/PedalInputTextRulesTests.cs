using Mediators.Handlers.Pedals;
using Race_Hub_Scripts.MelteNo.DataObjects;
using RaceHub.Start;
using TMPro;
using UnityEngine;
using Xunit;

namespace RaceHub.Tests.UI
{
    // The pedal input shown on a pedal's calibration bar: whole percents, but tenths just above 0 % and just below 100 %,
    // so that a pedal barely pressed or not quite fully pressed does not read 0 % or 100 %.
    [Collection("Engine")]
    public class PedalInputTextRulesTests
    {
        /// <summary>
        /// The input spans 0 .. 65535: 32768 is 50.0008 %, shown as 50%; 197 is 0.30 %, shown as
        /// 0.3%; 65208 is 99.501 %, shown as 99.5%.
        /// </summary>
        [Theory]
        [InlineData(0, "0%")]
        [InlineData(32768, "50%")]
        [InlineData(65535, "100%")]
        [InlineData(197, "0.3%")]    // under 1 %: tenths
        [InlineData(10, "0.1%")]     // under a tenth: still shown as pressed
        [InlineData(65208, "99.5%")] // over 99 % and not full: tenths, cut off (not rounded up)
        public void TheInputIsShownInWholePercentsButTenthsNearTheEnds(int gamepad, string shown)
        {
            var panel = new GameObject("CalibrationPanel");
            // The panel stays inactive while the bar is built and is activated only before Init.
            panel.SetActive(false);
            var bar = DevicePagesScene.CalibrationBar(panel, PedalPin.Throttle.ToString());
            var input = PedalDeadzoneSliderTests.Field<TextMeshProUGUI>(bar, "valueTextInput");
            var handler = new PedalCalibrationDataHandler();
            EngineHost.SetField(handler, "calibrationBarHandler", bar);
            try
            {
                panel.SetActive(true);
                handler.Init(PedalPin.Throttle);

                // Raw and calibrated are set equal, so the shown text is the same whichever of the
                // two is read.
                handler.SetInputData(new PedalInputHolder { gamepad = (ushort)gamepad, calibrated = (ushort)gamepad });

                Assert.Equal(shown, input.text);
            }
            finally
            {
                EngineHost.Reset();
            }
        }
    }
}
