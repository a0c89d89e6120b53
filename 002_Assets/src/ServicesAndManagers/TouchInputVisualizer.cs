/*
 * Draws a debug overlay for touch events: a marker at the touch start sized to the drag deadzone,
 * and a line showing the drag. SubscribeToDisplayMediatorInput must be called before anything is
 * drawn. After that, UpdateVisuals runs for each TouchInput delivered through
 * MediatorDisplayMaster and converts its normalized values into pixels of displayRenderContainer.
 */
using Mediators.Display;
using System;
using UnityEngine;

namespace ServicesAndManagers
{
    [Serializable]
    public class TouchInputVisualizer 
    {
        #region Serialized Variables

        [SerializeField] private RectTransform displayRenderContainer;
        [SerializeField] private RectTransform touchStartImageHolder;
        [SerializeField] private RectTransform touchStartImage;
        [SerializeField] private RectTransform touchLineHolder;
        [SerializeField] private RectTransform touchLine;

        #endregion

        #region Methods

        public void SubscribeToDisplayMediatorInput()
        {
            Mediators.Display.MediatorDisplayMaster.SubscribeToTouchInput(UpdateVisuals);
        }

        private void UpdateVisuals(TouchInput touchInput)
        {
            // Elements are hidden on release events and shown for all others, but positions and
            // sizes are updated either way.
            switch (touchInput.TouchInputType)
            {
                case TouchInputType.ButtonUp:
                case TouchInputType.DragStop:
                    touchStartImageHolder.gameObject.SetActive(false);
                    touchStartImage.gameObject.SetActive(false);
                    touchLineHolder.gameObject.SetActive(false);
                    touchLine.gameObject.SetActive(false);
                    break;
                default:
                    touchStartImageHolder.gameObject.SetActive(true);
                    touchStartImage.gameObject.SetActive(true);
                    touchLineHolder.gameObject.SetActive(true);
                    touchLine.gameObject.SetActive(true);
                    break;
            }

            // Normalized coordinates are scaled by container size and y is negated, so a larger
            // normalized y moves down in the y-up local space.
            float w = displayRenderContainer.rect.width;
            float h = displayRenderContainer.rect.height;
            Vector2 renderSize = new Vector2(w, h);

            //Start
            touchStartImageHolder.transform.localPosition = new Vector3(touchInput.TouchPositionStart.x * w, -touchInput.TouchPositionStart.y * h, 0);
            // The marker is square with side deadzone times container width; with width 800 and
            // deadzone 0.1 it is 80 by 80.
            Rect touchStartImageHolderNewRect = touchStartImage.rect;
            touchStartImageHolderNewRect.width = touchInput.TouchDragDeadzone * w;
            touchStartImageHolderNewRect.height = touchInput.TouchDragDeadzone * w;
            touchStartImage.sizeDelta = new Vector2(touchStartImageHolderNewRect.width, touchStartImageHolderNewRect.height);

            //Normal Input
            touchLineHolder.transform.localPosition = new Vector3(touchInput.TouchPositionStart.x * w, -touchInput.TouchPositionStart.y * h, 0);

            //Line
            float angle = Vector2.SignedAngle(Vector2.up, touchInput.TouchPositionVectorRaw);
            // The rotation comes from the raw vector, while the length below comes from the
            // normalized vector.
            touchLine.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -angle));
            // Example: a container of 800 by 480 and a vector of (0.1, -0.05) give (80, 24), so
            // the line is 10 pixels wide and about 83.5 long.
            Vector2 lineSizeDelta = new Vector2(Mathf.Abs(touchInput.TouchPositionVector.x), Mathf.Abs(touchInput.TouchPositionVector.y)) * renderSize;
            float magnitude = lineSizeDelta.magnitude;
            touchLine.sizeDelta = new Vector2(10, magnitude);
        }

        #endregion

    }
}
