/*
 * Turns a raw 16-bit wheel position into a rotation centred on zero and pushes it to rotation
 * objects, wheel images and degree labels. SetWheelRotation works out the rotation in full turns,
 * then negates it into Euler degrees for every target. Rotation objects are always updated; the
 * image and text targets can be skipped with rotationObjectsOnly. The label for the minus sign
 * reads back the number label that was just written, so the order of steps matters.
 */
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace Mediators.Handlers
{
    [System.Serializable]
    public class CenterCalibrationHandler
    {
        [SerializeField] private Image[] wheelGraphics;
        [SerializeField] private List<WheelbaseRotationObject> rotationObjects;
        [SerializeField] private TextMeshProUGUI[] degreesTexts;
        [SerializeField] private TextMeshProUGUI[] degreesTextsEnd;
        [SerializeField] private TextMeshProUGUI[] degreesTextsStart;

        /// <summary>
        /// maxAngle in full turns: a maxAngle of 900 gives 2.5.
        /// </summary>
        private float rotationMaxFactor;
        private float normalizedRotationRange;
        /// <summary>
        /// Wheel rotation in turns, with zero at the centre of the input range.
        /// </summary>
        private float wheelRotation;
        private float wheelRotationEuler;

        public void SetWheelRotation(float input, float maxAngle, bool rotationObjectsOnly = false)
        {
            // Example with maxAngle 900: the factor is 2.5. A mid-range input normalizes to 0.5,
            // giving 0.5*2.5 - 1.25 = 0. A full-range input normalizes to 1, giving 1.25 turns,
            // which is 450 degrees.
            rotationMaxFactor = maxAngle / 360f;
            normalizedRotationRange = NormalizationUtil.GetNormalizedValue(input, 0, 65535);
            wheelRotation = (normalizedRotationRange * rotationMaxFactor) - (rotationMaxFactor / 2);
            wheelRotationEuler = wheelRotation * 360f;


            // Ignores readings whose magnitude is larger than a whole maxAngle's worth of turns,
            // so every target keeps its previous pose.
            if (Mathf.Abs(wheelRotation) > rotationMaxFactor) return;

            foreach (var obj in rotationObjects)
            {
                // The angle is negated so the graphic turns the opposite way to the sign of
                // wheelRotation.
                obj?.SetRotation(-wheelRotationEuler);
            }

            if (rotationObjectsOnly) return; //skips the old rendering style

            foreach (var graph in wheelGraphics)
            {
                if (graph == null) continue;
                graph.transform.eulerAngles = new Vector3(0, 0, -wheelRotationEuler);
            }

            var calculatedRotation = wheelRotation;

            // The number label shows magnitude only, and the sign goes to the degreesTextsStart
            // labels. The "0" format rounds to whole degrees.
            if (calculatedRotation < 0) calculatedRotation *= -1;
           
                
                
            float value = calculatedRotation * 360f;
            var txtNew = value.ToString("0");
            
            foreach (var txt in degreesTexts)
            {
                if (txt == null) continue;
                txt.text = txtNew;
            }

            foreach (var txt in degreesTextsEnd)
            {
                if (txt == null) continue;
                txt.text = "°";
            }

            foreach (var txt in degreesTextsStart)
            {
                if (txt == null) continue;
                // Re-reads the first number label so the minus appears only when the rounded value
                // is at least 1. For example, -0.4 degrees shows as "0" with no sign. This needs
                // degreesTexts[0] to exist and to hold the integer text set above.
                if (wheelRotation < 0 && int.Parse(degreesTexts[0].text) >= 1)
                {
                    txt.text = "-";
                }
                else
                {
                    txt.text = "";
                }
            }
        }

        public void AddRotationObject(WheelbaseRotationObject rotationObject)
        {
            // Appends to the serialized list, so later SetWheelRotation calls drive the new object
            // as well.
            rotationObjects.Add(rotationObject);
        }
    }
}
