using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    /// <summary>
    /// Composite type of input, combines 2 buttons (which are usually 2 HID raw buttons) to give 1 input
    /// </summary>
    public class HIO_RockerSwitch : HumanInterfaceCompositeInput
    {
        /// <summary>
        /// Buttons the <see cref="HIO_RockerSwitch"/> is made out of, which give a single output
        /// </summary>
        public List<HIO_Button> Buttons { get; }
        /// <summary>
        /// The current mode the buttons are in
        /// </summary>
        public ButtonMode Mode { get; private set; }
        
        /// <summary>
        /// The color we'll set to when any of the buttons are pressed
        /// </summary>
        public Color ColorPressed { get; private set; }

        /// <summary>
        /// Is the minus button of the switch pressed
        /// </summary>
        public bool PressedMinus { get; private set; }

        /// <summary>
        /// Is the plus button of the switch pressed
        /// </summary>
        public bool PressedPlus { get; private set; }

        /// <summary>
        /// Passes luminosity scale 1 with the flag on, so the base sets every given LED to full
        /// luminosity. The buttons list is kept by reference, not copied.
        /// </summary>
        public HIO_RockerSwitch(float orientation, Vector3 position, SimDeviceInputMapping inputMapping,
            List<HIO_Button> buttons, List<HIO_LED> hioLeds) : base(orientation, position, inputMapping, 1f, true,
            hioLeds)
        {
            Buttons = buttons;
        }

        /// <summary>
        /// Mode the rocker switch buttons are in
        /// </summary>
        /// <param name="mode"></param>
        public bool SetMode(ButtonMode mode)
        {
            // The guard is on the switch's own mode. If it matches, the buttons are not updated,
            // even when a button's own mode differs.
            if (mode == Mode)
                return false;
            
            Mode = mode;
            foreach (HIO_Button button in Buttons)
                button.SetMode(mode);

            return true;
        }

        /// <summary>
        /// Set the default color for the rocker switch buttons
        /// </summary>
        /// <param name="color"></param>
        public void SetColorDefault(Color color)
        {
            // No change check; the color is always pushed to every button.
            ColorDefault = color;
            foreach (HIO_Button button in Buttons)
                button.SetColorDefault(color);
        }

        /// <summary>
        /// Set the pressed color for the rocker switch buttons
        /// </summary>
        /// <param name="color"></param>
        public void SetColorPressed(Color color)
        {
            // Also always pushed to every button, even when unchanged.
            ColorPressed = color;
            foreach (HIO_Button button in Buttons)
                button.SetColorPressed(color);
        }

        public void SetDefaultAndPressedColors(Color colorDefault, Color colorPressed)
        {
            SetColorDefault(colorDefault);
            SetColorPressed(colorPressed);
        }

        /// <summary>
        /// Get the current state of buttons and update our internal representation accordingly
        /// </summary>
        public override void RefreshCompositeInput()
        {
            // Reset first, so a side with no matching button reads as unpressed instead of keeping
            // its last state.
            PressedMinus = false;
            PressedPlus = false;
            
            foreach (HIO_Button button in Buttons)
            {
                button.RefreshCompositeInput();
                
                // Index 0 is minus and 1 is plus. Other indices are refreshed but ignored, and if
                // two buttons share an index, the last one in the list wins.
                switch (button.InputMapping.Index)
                {
                    case 0:
                        PressedMinus = button.Pressed;
                        break;
                    case 1:
                        PressedPlus = button.Pressed;
                        break;
                }
            }
        }

        /// <summary>
        /// Set ourself as the parent for all buttons
        /// </summary>
        public override void SetParentOnHIOs()
        {
            foreach (HIO_Button button in Buttons)
            {
                // Parent first, then recurse so each button links its own children.
                button.SetParentComposite(this);
                button.SetParentOnHIOs();
            }
        }
        
        /// <summary>
        /// The rocker switch has no color of its own, the buttons carry the colors, so this is always black
        /// </summary>
        /// <param name="led">Unused</param>
        /// <returns></returns>
        public override Color GetCurrentColor(HIO_LED led)
        {
            return Color.black;
        }
    }
}
