/*
 * Moves a RectTransform one pixel at a time along a loop around its start position, one step every
 * timeToShift seconds, optionally gliding between steps. Update counts the timer down, and an
 * end-of-frame coroutine places the transform and calls Shift when the timer runs out. A second
 * coroutine shows a test overlay after each counted minute and tracks how often it has appeared.
 */
using TMPro;
using UnityEngine;

namespace Display
{
    public class RectTransformShifter : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransformToShift;
        [SerializeField] private float timeToShift = 1;
        [SerializeField] private int pixelsToShift = 8;

        [SerializeField] private Vector2Int currentShift = Vector2Int.zero;
        [SerializeField] private Vector2Int lastShift = Vector2Int.zero;
        private Vector2Int startPosition;

        [SerializeField]  private float timeToShiftCurrent;

        private bool shiftOnX;
        private bool shiftPositive;

        [SerializeField] private GameObject testOverlay;
        [SerializeField] private bool shiftSmoothly;
        [SerializeField] private int minutesShown = 0;
        [SerializeField] private float timeTestOverlayActive = 5;
        [SerializeField] private TextMeshProUGUI minutesShownText;
        [SerializeField] private TextMeshProUGUI secondCounter;
        
        private void Start()
        {
            if (rectTransformToShift == null)
                rectTransformToShift = GetComponent<RectTransform>();

            startPosition = new Vector2Int((int)rectTransformToShift.transform.localPosition.x, (int)rectTransformToShift.transform.localPosition.y);

            // Guards against a zero or tiny period, which would divide by zero in the smoothing
            // ratio and shift every frame.
            if (timeToShift < 0.01f)
                timeToShift = 1;

            StartCoroutine(ShiftOnTimeToShift());
            StartCoroutine(HandleTestOverlay());
        }

        private void Update()
        {
            timeToShiftCurrent -= Time.deltaTime;
        }

        private System.Collections.IEnumerator ShiftOnTimeToShift()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();

                // Without smoothing, the lerp factor is 0, so the shown offset is lastShift and
                // changes once per period. With smoothing, it moves from lastShift to currentShift
                // as the timer drains.
                var timeCurrent = 1f;
                if (shiftSmoothly)
                {
                    timeCurrent = timeToShiftCurrent / timeToShift;
                }

                var usedShift = Vector2.Lerp(lastShift, currentShift, 1f - timeCurrent);
                rectTransformToShift.transform.localPosition = startPosition + usedShift;

                if (timeToShiftCurrent <= 0)
                {
                    timeToShiftCurrent = timeToShift;
                    Shift();
                }
            }
        }
        
        private System.Collections.IEnumerator HandleTestOverlay()
        {
            while (true)
            {
                // Counts the displayed seconds down from 59 to 0, so with the default overlay time
                // one cycle lasts 65 seconds.
                for (var minute = 60; minute > 0; minute--)
                {
                    secondCounter.text = (minute - 1).ToString();
                    yield return new WaitForSeconds(1);
                }
                
                testOverlay.SetActive(true);
                ++minutesShown;
                minutesShownText.text = "Minutes shown: " + minutesShown;
                yield return new WaitForSeconds(timeTestOverlayActive);
                testOverlay.SetActive(false);
            }
        }

        private void Shift()
        {
            lastShift = currentShift;
            currentShift = GetNew(currentShift);
        }

        /// <summary>
        /// Steps one pixel on the current axis and turns at plus or minus pixelsToShift / 2. With 8
        /// and both flags false, y goes to -4, then x to 4, y to 4, x to -4 and so on, with the
        /// sign flipping only on turns made from the y axis.
        /// </summary>
        private Vector2Int GetNew(Vector2Int old)
        {
            var newV = old;
            var testCross = pixelsToShift / 2;
            var shiftValue = 0;
            if (shiftPositive)
            {
                shiftValue++;
            }
            else
            {
                shiftValue--;
            }
                
            
            if (shiftOnX)
            {
                newV.x += shiftValue;
                if (newV.x == testCross || newV.x == -testCross)
                {
                    shiftOnX = !shiftOnX;
                }
            }
            else
            {
                newV.y += shiftValue;
                if (newV.y == testCross || newV.y == -testCross)
                {
                    shiftOnX = !shiftOnX;
                    shiftPositive = !shiftPositive;
                }
            }
            return newV;
        }
    }
}
