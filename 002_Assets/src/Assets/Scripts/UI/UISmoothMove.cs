/*
 * Eases a RectTransform toward a destination's world position each frame, on both axes or on one.
 * Setting a new object or destination clears doneMoving and re-enables the component. Once within
 * 0.001 units the object snaps to the destination and, unless alwaysEnabled, the component
 * disables itself until set again.
 */
using UnityEngine;

namespace UI
{
    public class UISmoothMove : MonoBehaviour
    {
        [SerializeField] private float movementFactorPerSecond = 10f;
        [SerializeField] private RectTransform destination;
        [SerializeField] private RectTransform objToMove;
        [SerializeField] bool alwaysEnabled;

        public bool moveXAxis = true;
        public bool moveYAxis = true;

        private bool doneMoving = false;
        
        void Update()
        {
            // With alwaysEnabled the component stays on after arriving and keeps easing, so it
            // follows a moving destination.
            if (doneMoving && !alwaysEnabled)
            {
                return;
            }
            UpdatePosition2D();
        }

        public void SetObjectToMove(RectTransform obj)
        {
            objToMove = obj;
            doneMoving = false;
            
            if (alwaysEnabled)
            {
                return;
            }
            
            enabled = true;
        }

        public void SetDestination(RectTransform dest)
        {
            destination = dest;
            doneMoving = false;
            
            if (alwaysEnabled)
            {
                return;
            } 
            
            enabled = true;
        }

        public void SetMoveFactorPerSecond(float moveFactor)
        {
            // The factor is clamped to 0..1 and scaled by 60, so 0.5 becomes 30 per second.
            if (moveFactor > 1)
            {
                moveFactor = 1;
            }
            else if(moveFactor < 0)
            {
                moveFactor = 0;
            }
            
            movementFactorPerSecond = moveFactor * 60;
        }

        private void UpdatePosition2D()
        {
            // Used as a lerp fraction of the remaining distance. Example: 30 at 60 fps gives 0.5
            // per frame; Lerp clamps values above 1 to 1, which jumps straight to the destination.
            float movement = movementFactorPerSecond * Time.deltaTime;
            if (moveXAxis && moveYAxis)
            {
                objToMove.position = Vector3.Lerp(
                    objToMove.position,
                    destination.position, 
                    movement);
            }
            else if (moveXAxis)
            {
                //lerp only the x-axis
                var tempPos = objToMove.position;
                tempPos = new Vector3(Mathf.Lerp(tempPos.x, destination.position.x, movement),tempPos.y, tempPos.z);
                objToMove.position = tempPos;
            }
            else if(moveYAxis)
            {
                //lerp only the y-axis
                var tempPos = objToMove.position;
                tempPos = new Vector3(tempPos.x, Mathf.Lerp(tempPos.y, destination.position.y, movement), tempPos.z);
                objToMove.position = tempPos;
            }


            // The check compares all three axes, so with one axis easing it completes only once
            // the other axes already match; the snap then sets the full destination position.
            if (Vector3.Distance(objToMove.position, destination.position) < 0.001f)
            {
                objToMove.position = destination.position;
                doneMoving = true;
                
                if (alwaysEnabled)
                {
                    return;
                }
                
                enabled = false;
            }
        }
    }
}
