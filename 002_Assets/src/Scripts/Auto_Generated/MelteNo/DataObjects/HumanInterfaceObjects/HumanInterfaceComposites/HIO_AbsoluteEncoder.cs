/*
 * Models a rotary encoder that also reports an absolute position and can light the LED at that
 * position. It extends HIO_Encoder: RefreshCompositeInput first reads the absolute-position
 * buttons, then lets the base class read the minus/plus pulses. The chosen position maps to an LED
 * index that GetCurrentColor compares against. A static flag is shared by all instances and
 * updated by a feature-change subscription. It gates whether that LED is highlighted.
 */
using System.Collections.Generic;
using MyBox;
using ServicesAndManagers;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;
using VoCore.Logging;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public class HIO_AbsoluteEncoder : HIO_Encoder
    {
        public List<HIO_HIDButton> Buttons { get; }
        public AbsoluteEncoderMode Mode { get; private set; }
        public Color ColorAbsolutePosition { get; private set; } = Color.white;
        public int Steps { get; }
        public int AbsolutePosition { get; private set; }
        public bool Pulsed { get; private set; }
        public bool SupportsActiveIndexLighting { get; private set; }
        /** currentActiveLed[ActivePosition]. */
        private int currentActiveLedIndex;
        /// <summary>
        /// Shared by every instance. The static constructor's event handler and each constructor's
        /// initial query both write it, so the last value received wins for all encoders.
        /// </summary>
        private static bool _featureShowActiveIndexEnabled;

        static HIO_AbsoluteEncoder()
        {
            FeatureManagementService.FeatureChangedEvent += FeatureManagementServiceOnFeatureChangedEvent;
        }

        public HIO_AbsoluteEncoder(float orientation, Vector3 position, SimDeviceInputMapping inputMapping,
            List<HIO_HIDButton> buttonsAbsolute, List<HIO_HIDButton> buttonsEncoder, int steps,
            List<HIO_LED> hioLeds, float LEDLuminosityScale, bool setLedLuminosityScale, bool supportsActiveIndexLighting) : base(orientation, position,
            inputMapping, buttonsEncoder, LEDLuminosityScale, setLedLuminosityScale, hioLeds)
        {
            Buttons = buttonsAbsolute;
            Steps = steps;
            SupportsActiveIndexLighting = supportsActiveIndexLighting;
            if (SupportsActiveIndexLighting)
            {
                // Sorting puts HIO_LEDs in the list's default order, so that position N selects
                // the Nth LED in that order.
                HIO_LEDs.Sort();
            }

            // Reads the current state of the feature once at construction; later changes arrive
            // through FeatureManagementServiceOnFeatureChangedEvent.
            FeatureManagementService.GetSettingWithAction(RaceHubFeatureType.DeviceSteeringWheelLEDRotaryLEDShowActiveIndex, (_, state) =>
            {
                _featureShowActiveIndexEnabled = state;
            });
        }

        private static void FeatureManagementServiceOnFeatureChangedEvent(object sender, KeyValuePair<RaceHubFeatureType, bool> e)
        {
            // The event carries every feature change, so all other feature keys are ignored.
            if (e.Key != RaceHubFeatureType.DeviceSteeringWheelLEDRotaryLEDShowActiveIndex)
            {
                return;
            }
            _featureShowActiveIndexEnabled = e.Value;
        }

        /// <summary>
        /// Returns true only when the mode actually changes, so callers can react to real changes
        /// only.
        /// </summary>
        public bool SetMode(AbsoluteEncoderMode mode)
        {
            if (mode == Mode)
            {
                return false;
            }
            Mode = mode;
            return true;
        }

        /// <summary>
        /// Returns false for an unchanged position and skips the LED lookup; otherwise it updates
        /// the highlighted LED too.
        /// </summary>
        public bool SetAbsolutePosition(int absolutePosition)
        {
            if (absolutePosition == AbsolutePosition)
            {
                return false;
            }
            AbsolutePosition = absolutePosition;
            SetCurrentActiveLedIndex();
            return true;
        }

        public void SetColorDefault(Color color)
        {
            ColorDefault = color;
        }

        public override void RefreshCompositeInput()
        {
            // Pulsed is cleared every refresh, so it is true only in refreshes where an absolute
            // button is pressed.
            Pulsed = false;
            // The first pressed button in list order wins. For example, if buttons with
            // CompositeIndex 2 and 5 are both pressed and 2 comes first, AbsolutePosition becomes
            // 2.
            foreach (var button in Buttons)
            {
                if (button.Pressed)
                {
                    var index = button.CompositeIndex;
                    AbsolutePosition = index;
                    SetCurrentActiveLedIndex();
                    Pulsed = true;
                    break;
                }
            }
            base.RefreshCompositeInput();
        }
        private void SetCurrentActiveLedIndex()
        {
            // If the position is past the last LED, for example 6 with 5 LEDs, the previous index
            // is kept.
            if (SupportsActiveIndexLighting && HIO_LEDs.Count > AbsolutePosition)
            {
                currentActiveLedIndex = HIO_LEDs[AbsolutePosition].Index;
            }
        }

        public override void SetParentOnHIOs()
        {
            foreach (var button in Buttons)
            {
                button.SetParentComposite(this);
            }
            foreach (var led in HIO_LEDs)
            {
                led.SetParentComposite(this);
            }
            base.SetParentOnHIOs();
        }

        public override Color GetCurrentColor(HIO_LED led)
        {
            // The highlight needs four things: a matching LED, a mode other than Off, hardware
            // support, and the shared feature flag. Any failing condition falls back to
            // ColorDefault.
            if (led.Index == currentActiveLedIndex && Mode != AbsoluteEncoderMode.Off && SupportsActiveIndexLighting && _featureShowActiveIndexEnabled)
            {
                return ColorAbsolutePosition;
            }
            return ColorDefault;
        }
    }
}
