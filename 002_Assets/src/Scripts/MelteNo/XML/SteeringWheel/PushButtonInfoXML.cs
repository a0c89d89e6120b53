/*
 * Holds the mode of one steering-wheel push button, copied from the button when built from a
 * device.
 */
using System;
using System.Xml.Serialization;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;

namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    [Serializable]
    [XmlRoot("PushButtonInfo")]
    public class PushButtonXML
    {
        [XmlElement("ButtonMode")] public ButtonMode mode;

        public PushButtonXML()
        {
        }

        public PushButtonXML(HIO_Button button)
        {
            mode = button.Mode;
        }
    }
}
