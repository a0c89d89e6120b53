/*
 * Rotates this object each frame from mouse movement: horizontal motion turns it about Y and
 * vertical motion about X, each scaled by its speed.
 */
using UnityEngine;

public class RotateObj : MonoBehaviour
{

    public float horizontalSpeed = 2.0f;
    public float verticalSpeed = 2.0f;
    // Update is called once per frame
    void Update () {
        float h = horizontalSpeed * Input.GetAxis("Mouse X");
        float v = verticalSpeed * Input.GetAxis("Mouse Y");
        transform.Rotate(v, h, 0);
    }
}
