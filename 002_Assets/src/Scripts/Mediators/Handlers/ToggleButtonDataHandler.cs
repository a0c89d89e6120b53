using System;
using UnityEngine;

namespace Mediators.Handlers
{
    /// <summary>
    /// A wrapper class for ToggleButtonHandler, in case we want to add additional functionality in the future.
    ///
    /// Automatically ensures the active state of the toggleButton.
    /// </summary>
    [Serializable]
    public class ToggleButtonDataHandler
    {
        /// <summary>
        /// The reference to the toggleButtonHandler.
        /// </summary>
        [SerializeField]
        private ToggleButtonHandler toggleButton;

        /// <summary>
        /// Gets the state of the toggleButton.
        /// </summary>
        /// <returns></returns>
        public bool GetToggleValue()
        {
            return toggleButton.GetButtonState();
        }

        /// <summary>
        /// Sets the state of the toggleButton.
        /// </summary>
        /// <param name="state"></param>
        public void SetToggleValue(bool state, bool withoutNotify = true)
        {
            // withoutNotify defaults to true, so a caller syncing the UI does not re-trigger the
            // toggle's delegates.
            toggleButton.SetButtonState(state, withoutNotify);
        }

        /// <summary>
        /// Sets if the button should be active or not.
        /// </summary>
        /// <param name="state">The state to set</param>
        public void SetToggleActiveState(bool state)
        {
            // Passes false for withoutNotify, so delegates fire. This sets the button state, not
            // the GameObject's active state.
            toggleButton.SetButtonState(state, false);
        }

        /// <summary>
        /// Add an action/function to be called when the toggleButton value changes.
        /// </summary>
        /// <param name="toggleDelegate"></param>
        public void AddToggleButtonDelegate(ToggleButtonHandler.ToggleButtonDelegate toggleDelegate)
        {
            toggleButton.AddToToggleButtonDelegate(toggleDelegate);
        }

        /// <summary>
        /// Sets if the gameobject should be active in the scene or not.
        /// </summary>
        /// <param name="state">The state to set</param>
        public void SetToggleGameObjectState(bool state)
        {
            // Shows or hides the whole GameObject. The button state is left unchanged.
            toggleButton.gameObject.SetActive(state);
        }
    }
}
