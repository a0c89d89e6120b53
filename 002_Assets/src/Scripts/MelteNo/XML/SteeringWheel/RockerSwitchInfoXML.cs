/*
 * Holds the minus and plus button modes of one rocker switch; the device constructor fills both
 * from the switch's single Mode property.
 */
using System;
using System.Xml.Serialization;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;

namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    [Serializable]
    [XmlRoot("RockerSwitchInfo")]
    public class RockerSwitchXML
    {
        [XmlElement("ModeSwitchMinus")] public ButtonMode modeMinus;

        [XmlElement("ModeSwitchPlus")] public ButtonMode modePlus;

        public RockerSwitchXML()
        {
        }

        public RockerSwitchXML(HIO_RockerSwitch rockerSwitch)
        {
            modeMinus = rockerSwitch.Mode;
            modePlus = rockerSwitch.Mode;
        }
    }
}
