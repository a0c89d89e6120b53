/*
 * Groups LEDs as a visual composite with no inputs; its only behaviour is linking each LED back to
 * this composite as parent.
 */
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects
{
    public class HIO_FlagLED : HumanInterfaceCompositeVisual
    {
        public HIO_FlagLED(float orientation, Vector3 position, SimDeviceVisualMapping visualMapping, 
            List<HIO_LED> HIOLEDs) : base(orientation, position, visualMapping, HIOLEDs)
        {
        }

        public override void SetParentOnHIOs()
        {
            foreach (var led in HIO_LEDs)
            {
                led.SetParentComposite(this);
            }
        }
    }
}
