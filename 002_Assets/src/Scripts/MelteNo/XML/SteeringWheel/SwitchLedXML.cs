/*
 * Stores the active and inactive LED colors of one rocker-switch slot. The device constructor
 * takes them from the switch's pressed and default colors, each wrapped in LedColor with the
 * constant 128.
 */
using System;
using System.Xml.Serialization;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;

namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    [Serializable]
    [XmlRoot("SwitchLed")]
    public class SwitchButtonLedXML
    {
        [XmlElement("ActiveColor")] public LedColor activeColor;
        [XmlElement("InactiveColor")] public LedColor inactiveColor;

        public SwitchButtonLedXML()
        {
        }

        public SwitchButtonLedXML(HIO_RockerSwitch led)
        {
            activeColor = new LedColor(led.ColorPressed, 128);
            inactiveColor = new LedColor(led.ColorDefault, 128);
        }
    }
}
