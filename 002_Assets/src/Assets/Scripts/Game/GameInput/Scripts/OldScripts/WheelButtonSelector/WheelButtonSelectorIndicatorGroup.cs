/*
 * Holds a serialized list of indicators for one enum type. It sends each state change to every
 * indicator whose inputType equals the given identifier, so several indicators sharing an
 * identifier change together. An identifier with no match changes nothing.
 */
using Race_Hub_Scripts.Services;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI.WheelButtonSelector
{
    [Serializable]
    public class WheelButtonSelectorIndicatorGroup<T> where T : Enum
    {
        [SerializeField] List<WheelButtonSelectorIndicator<T>> indicators;

        public void SetIndicatorState(T identifier, bool state)
        {
            foreach (var indicator in indicators)
            {
                if (indicator.inputType.Equals(identifier))
                {
                    indicator.SetIndicatorState(state);
                }
            }
        }

        public void SetIndicatorGhostState(T identifier, bool state)
        {
            foreach (var indicator in indicators)
            {
                if (indicator.inputType.Equals(identifier))
                {
                    indicator.SetIndicatorGhostState(state);
                }
            }
        }

        /// <summary>
        /// Ignores identifiers; the absolute encoder path uses it to clear every indicator before
        /// showing the current one.
        /// </summary>
        public void SetAllIndicatorStates(bool state)
        {
            foreach (var indicator in indicators)
            {
                indicator.SetIndicatorState(state);
            }
        }

        /// <summary>
        /// The indicator is shown first, which also resets its colour to the normal border colour.
        /// The alpha is set after that, so it is not overwritten.
        /// </summary>
        public void SetIndicatorStateAnalog(T identifier, float value)
        {
            foreach (var indicator in indicators)
            {
                if (indicator.inputType.Equals(identifier))
                {
                    indicator.SetIndicatorState(true);
                    indicator.SetIndicatorAnalogValue(value);
                }
            }
        }
    }
}
