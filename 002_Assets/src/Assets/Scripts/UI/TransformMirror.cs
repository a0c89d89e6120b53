/*
 * Copies selected world-position axes of mirrorTarget, plus mirrorOffset, onto mirrorObject,
 * either in OnGUI or in LateUpdate depending on the onGUI flag. Axes that are not selected keep
 * the object's own value.
 */
using UnityEngine;

namespace UI
{
    public class TransformMirror : MonoBehaviour
    {
        [SerializeField] Transform mirrorObject;
        [SerializeField] Transform mirrorTarget;
        [SerializeField] private bool onGUI;
        [SerializeField] private Vector3 mirrorOffset;
        
        private Vector3 mirrorPos;
        
        public bool mirrorPosX;
        public bool mirrorPosY;
        public bool mirrorPosZ;
        
        /// <summary>
        /// OnGUI can run several times per frame; the copy is the same each time.
        /// </summary>
        private void OnGUI()
        {
            if (!onGUI)
            {
                return;
            }
            
            TransformMirrorObject();
        }

        /// <summary>
        /// Exactly one of the two callbacks does the copy, chosen by onGUI.
        /// </summary>
        private void LateUpdate()
        {
            if (onGUI)
            {
                return;
            }
            
            TransformMirrorObject();
        }

        private void TransformMirrorObject()
        {
            // Example: target (5,2,0), offset (1,0,0) and only mirrorPosX set move the object's x
            // to 6.
            mirrorPos = mirrorTarget.position + mirrorOffset;
            
            if (mirrorPosX)
            {
                mirrorObject.position = new Vector3(mirrorPos.x,
                    mirrorObject.position.y,
                    mirrorObject.position.z);
            }

            if (mirrorPosY)
            {
                mirrorObject.position = new Vector3(mirrorObject.position.x,
                    mirrorPos.y,
                    mirrorObject.position.z);
            }

            if (mirrorPosZ)
            {
                mirrorObject.position = new Vector3(mirrorObject.position.x,
                    mirrorObject.position.y,
                    mirrorPos.z);
            }
        }
    }
}
