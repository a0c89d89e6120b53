/*
 * Inspector data for a switch with pulsed minus and plus inputs, a middle button and four
 * directions. The directions report either as one HID hat or as a list of HID buttons, chosen by
 * HIOHatType. The label text lists all of these mappings for whichever form is chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine.Serialization;

namespace PcbToGameObject
{
    [System.Serializable]
    public class PcbComponentKinkySwitch : PcbComponent
    {
        public SimDeviceInputMapping InputMapping;

        /// <summary>
        /// These three mappings are used in both forms, unlike the hat and button-list mappings
        /// below.
        /// </summary>
        public HIDInputMapping HidInputMappingPulsedMinus;
        public HIDInputMapping HidInputMappingPulsedPlus;
        public HIDInputMapping HidInputMappingMiddle;

        public HIOHatType HIOHatType;            

        /// <summary>
        /// Each mapping appears in the inspector only when HIOHatType matches.
        /// </summary>
        [ConditionalField(nameof(HIOHatType), false, HIOHatType.HIDHat)]
        public HIDInputMapping HidInputMappingHat;          

        [ConditionalField(nameof(HIOHatType), false, HIOHatType.HIDButtons)]
        public HidInputMappingHatButton HidInputMappingHatButtons;  



        public override string GetVisualizationText()
        {
            // The direction buttons appear as a min–max index range, which needs a non-empty list,
            // since LINQ Min and Max throw on an empty list.
            if (HIOHatType == HIOHatType.HIDButtons)
                return $"Kinky Switch {InputMapping.Index}\n" +
                       $"Direction Buttons: {HidInputMappingHatButtons.HidButtonIndexes.Min(x => x.Index)} - {HidInputMappingHatButtons.HidButtonIndexes.Max(x => x.Index)}" +
                       $"\nMiddle Button: {HidInputMappingMiddle.Index}" +
                       $"\nMinus: {HidInputMappingPulsedMinus.Index}" +
                       $"\nPlus: {HidInputMappingPulsedPlus.Index}";

            return $"Kinky Switch {InputMapping.Index}\n" +
                   $"Hat: {HidInputMappingHat.Index}" +
                   $"\nMiddle Button: {HidInputMappingMiddle.Index}" +
                   $"\nMinus: {HidInputMappingPulsedMinus.Index}" +
                   $"\nPlus: {HidInputMappingPulsedPlus.Index}";
        }
        

    }

    /// <summary>
    /// Wraps the list of direction-button mappings so it can be serialized and shown as a single
    /// field.
    /// </summary>
    [Serializable]
    public class HidInputMappingHatButton
    {
        public List<HIDInputMapping> HidButtonIndexes;
    }
}
