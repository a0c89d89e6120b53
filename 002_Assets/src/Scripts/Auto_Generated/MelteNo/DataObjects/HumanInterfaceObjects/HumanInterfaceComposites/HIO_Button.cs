/*
 * Models a single push button with optional LEDs, built on one HID button. RefreshCompositeInput
 * copies the raw HID pressed state. GetCurrentColor then picks the default or pressed colour from
 * that state, and the same colour is used for every LED. Mode changes are limited to the modes
 * passed at construction.
 */
using System.Collections.Generic;
using System.Linq;
using MyBox;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;
using VoCore.Logging;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public class HIO_Button : HumanInterfaceCompositeInput
    {
        public bool Pressed { get; private set; }
        public ButtonMode Mode { get; private set; }
        public List<HIO_LED> Leds { get; }
        public HIO_HIDButton HidButton { get; }
        public Color ColorPressed { get; private set; }
        public List<ButtonMode> SupportedButtonModes { get; private set; }

        public HIO_Button(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, List<HIO_LED> leds,
            List<ButtonMode> supportedButtonModes, HIO_HIDButton hidButton) :
            base(orientation, position, inputMapping, 1, true, leds)
        {
            Leds = leds;
            HidButton = hidButton;
            SupportedButtonModes = supportedButtonModes;
        }

        /// <summary>
        /// Rejects both an unchanged mode and any mode not in SupportedButtonModes; true means the
        /// mode was stored.
        /// </summary>
        public bool SetMode(ButtonMode mode)
        {
            if (mode == Mode || !SupportedButtonModes.Contains(mode))
            {
                return false;
            }
            Mode = mode;
            return true;
        }

        public void SetColorDefault(Color color)
        {
            ColorDefault = color;
        }

        public void SetColorPressed(Color color)
        {
            ColorPressed = color;
        }

        public void SetDefaultAndPressedColors(Color colorDefault, Color colorPressed)
        {
            SetColorDefault(colorDefault);
            SetColorPressed(colorPressed);
        }

        public override void RefreshCompositeInput()
        {
            // Pressed only changes here, so colours reflect the HID state as of the last refresh.
            Pressed = HidButton.Pressed;
        }

        public override void SetParentOnHIOs()
        {
            HidButton.SetParentComposite(this);
            foreach (var led in Leds)
            {
                led.SetParentComposite(this);
            }
        }

        /// <summary>
        /// The led argument is not used, so all LEDs of the button share one colour. Mode is not
        /// consulted either.
        /// </summary>
        public override Color GetCurrentColor(HIO_LED led)
        {
            if (!Pressed)
            {
                return ColorDefault;
            }
            return ColorPressed;
        }
    }
}
