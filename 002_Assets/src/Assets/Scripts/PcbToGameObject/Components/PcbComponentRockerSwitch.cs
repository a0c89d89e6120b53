/*
 * Inspector data for a rocker switch with separate minus and plus HID mappings and LED lists. The
 * label text calls the minus side Inwards and the plus side Outwards.
 */
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.Utils;

namespace PcbToGameObject
{
    [System.Serializable]
    public class PcbComponentRockerSwitch : PcbComponent
    {
        public SimDeviceInputMapping InputMapping;
        public HIDInputMapping HidInputMappingMinus;
        public HIDInputMapping HidInputMappingPlus;
        public List<ButtonMode> SupportedButtonModes = ListUtil.CreatePopulatedListOfEnums<ButtonMode>(); 
        public List<int> LEDIndicesMinus;
        public List<int> LEDIndicesPlus;

        public override string GetVisualizationText()
        {
            return $"Rocker Switch {InputMapping.Index}\n" +
                   $"Inwards: {HidInputMappingMinus.Index}\n" +
                   $"Outwards: {HidInputMappingPlus.Index}";
        }
    }
}
