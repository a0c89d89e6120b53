/*
 * Holds the pressed state of one HID button, built with a Button-typed HID mapping at the given
 * index.
 */
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs
{
    public class HIO_HIDButton : HumanInterfaceInput
    {
        /// <summary>
        /// Is the button pressed currently
        /// </summary>
        public bool Pressed { get; private set; }
        
        public HIO_HIDButton(float orientation, Vector3 position, int hidMappingIndex, int compositeIndex) : base(orientation, position, new HIDInputMapping(HIDInputType.Button, hidMappingIndex), compositeIndex)
        {
        }

        public bool SetPressed(bool pressed)
        {
            // Returns false when the state is unchanged, so a true result always marks a switch
            // between pressed and released.
            if (pressed == Pressed)
                return false;
            
            Pressed = pressed;
            return true;
        }
    }
}
