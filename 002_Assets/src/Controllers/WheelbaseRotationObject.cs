/*
 * Turns one Transform to the wheelbase angle about each selected local axis, optionally mirrored,
 * and leaves the unselected axes at their current values.
 */
using System;
using UnityEngine;

namespace Mediators.Handlers
{
    /// <summary>
    /// An object turned with the wheelbase angle in the center calibration view, about the axes it is set to.
    /// </summary>
    [Serializable]
    public class WheelbaseRotationObject
    {
        [SerializeField] private Transform transform;
        [SerializeField] private bool rotX;
        [SerializeField] private bool rotY;
        [SerializeField] private bool rotZ;
        [SerializeField] private bool invertRot;

        public WheelbaseRotationObject(Transform transform, bool rotX, bool rotY, bool rotZ, bool invertRot)
        {
            this.transform = transform;
            this.rotX = rotX;
            this.rotY = rotY;
            this.rotZ = rotZ;
            this.invertRot = invertRot;
        }

        /// <summary>
        /// Example: with rotY and invertRot set, an angle of 30 gives local Euler angles (x, -30,
        /// z). A null transform makes the call do nothing.
        /// </summary>
        public void SetRotation(float angle)
        {
            if (transform == null)
                return;
            if (invertRot)
                angle = -angle;
            // The current angles are read first so that unselected axes keep their values. Unity
            // may report these values normalised into the range 0 to 360.
            Vector3 euler = transform.localEulerAngles;
            transform.localEulerAngles = new Vector3(rotX ? angle : euler.x, rotY ? angle : euler.y, rotZ ? angle : euler.z);
        }
    }
}
