/*
 * XML shapes for steering-wheel LED colors, one for push buttons and one for rotary encoders. Each
 * holds an active and an inactive LedColor, filled from the live control with brightness fixed at
 * 128.
 */
using System;
using System.Xml.Serialization;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;

namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    [Serializable]
    [XmlRoot("ButtonLed")]
    public class PushButtonLedXML
    {
        [XmlElement("ActiveColor")]
        public LedColor activeColor;  
        [XmlElement("InactiveColor")]
        public LedColor inactiveColor;

        public PushButtonLedXML() { }
        
        /// <summary>
        /// The pressed color becomes the active color and the default color the inactive one.
        /// </summary>
        public PushButtonLedXML(HIO_Button led)
        {
            activeColor = new LedColor(led.ColorPressed, ledBrightness: 128);
            inactiveColor = new LedColor(led.ColorDefault, ledBrightness: 128);
        }
    }
    
    [Serializable]
    [XmlRoot("RotaryLed")]
    public class AbsoluteEncoderLedXml
    {
        [XmlElement("ActiveColor")]
        public LedColor activeColor;  
        [XmlElement("InactiveColor")]
        public LedColor inactiveColor;
        
        public AbsoluteEncoderLedXml() { }
        
        /// <summary>
        /// Both entries take the encoder's default color; the inactive one is copied from the
        /// active one.
        /// </summary>
        public AbsoluteEncoderLedXml(HIO_AbsoluteEncoder absoluteEncoder)
        {
            activeColor = new LedColor(absoluteEncoder.ColorDefault, ledBrightness: 128); //Use active brightness here for preview of brightness in GUI.
            inactiveColor = activeColor;
        }
    }
}
