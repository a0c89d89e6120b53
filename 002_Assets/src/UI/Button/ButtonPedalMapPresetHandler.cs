/*
 * Drives one preset button of a pedal map picker. It shows one of two objects to reflect whether
 * it is active, reports the PedalMapPreset set in the inspector, and passes that preset to each
 * action added as a click listener.
 */
using System;
using Mediators.Handlers.Pedals;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Button
{
    public class ButtonPedalMapPresetHandler : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Button _button;
        
        [SerializeField] private GameObject _activeObject;
        
        [SerializeField] private GameObject _inactiveObject;

        [SerializeField] private PedalMapPreset _presetEnum;

        /// <summary>
        /// Exactly one of the two objects is visible after each call.
        /// </summary>
        public void SetActiveState(bool state)
        {
            _activeObject.SetActive(state);
            _inactiveObject.SetActive(!state);
        }

        public PedalMapPreset GetPresetEnum()
        {
            return _presetEnum;
        }

        /// <summary>
        /// Each call adds another listener, so an action added twice runs twice per click.
        /// </summary>
        public void AddButtonAction(Action<PedalMapPreset> action)
        {
            _button.onClick.AddListener(() =>
            {
                action.Invoke(_presetEnum);
            });
        }
    }
}
