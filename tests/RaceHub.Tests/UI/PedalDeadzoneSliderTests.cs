using System.Linq;
using System.Reflection;
using Mediators.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Manager;
using RaceHub.Start;
using RaceHub.Tests.Devices;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static RaceHub.Tests.UI.SceneObjects;

namespace RaceHub.Tests.UI
{
    // A deadzone slider of the pedal page moved by the user: the slider's value goes through the calibration bar, the pin's
    // calibration data handler and the calibration mediator of the pedal master (which found the pedals through
    // GlobalDeviceManager) to the pedals' analog service, and reaches the pedals (the stand-in).
    [Collection("Engine")]
    public class PedalDeadzoneSliderTests
    {
        /// <summary>
        /// GetField returns null for a wrong name, so a renamed field fails here with a
        /// NullReferenceException.
        /// </summary>
        internal static T Field<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

        [Theory]
        [InlineData(20, 20)]
        [InlineData(60, 45)] // above 45 %: 45 % is sent and the slider goes back to it
        public void MovingTheBrakeDeadzoneSliderSetsThePedalsDeadzone(int moved, int deadzone)
        {
            // The engine starts before the device fixture is made.
            EngineHost.Start();
            var fixture = new DeviceFixture();
            try
            {
                // Single makes the test fail unless exactly one pedal device was found.
                var pedals = GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>().Single();
                Live<FeatureManagementService>(_ => { });

                // the pedal page as the start's main scene holds it: its calibration sub-panel with a bar per pedal, and the pedal master
                SetInstance(DevicePagesScene.PedalPage());
                // The brake's bar is found by its name, CalibrationBar followed by the pin's name.
                var brake = UnityEngine.Object.FindObjectsOfType<CalibrationBarHandler>().Single(bar => bar.name == "CalibrationBar" + PedalPin.Brake);
                var low = Field<Slider>(brake, "slider");
                var lowText = Field<TextMeshProUGUI>(brake, "valueText");

                // Waits until the master holds these pedals and the bar shows a value, so the
                // slider is not moved before its chain is in place.
                Assert.True(DeviceFixture.RunUntil(() => MediatorPedalsMaster.CurrentPedal == pedals && lowText.text != ""));

                low.value = moved; // the user drags the brake's low deadzone slider

                // the stand-in has it, and the program sets its own copy on its device thread
                Assert.True(DeviceFixture.RunUntil(() => fixture.Pedals.Pins[(int)PedalPin.Brake].DeadzoneMin == deadzone
                    && pedals.AnalogSettings.AnalogPins[(int)PedalPin.Brake].DeadzoneMin == deadzone));
                // For 60 both the text and the slider show 45, so the limit reaches the slider and
                // not only the pedals.
                Assert.Equal(deadzone + "%", lowText.text);
                Assert.Equal(deadzone, low.value);
            }
            finally
            {
                // The fixture is disposed before Reset, also when an assert fails.
                fixture.Dispose();
                EngineHost.Reset();
            }
        }
    }
}
