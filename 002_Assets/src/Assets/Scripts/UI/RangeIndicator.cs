/*
 * Draws a range display: two bands centred in their parent by anchors, an input marker moved
 * across rangeArea, and number labels for the effective and actual ranges. UpdateRange drives the
 * graphics from normalized values, and UpdateText fills or clears the labels against
 * minEffectiveRangeToShow and maxRangeValue.
 */
using System;
using TMPro;
using UnityEngine;

namespace UI
{
    public class RangeIndicator : MonoBehaviour
    {
        [SerializeField]private RectTransform rangeArea;
        [SerializeField]private RectTransform range;
        [SerializeField]private RectTransform rangeInput;
        [SerializeField]private RectTransform rangeEffective;
        
        [SerializeField]private TextMeshProUGUI textEffectiveR;
        [SerializeField]private TextMeshProUGUI textEffectiveL;
        [SerializeField]private TextMeshProUGUI textEffectiveLMinus;

        [SerializeField]private TextMeshProUGUI textActual;

        

        [SerializeField] private int minEffectiveRangeToShow = 35;
        [SerializeField] private int maxRangeValue = 2300;

        public void UpdateRange(float rangeNormalized, float rangeInternalNormalized,float input)
        {
            RangeGraphicUpdate(rangeNormalized, range);
            RangeGraphicUpdate(rangeInternalNormalized, rangeEffective);
            InputRangeUpdate(input, rangeInput);
        }

        
        
        /// <summary>
        /// Centres a band of width range on the anchor midpoint, so 0.4 gives anchors 0.3 to 0.7;
        /// zero offsets make the rect match its anchors exactly.
        /// </summary>
        private void RangeGraphicUpdate(float range, RectTransform rect)
        {
            //indicator
            float rangeL = 0.5f - range / 2;
            float rangeH = 0.5f + range / 2;

            rect.anchorMin = new Vector2(rangeL, 0);
            rect.anchorMax = new Vector2(rangeH, 1);
                    
            rect.offsetMax = Vector2.zero;
            rect.offsetMin = Vector2.zero;
        }

        private void InputRangeUpdate(float range, RectTransform rect)
        {
            // Input is clamped to -1..1, so the marker stays within half the area width of the
            // local origin. Example: width 400 and input 0.5 give x 100.
            if (range > 1)
            {
                range = 1;
            }
            else if(range < -1)
            {
                range = -1;
            }
            //move indicator
            rect.localPosition = new Vector3(rangeArea.rect.width * range / 2, 0, 0);
        }
        
        public void UpdateText(int effectiveRange, int actualRange)
        {
            //range text
            if (effectiveRange < minEffectiveRangeToShow * 2)
            {
                textEffectiveR.text = String.Empty;
                textEffectiveL.text = String.Empty;
                textEffectiveLMinus.text = String.Empty;
                    
            }else if (effectiveRange <= maxRangeValue && actualRange >= -maxRangeValue)
            {
                // Half the effective range is shown on each side with integer division, so 75
                // shows 37. If neither branch matches, the labels keep their previous text.
                textEffectiveR.text = (effectiveRange / 2).ToString();
                textEffectiveL.text = (effectiveRange / 2).ToString();
                textEffectiveLMinus.text = "-";
                
            }

            //actual text
            if (actualRange == 0)
            {
                textActual.text = String.Empty;
                    
            }else if (actualRange < maxRangeValue && actualRange > -maxRangeValue)
            {
                textActual.text = actualRange.ToString();
            }
        }
        
    }
}
