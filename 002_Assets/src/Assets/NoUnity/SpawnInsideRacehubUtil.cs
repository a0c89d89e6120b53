/*
 * Keeps a UI element inside the main canvas by moving it back within the canvas bounds after it
 * has been laid out. CheckIfOutOfCanvas hides the element by scaling it to zero, then starts
 * CheckAfterOneFrame on Instance through the lambda passed to RunActionWhenInstanceExists. The
 * coroutine compares world corners, shifts the element by the overflow, and calls back to restore
 * scale one.
 */
using System.Collections;
using ServicesAndManagers;
using UnityEngine;

namespace UI
{
    public class SpawnInsideRacehubUtil : SingletonMonoBehaviour<SpawnInsideRacehubUtil>
    {
        private bool _finishedCheck;

        public static void CheckIfOutOfCanvas(RectTransform UIElement)
        {
            // Zero scale keeps the element invisible while it waits; it is shown again only from
            // the onFinished callback.
            UIElement.localScale = Vector3.zero;
            
            RunActionWhenInstanceExists(() =>
            {
                CoroutineHandler.StartCoroutineExternalWithAction(Instance.CheckAfterOneFrame(UIElement, () =>
                {
                    UIElement.localScale = Vector3.one;
                }), null, null);
            });
        }
        
        private IEnumerator CheckAfterOneFrame(RectTransform UIElement, System.Action onFinished)
        {
            // Waits until the end of two frames before the element's corners are read.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            
            // If the element was destroyed meanwhile, the coroutine ends without calling
            // onFinished.
            if (!UIElement)
            {
                yield break;
            }
            
            //get the area of the element
            var canvasRect = MainCanvasService.GetMainCanvasRectTransform();
            Vector3[] UIElementWorldCorners = new Vector3[4];
            Vector3[] canvasWorldCorners = new Vector3[4];
            
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0
            // holds the minimum corner and index 2 the maximum.
            UIElement.GetWorldCorners(UIElementWorldCorners);
            canvasRect.GetWorldCorners(canvasWorldCorners);

            var offset = Vector3.zero;
            
            // Left overflow is checked first, so an element wider than the canvas is aligned to
            // the left edge. Example: element left at -30, canvas left at 0 gives offset.x 30.
            if (UIElementWorldCorners[0].x < canvasWorldCorners[0].x)
            {
                offset.x = canvasWorldCorners[0].x - UIElementWorldCorners[0].x;
            }
            else if (UIElementWorldCorners[2].x > canvasWorldCorners[2].x)
            {
                offset.x = canvasWorldCorners[2].x - UIElementWorldCorners[2].x;
            }
        
            if (UIElementWorldCorners[0].y < canvasWorldCorners[0].y)
            {
                offset.y = canvasWorldCorners[0].y - UIElementWorldCorners[0].y;
            }
            else if (UIElementWorldCorners[2].y > canvasWorldCorners[2].y)
            {
                offset.y = canvasWorldCorners[2].y - UIElementWorldCorners[2].y;
            }
            
            UIElement.position += offset;
            onFinished?.Invoke();
        }
    }
}
