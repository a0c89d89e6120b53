using UnityEngine;

/* Rotates something that atracts attention to the player. Useful for distant lamps for example.
 */
namespace Generic
{
    public class RotatorQuaternion : MonoBehaviour
    {
        public Vector3 rotation;

        private Vector3 rotationNew;

        // Use this for initialization
        private void Start()
        {
            rotationNew = transform.rotation.eulerAngles;
        }

        // Update is called once per frame
        private void FixedUpdate()
        {
            // rotation is added once per fixed step, so it acts as degrees per physics step and
            // does not depend on frame rate.
            rotationNew += rotation;
            transform.rotation = Quaternion.Euler(rotationNew);
        }
    }
}
