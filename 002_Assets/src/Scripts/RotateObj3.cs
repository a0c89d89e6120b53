/*
 * Tilts the object about its own X axis while the left mouse button is held, relative to the
 * rotation captured at the press.
 */
using UnityEngine;

public class RotateObj3 : MonoBehaviour
{

    private float ScreenWidth;
    private float ScreenHeight;
    private Vector3 PressPoint;
    private Quaternion StartRotation;

    // Use this for initialization
    void Start()
    {
        ScreenWidth = Screen.width;
        ScreenHeight = Screen.height;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            PressPoint = Input.mousePosition;
            StartRotation = transform.rotation;
        }
        else
        if (Input.GetMouseButton(0))
        {
            float diffHorizontal = (Input.mousePosition - PressPoint).y;
            // Vertical drag is taken as a fraction of screen height times 360 degrees, so dragging
            // half the screen turns 180 degrees.
            transform.rotation = StartRotation * Quaternion.Euler(Vector3.left * (diffHorizontal / ScreenHeight) * 360);
        }
    }
}
