/*
 * Inspector data for a virtual button: sim input index, HID mapping and supported button modes. It
 * has no LED indices, and its label text begins with "Push".
 */
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.Utils;

namespace PcbToGameObject
{
    [System.Serializable]
    public class PcbComponentVirtualButton : PcbComponent
    {
        public SimDeviceInputMapping InputMapping;
        public HIDInputMapping HidInputMapping;
        public List<ButtonMode> SupportedButtonModes = ListUtil.CreatePopulatedListOfEnums<ButtonMode>(); 

        public override string GetVisualizationText()
        {
            return $"Push {InputMapping.Index}\n" +
                   $"VirtualButton: {HidInputMapping.Index}";
        }
    }
}
