/*
 * Sets the object's world rotation to worldRotation at Start, and again each frame only when
 * everyFrame is set.
 */
using UnityEngine;

namespace UI
{
    public class RotateToWorldRotation : MonoBehaviour
    {
        [SerializeField] private bool everyFrame;
         [SerializeField]private Vector3 worldRotation = Vector3.zero;
        void Start()
        {
            transform.eulerAngles = worldRotation;
        }

        void Update()
        {
            if (everyFrame)
            {
                transform.eulerAngles = worldRotation;
                return;
            }
            // Without everyFrame the component disables itself after its first Update.
            enabled = false;
        }
    }
}
