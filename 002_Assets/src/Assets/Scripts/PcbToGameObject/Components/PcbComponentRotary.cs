/*
 * Inspector data for a rotary encoder that has one absolute HID button per step plus pulsed minus
 * and plus inputs. An inspector button fills the absolute mappings from a start index and step
 * count, and the label text shows that range.
 */
using System.Collections.Generic;
using MyBox;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine;

namespace PcbToGameObject
{
    [System.Serializable]
    public class PcbComponentRotary : PcbComponent
    {
        public SimDeviceInputMapping InputMapping;
        /// <summary>
        /// First HID button index for GenerateAbsoluteHidInputMappings; it is not read elsewhere in
        /// this class.
        /// </summary>
        public int HidInputMappingAbsoluteStartIndex;
        public List<HIDInputMapping> HidInputMappingsAbsolute;
        public HIDInputMapping HidInputMappingPulsedMinus;
        public HIDInputMapping HidInputMappingPulsedPlus;
        public int Steps;
        public List<int> LEDIndices;

        public bool SupportsActiveIndexLighting;
        public bool SetLEDLuminosityScale;
        [ConditionalField(nameof(SetLEDLuminosityScale))]
        [Range(0,1f)]
        public float LEDLuminosityScale = 1f;


        /// <summary>
        /// Rebuilds the list with Steps consecutive button indices; for example, Steps 12 and start
        /// 20 give indices 20 to 31. A Steps value of zero or less leaves the list empty.
        /// </summary>
        [ButtonMethod(ButtonMethodDrawOrder.AfterInspector)]
        public void GenerateAbsoluteHidInputMappings()
        {
            
            HidInputMappingsAbsolute = new List<HIDInputMapping>();
            for (int i = 0; i < Steps; i++)
            {
                HIDInputMapping mapping =
                    new HIDInputMapping(HIDInputType.Button, i + HidInputMappingAbsoluteStartIndex);
                HidInputMappingsAbsolute.Add(mapping);
            }
        }

        public override string GetVisualizationText()
        {
            // Reads the first and last absolute mappings, so the list must hold at least one
            // entry, for example after running the generate button.
            return $"Rotary {InputMapping.Index}\n" +
                    $"Absolute: {HidInputMappingsAbsolute[0].Index} - {HidInputMappingsAbsolute[^1].Index}" +
                   $"\nMinus: {HidInputMappingPulsedMinus.Index}" +
                   $"\nPlus: {HidInputMappingPulsedPlus.Index}";
        }
        
    }
}
