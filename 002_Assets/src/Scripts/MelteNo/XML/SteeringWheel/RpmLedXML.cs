/*
 * Stores one RPM LED's active and blink thresholds and colors for a steering-wheel profile. When
 * built from a device LED, each color is wrapped in LedColor with the constant 128. The wheel
 * profile's ValidateValues later rescales these thresholds and converts these colors for older
 * profiles.
 */
using System;
using System.Xml.Serialization;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;

namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    [Serializable]
    [XmlRoot("RpmLed")]
    public class RpmLedXML
    {
        [XmlElement("ActiveValue")] public float activeLimit;

        [XmlElement("BlinkValue")] public float blinkLimit;

        [XmlElement("ActiveColor")] public LedColor activeColor;

        [XmlElement("BlinkColor")] public LedColor blinkColor;

        public RpmLedXML()
        {
        }

        public RpmLedXML(HIO_RPMLED led)
        {
            activeLimit = led.ActiveLimit;
            blinkLimit = led.BlinkLimit;
            activeColor = new LedColor(led.ColorActive, 128);
            blinkColor = new LedColor(led.ColorBlink, 128);
        }
    }
}
