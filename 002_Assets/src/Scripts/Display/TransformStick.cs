/*
 * Pins an object's world position, world rotation and local scale to the values captured in
 * OnEnable, reapplying them from Update, LateUpdate and/or OnGUI as the flags select. This undoes
 * changes made to the transform in between. Only OnGUI is on by default.
 */
using UnityEngine;

public class TransformStick : MonoBehaviour
{
    private Vector3 position;
    private Quaternion rotation;
    private Vector3 scale;

    [SerializeField] private bool stickPosition = true;
    [SerializeField] private bool stickRotation = true;
    [SerializeField] private bool stickScale = true;

    [SerializeField] private bool onUpdate;
    [SerializeField] private bool onLateUpdate;
    [SerializeField] private bool onGui = true;

    /// <summary>
    /// The values are captured again on every enable, so a disabled and re-enabled object sticks to
    /// where it was at that moment.
    /// </summary>
    private void OnEnable()
    {
        position = transform.position;
        rotation = transform.rotation;
        scale = transform.localScale;
    }

    private void Update()
    {
        if (onUpdate)
        {
            Stick();
        }
    }

    /// <summary>
    /// Unity can call OnGUI several times per frame, once per GUI event, so the transform is reset
    /// on each of those calls.
    /// </summary>
    private void OnGUI()
    {
        if (onGui)
        {
            Stick();
        }
    }

    private void LateUpdate()
    {
        if (onLateUpdate)
        {
            Stick();
        }
    }

    private void Stick()
    {
        if (stickPosition)
        {
            transform.position = position;
        }

        if (stickRotation)
        {
            transform.rotation = rotation;
        }

        if (stickScale)
        {
            transform.localScale = scale;
        }
    }
}
