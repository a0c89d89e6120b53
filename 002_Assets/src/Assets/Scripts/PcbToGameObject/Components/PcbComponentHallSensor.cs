/*
 * Inspector data for a hall-sensor paddle on a PCB: its sim input index, HID button mapping and an
 * optional axis mapping, plus the label text and offset used to draw it.
 */
using MyBox;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using UnityEngine.Serialization;

namespace PcbToGameObject
{
    [System.Serializable]
    public class PcbComponentHallSensor : PcbComponent
    {
        [FormerlySerializedAs("inputMapping")]
        public SimDeviceInputMapping InputMapping;
        public HIDInputMapping hidInputMappingButton;
        /// <summary>
        /// Hidden in the inspector when paddleMode is Button, which matches the label text showing
        /// the axis only in other modes.
        /// </summary>
        [ConditionalField(nameof(paddleMode), true, PaddleMode.Button)]
        public HIDInputMapping hidInputMappingAxis;
        public PaddleMode paddleMode;
        public HIDInputRangeType hidInputRange;


        public override string GetVisualizationText()
        {
            string axisString = paddleMode == PaddleMode.Button ? "" : $"\nAxis: {hidInputMappingAxis.Index}";

            return $"Paddle {InputMapping.Index}\n" +
                   $"Button: {hidInputMappingButton.Index}{axisString}";
        }

        public override UnityEngine.Vector3 GetVisualizationPositionOffset()
        {
            // The same fixed offset is returned for every hall sensor.
            return new UnityEngine.Vector3(45, 0, 0);
        }
    }
}
