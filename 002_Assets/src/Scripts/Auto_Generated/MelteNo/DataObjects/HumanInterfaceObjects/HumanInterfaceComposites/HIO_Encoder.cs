/*
 * Models a relative rotary encoder as two HID buttons, one for each direction. Each refresh clears
 * both pulse flags and sets them from the buttons that are pressed. The button's CompositeIndex
 * selects the direction. It has no colour of its own.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public class HIO_Encoder : HumanInterfaceCompositeInput
    {
        public List<HIO_HIDButton> Buttons { get; }

        public bool PulsedMinus { get; private set; }
        public bool PulsedPlus { get; private set; }

        public HIO_Encoder(float orientation, Vector3 position, SimDeviceInputMapping inputMapping, 
            List<HIO_HIDButton> buttons, float LEDLuminosityScale = 1, bool SetLEDLuminosityScale = true, 
            List<HIO_LED> hioLeds = null) : base(orientation, position, inputMapping, LEDLuminosityScale, 
            SetLEDLuminosityScale, hioLeds)
        {
            Buttons = buttons;
        }

        public override void RefreshCompositeInput()
        {
            PulsedMinus = false;
            PulsedPlus = false;
            // CompositeIndex 0 means minus and 1 means plus. Other indices are ignored, and both
            // flags can be true in the same refresh.
            foreach (var button in Buttons)
            {
                if (button.Pressed == false)
                {
                    continue;
                }
                var index = button.CompositeIndex;
                switch (index)
                {
                    case 0:
                        PulsedMinus = true;
                        break;
                    case 1:
                        PulsedPlus = true;
                        break;
                }
            }
        }

        public override void SetParentOnHIOs()
        {
            foreach (var button in Buttons)
            {
                button.SetParentComposite(this);
            }
        }

        public override Color GetCurrentColor(HIO_LED led)
        {
            // Black is returned for every LED because the encoder itself drives no lighting.
            return Color.black;
        }
    }
}
