/*
 * Scales a transform on the chosen axes by the input, relative to the local scale captured in
 * Setup. Axes that are not selected keep a factor of 1, so they stay at their original size.
 */
using UnityEngine;

public class DisplayLayoutElementDeviceInputScale : DisplayLayoutElementDeviceInputBase
{
    [SerializeField] private Transform transformObj;
    [SerializeField] private bool x;
    [SerializeField] private bool y;
    [SerializeField] private bool z;
    /// <summary>
    /// Per-axis factors start at 1 and are kept between calls. Only the selected axes are
    /// overwritten.
    /// </summary>
    private float currentX = 1f;
    private float currentY = 1f;
    private float currentZ = 1f;
    public Vector3 originalScale;

    public float currentInput;

    protected override void InputUpdated(float input)
    {
        currentInput = input;

        if (x)
        {
            currentX = currentInput;
        }

        if (y)
        {
            currentY = currentInput;
        }

        if (z)
        {
            currentZ = currentInput;
        }

        // Example: original scale (2, 2, 2), input 0.5, and only x selected give (1, 2, 2).
        transformObj.localScale = new Vector3(currentX * originalScale.x, currentY * originalScale.y, currentZ * originalScale.z);
    }

    protected override void Setup()
    {
        if (transformObj == null)
        {
            // Falls back to this GameObject's own Transform when none is assigned.
            transformObj = gameObject.GetComponent<Transform>();
            if (transformObj == null)
            {
                Debug.LogError("Can't get transform component. Disabling self.");
                enabled = false;
                return;
            }
        }

        // Captured once, so every update scales from the Start-time size rather than compounding.
        originalScale = transformObj.localScale;
    }
}
