/*
 * Builds a CenterCalibrationHandler by hand, filling its private fields by reflection, and checks
 * what SetWheelRotation writes to its degree text, its sign text and its one rotation object.
 */
using System.Collections.Generic;
using System.Reflection;
using Mediators.Handlers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RaceHub.Tests.UI
{
    // The wheelbase's center calibration view shows the angle the wheelbase reports: the degrees, the sign and the
    // rotated wheel objects.
    [Collection("Engine")]
    public class CenterCalibrationViewTests
    {
        private static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

        /// <summary>
        /// A misspelt field name makes GetField return null, and SetValue then throws.
        /// </summary>
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        private static (CenterCalibrationHandler handler, TextMeshProUGUI degrees, TextMeshProUGUI sign, Transform wheel) View()
        {
            var handler = new CenterCalibrationHandler();
            var degrees = Make<TextMeshProUGUI>("Degrees");
            var sign = Make<TextMeshProUGUI>("Sign");
            var wheel = new GameObject("Wheel").transform;
            // No wheel graphics are given.
            Set(handler, "wheelGraphics", new Image[0]);
            Set(handler, "degreesTexts", new[] { degrees });
            Set(handler, "degreesTextsEnd", new[] { Make<TextMeshProUGUI>("End") });
            // The sign text is the one in the "degreesTextsStart" field.
            Set(handler, "degreesTextsStart", new[] { sign });
            // The wheel transform is the only rotation object, and its local z angle is checked
            // below.
            Set(handler, "rotationObjects", new List<WheelbaseRotationObject> { new WheelbaseRotationObject(wheel, false, false, true, false) });
            return (handler, degrees, sign, wheel);
        }

        [Fact]
        public void AWheelTurnedLeftShowsItsDegreesWithAMinusAndTurnsTheWheel()
        {
            var (handler, degrees, sign, wheel) = View();

            // 900 degrees of travel, raw input a quarter of the range: 225 degrees to the left of center
            handler.SetWheelRotation(65535 * 0.25f, 900);

            // The expected 225 matches (0.5 − 0.25) × 900, with center at half the raw range.
            Assert.Equal("225", degrees.text);
            Assert.Equal("-", sign.text);
            Assert.Equal(225f, wheel.localEulerAngles.z, 2);
        }
    }
}
