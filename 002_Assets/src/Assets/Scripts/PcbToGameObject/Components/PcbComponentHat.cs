/*
 * Inspector data for a hat switch that reports either as one HID hat input or as a set of HID
 * buttons, chosen by HIOHatType, plus the label text for each form.
 */
using System;
using System.Linq;
using MyBox;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;

namespace PcbToGameObject
{
    [System.Serializable]
    public class PcbComponentHat : PcbComponent
    {
        public SimDeviceInputMapping InputMapping;
        public HIOHatType HIOHatType;          

        /// <summary>
        /// Each mapping appears in the inspector only for its matching HIOHatType.
        /// </summary>
        [ConditionalField(nameof(HIOHatType), false, HIOHatType.HIDHat)]
        public HIDInputMapping HidInputMappingHat;          

        [ConditionalField(nameof(HIOHatType), false, HIOHatType.HIDButtons)]
        public HidInputMappingHatButton HidInputMappingHatButtons;           

        
        public override string GetVisualizationText()
        {
            // The button form shows the lowest to highest button index. LINQ Min and Max throw on
            // an empty list, so the list needs at least one entry.
            if (HIOHatType == HIOHatType.HIDButtons) 
                return $"Hat {InputMapping.Index}\n" +
                       $"Direction Buttons: {HidInputMappingHatButtons.HidButtonIndexes.Min(x => x.Index)} - {HidInputMappingHatButtons.HidButtonIndexes.Max(x => x.Index)}";

            return $"Hat {InputMapping.Index}\n" +
                   $"HID Index: {HidInputMappingHat.Index}";
        }
    }
}
