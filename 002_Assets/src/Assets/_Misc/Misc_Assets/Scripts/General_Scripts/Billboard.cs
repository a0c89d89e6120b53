/*
 * Turns this object toward a camera every LateUpdate, after Update has moved things. It can keep
 * chosen Euler axes at their prior values, and it can switch to a different facing when something
 * blocks the line to the camera. Without an assigned camera it uses the main camera, and it
 * disables itself when none is set.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {
    public Transform cam;

    Vector3 tempEuler, tempEulerLookAt, tempEulerNewPos;
    public bool lockX, lockY, lockZ;
    public bool UseLocalSpace;
    float tempEulerNewPosX, tempEulerNewPosY, tempEulerNewPosZ;


    public bool visibilityCheck;
    RaycastHit hit;

    void Start () {
        if(cam == null)
        {
            cam = Camera.main.gameObject.transform;
        }
	}

    void LateUpdate()
    {
        if (cam == null)
        {
            enabled = false;
            Debug.LogWarning("Billboard couldn't find camera. Did you forget to set it?");
            return;
        }
        // The line counts as blocked when the linecast hits anything other than the camera's own
        // object. The object then gets a forward axis pointing away from the camera, while the
        // other paths point it at the camera.
        if (visibilityCheck && Physics.Linecast(transform.position, cam.position, out hit) && hit.transform.gameObject.GetInstanceID() != cam.gameObject.GetInstanceID())
        {
            transform.rotation = Quaternion.LookRotation(transform.position - cam.position);
            return;
        }

        if (!lockX && !lockY && !lockZ)
        {
            transform.LookAt(cam);
            return;
        }

        if(UseLocalSpace)
        {
            tempEuler = transform.localEulerAngles;
        }
        else
        {
            tempEuler = transform.eulerAngles;
        }

        // Rotates fully first, then restores each locked axis from the angles saved before, in
        // local or world Euler terms according to UseLocalSpace.
        transform.LookAt(cam);

        if(UseLocalSpace)
        {
            tempEulerLookAt = transform.localEulerAngles;
        }
        else
        {
            tempEulerLookAt = transform.eulerAngles;
        }

        if (lockX)
        {
            tempEulerNewPosX = tempEuler.x;
        }
        else
        {
            tempEulerNewPosX = tempEulerLookAt.x;
        }
        if (lockY)
        {
            tempEulerNewPosY = tempEuler.y;
        }
        else
        {
            tempEulerNewPosY = tempEulerLookAt.y;
        }
        if (lockZ)
        {
            tempEulerNewPosZ = tempEuler.z;
        }
        else
        {
            tempEulerNewPosZ = tempEulerLookAt.z;
        }
        tempEulerNewPos.Set(tempEulerNewPosX, tempEulerNewPosY, tempEulerNewPosZ);
        if(UseLocalSpace)
        {
            transform.localEulerAngles = tempEulerNewPos;
        }
        else
        {
            transform.eulerAngles = tempEulerNewPos;
        }
    }
}
