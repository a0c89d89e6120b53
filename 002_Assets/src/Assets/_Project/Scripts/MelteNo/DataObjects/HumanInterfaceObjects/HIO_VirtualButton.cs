/*
 * Models a button driven by a single HID button and no other child objects. Linking parents here
 * only makes that HID button's ParentInput and Parent point back at this object.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.HumanInterfaceInputs;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public class HIO_VirtualButton : HIO_Button
    {
        public HIO_VirtualButton(float orientation, Vector3 position, SimDeviceInputMapping inputMapping,
            List<ButtonMode> supportedButtonModes, HIO_HIDButton hidButton) : 
            base(orientation, position, inputMapping, null, supportedButtonModes, hidButton)
        {
        }

        /// <summary>
        /// Set composite parent on <see cref="HIO_HIDButton"/>
        /// </summary>
        public override void SetParentOnHIOs()
        {
            // Unlike the rocker switch, there are no nested buttons to recurse into, so this one
            // call completes the linking.
            HidButton.SetParentComposite(this);
        }
    }
}
