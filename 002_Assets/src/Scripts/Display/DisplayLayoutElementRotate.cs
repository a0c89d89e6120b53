/*
 * Rotates an object about chosen local axes in proportion to a single float data value. Setup
 * records the starting local Euler angles. Each DataUpdated maps the normalised value onto the
 * enabled axes as an offset from that start, so rotation never builds up between updates.
 */
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using UnityEngine;

namespace Display
{
    public class DisplayLayoutElementRotate : DisplayLayoutElementBase
    {
        [SerializeField] private GameObject rotateObject;
        [SerializeField] private float maxRotX = 360.0f;
        [SerializeField] private float maxRotY = 360.0f;
        [SerializeField] private float maxRotZ = 360.0f;
        [SerializeField] private bool rotX;
        [SerializeField] private bool rotY;
        [SerializeField] private bool rotZ;
        [SerializeField] private bool invertRot;
        [SerializeField] private float normalizationFactorMin;
        [SerializeField] private float normalizationFactorMax = 1.0f;

        private float newRotX = 1.0f;
        private float newRotY = 1.0f;
        private float newRotZ = 1.0f;
        private Vector3 originalRotation;

        protected override void DataUpdated()
        {
            float normalizedData = NormalizationUtil.GetNormalizedValue(GameDataMediator.GetGameDataFloat(data[0]), normalizationFactorMin, normalizationFactorMax, true, false);
            if (invertRot)
            {
                normalizedData = -normalizedData;
            }
            // Axes that are not enabled are set to zero, not left at their starting angle.
            newRotX = 0.0f;
            newRotY = 0.0f;
            newRotZ = 0.0f;

            if (rotX)
            {
                // Example: a normalised value of 0.5 with maxRotY 360 and a starting y of 90 gives
                // 270; with invertRot the value becomes -0.5 and the result is -90.
                newRotX = normalizedData * maxRotX + originalRotation.x;
            }
            if (rotY)
            {
                newRotY = normalizedData * maxRotY + originalRotation.y;
            }
            if (rotZ)
            {
                newRotZ = normalizedData * maxRotZ + originalRotation.z;
            }
            rotateObject.transform.localEulerAngles = new Vector3(newRotX, newRotY, newRotZ);
        }

        protected override void Setup()
        {
            if (rotateObject == null)
            {
                rotateObject = gameObject;
                if (rotateObject == null)
                {
                    Debug.LogError($"{nameof(DisplayLayoutElementRotate)}- No rotation element found, disabling gameObject");
                    gameObject.SetActive(false);
                }
            }
            // Captured once, after the fallback to the component's own GameObject, and used as the
            // base for every later rotation.
            originalRotation = rotateObject.transform.localEulerAngles;
        }
    }
}
