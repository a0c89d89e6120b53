/*
 * Inspector data for a push button: sim input index, HID button mapping, LED indices, and
 * supported button modes, which start from ListUtil's populated ButtonMode list.
 */
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.Utils;

namespace PcbToGameObject
{
    [System.Serializable]
    public class PcbComponentPushButton : PcbComponent
    {
        public SimDeviceInputMapping InputMapping;
        public HIDInputMapping HidInputMapping;
        public List<ButtonMode> SupportedButtonModes = ListUtil.CreatePopulatedListOfEnums<ButtonMode>(); 
        public List<int> LEDIndices;

        public override string GetVisualizationText()
        {
            return $"Push {InputMapping.Index}\n" +
                   $"Button: {HidInputMapping.Index}";
        }
    }
}
