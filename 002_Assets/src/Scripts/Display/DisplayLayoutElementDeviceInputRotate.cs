/*
 * Rotates an object's local Euler angles on the chosen axes in proportion to the input, or hands
 * the object to WheelbaseDataMediator for wheelbase-driven rotation. Setup records the original
 * local rotation and registers the object when rotateByWheelbase is set. Otherwise, each
 * InputUpdated maps the input back to a raw value with normalizationFactorMin and
 * normalizationFactorMax. It then scales that value by each axis's maximum angle and adds the
 * original angle.
 */
using UI;
using UnityEngine;
using Race_Hub_Scripts.Services.SimData;

public class DisplayLayoutElementDeviceInputRotate : DisplayLayoutElementDeviceInputBase //only one of these per game object ever! its not just one input!
{
    [SerializeField] private GameObject rotateObject;
    [SerializeField] private float maxRotX = 360;
    [SerializeField] private float maxRotY = 360;
    [SerializeField] private float maxRotZ = 360;
    [SerializeField] private bool rotX;
    [SerializeField] private bool rotY;
    [SerializeField] private bool rotZ;
    [SerializeField] private bool invertRot;

    /// <summary>
    /// Upper bound passed to GetRawValue. Together with normalizationFactorMin, it sets the range
    /// the input is mapped back into.
    /// </summary>
    [SerializeField] private float normalizationFactorMax = 1;
    private Vector3 originalRotation;
    private float newRotX = 1f;
    private float newRotY = 1f;
    private float newRotZ = 1f;

    // Determines if only the rally/arcade rotations are applied if mode is enabled
    private bool onlyIfRotationalElementsEnabled = true;

    [SerializeField] private bool rotateByWheelbase;
    [SerializeField] private float normalizationFactorMin;
    public float currentInput;

    protected override void Setup()
    {
        // Falls back to this component's own GameObject when no rotate object is assigned.
        if (rotateObject == null)
        {
            rotateObject = gameObject;
            if (rotateObject == null)
            {
                Debug.LogError("DisplayLayoutElementRotate- No rotation element found, disabling gameObject");
                gameObject.SetActive(false);
            }
        }

        // Local angles are stored so that each update adds the input-driven rotation to this
        // baseline instead of accumulating on top of previous frames.
        originalRotation = rotateObject.transform.localEulerAngles;

        if (rotateByWheelbase)
        {
            // Registered once at Setup. InputUpdated then returns early in this mode, so the
            // object is not also written from here.
            WheelbaseDataMediator.AddCenterCalibrationRotationObject(rotateObject, rotX, rotY, rotZ, invertRot);
        }
    }

    protected override void InputUpdated(float input)
    {
        if (rotateByWheelbase)
            return;

        // Kept public so the current raw value can be read from outside.
        currentInput = NormalizationUtil.GetRawValue(input, normalizationFactorMin, normalizationFactorMax);

        if (invertRot)
        {
            currentInput = -currentInput;
        }
        // Every axis is reset to 0 on each call. Axes that are not selected, and all axes while
        // rotational mode is off, end at 0 rather than at their original angle.
        newRotX = 0;
        newRotY = 0;
        newRotZ = 0;
        if (!onlyIfRotationalElementsEnabled || MediatorDisplayLayout.GetRotationalModeEnabled())
        {
            if (rotX)
            {
                // Example: maxRotX 360, original x 10 and currentInput 0.25 give 0.25 × 360 + 10 =
                // 100 degrees.
                newRotX = currentInput * maxRotX + originalRotation.x;
            }

            if (rotY)
            {
                newRotY = currentInput * maxRotY + originalRotation.y;
            }

            if (rotZ)
            {
                newRotZ = currentInput * maxRotZ + originalRotation.z;
            }
        }

        rotateObject.transform.localEulerAngles = new Vector3(newRotX, newRotY, newRotZ);
    }
}
