/*
 * Adds rotation to the local Euler angles every physics step, not every frame.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    public Vector3 rotation;

    private void FixedUpdate()
    {
        transform.localEulerAngles += rotation;
    }

    public void SetRotationY(float y)
    {
        rotation = new Vector3(rotation.x, y, rotation.z);
    }
}
