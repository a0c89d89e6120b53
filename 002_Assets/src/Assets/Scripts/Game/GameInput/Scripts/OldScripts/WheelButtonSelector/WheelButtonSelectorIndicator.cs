/*
 * Wraps one indicator Image tagged with an enum value and shows it in one of three ways. It can be
 * switched on or off in the normal border colour, kept visible while switching between the normal
 * and surface border colours as a ghost, or given an alpha taken from an analog value.
 */
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.WheelButtonSelector
{
    [Serializable]
    public class WheelButtonSelectorIndicator<T> where T : Enum
    {
        /// <summary>
        /// The tag the indicator group compares identifiers against.
        /// </summary>
        [SerializeField] public T inputType;
        [SerializeField] Image indicator;

        /// <summary>
        /// The colour is reset to the normal border colour on every call, which undoes any earlier
        /// ghost colour or analog alpha.
        /// </summary>
        public void SetIndicatorState(bool state)
        {
            if (indicator == null) 
            { 
                ErrorInformer.AddErrorWithTrace("Selector indicator gameobject is null. Can't set state."); 
                return;
            }

            indicator.color = ColorStyleUtil.GetColorFromStyle(ColorStyleNames.BORDERNORMAL);
            indicator.gameObject.SetActive(state);
        }

        /// <summary>
        /// Always shows the indicator; state only picks between the two border colours.
        /// </summary>
        public void SetIndicatorGhostState(bool state)
        {
            indicator.gameObject.SetActive(true);
            if (state)
            { indicator.color = ColorStyleUtil.GetColorFromStyle(ColorStyleNames.BORDERNORMAL); }
            else 
            { indicator.color = ColorStyleUtil.GetColorFromStyle(ColorStyleNames.BORDERSURFACE); }
        }

        /// <summary>
        /// Only alpha changes, and RGB is kept. Out-of-range values are reported and clamped; for
        /// example, 1.4 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public void SetIndicatorAnalogValue(float analogValue)
        {
            Color currentColor = indicator.color;

            if(analogValue < 0)
            {
                ErrorInformer.AddErrorMessage("Analog value was smaller than 0.");
                analogValue = 0;
            }
            else if(analogValue > 1)
            {
                ErrorInformer.AddErrorMessage("Analog value was higher than 1.");
                analogValue = 1;
            }

            indicator.color = new Color(currentColor.r, currentColor.g, currentColor.b, analogValue);
        }
    }
}
