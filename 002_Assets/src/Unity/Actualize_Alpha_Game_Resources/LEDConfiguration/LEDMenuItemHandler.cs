/*
 * Runs the LED menu entry for one game data item: a title, a button, an LED selector group, and a
 * set of per-device toggle buttons keyed by SimDeviceType, where the SimDeviceType.None entry acts
 * as an "all" toggle. Callers attach per-device callbacks with AddToggleAction, record which
 * devices are allowed with SetToggleAllowedState, and then drive visibility through
 * SetToggleInteractable. That method combines the allowed flag with the requested state and then
 * recomputes whether the all toggle is usable. Clicking the all toggle pushes its state to every
 * interactable device toggle. UpdateColorsOnLEDSelectorGroup rebuilds the selector group from
 * colorsToSet.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services.SimData.Translation_Objects;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

namespace UI.LEDConfiguration
{
    using Button = UnityEngine.UI.Button;
    public class LedMenuItemHandler : MonoBehaviour
    {
        [SerializeField]
        public TextMeshProUGUI menuItemTitle;
        [SerializeField]
        public Button ledMenuItemBtn;
        [SerializeField]
        public LEDSelectorGroup ledSelectorGroup;
        public GameDataWrapper.GameDataIdentifier gameDataIdentifier;

        /// <summary>
        /// Colors applied in list order by UpdateColorsOnLEDSelectorGroup; its count also decides
        /// how many selectors are built.
        /// </summary>
        public List<Color> colorsToSet = new List<Color>();

        /// <summary>
        /// The entry keyed SimDeviceType.None is treated as the all toggle by
        /// SubScribeToAllToggles, AllToggleClicked and isAllToggleInteractable.
        /// </summary>
        public List<SerializableKeyValuePair<SimDeviceType, ToggleButtonHandler>> listOfToggles;

        public ToolTipInstantiator ToolTipInstantiator;

        public float demoTimer = 2;

        //Some renrotor devices have the same LEDs under the hood(meaning you have to set the LED on both devices)
        //Example: Stick/skip/asm/sequential. you can only use one of those at a time.
        private Dictionary<SimDeviceType, bool> toggleEnabled = new Dictionary<SimDeviceType, bool>();
        
        /// <summary>
        /// Every entry whose key matches gets its own wrapper, so duplicate keys each fire the
        /// action. No match attaches nothing, and calling twice registers the action twice.
        /// </summary>
        public void AddToggleAction(SimDeviceType simDeviceType, Action<bool> action)
        {
            foreach (var serializableKeyValuePair in listOfToggles)
            {
                if (simDeviceType != serializableKeyValuePair.Key)
                {
                    continue;
                }
                serializableKeyValuePair.Value.AddToToggleButtonDelegate(delegate(bool state)
                {
                    action.Invoke(state);
                });
            }
        }

        public void SetToggleAllowedState(SimDeviceType simDeviceType, bool allowed)
        {
            // TryAdd keeps the first value stored for a type, so a later call cannot change it.
            // Example: (X, true) then (X, false) leaves true stored, and the disable call then
            // keeps X visible but not interactable.
            toggleEnabled.TryAdd(simDeviceType, allowed);
            
            if (!allowed)
            {
                SetToggleInteractable(simDeviceType, false);
            }
        }

        /// <summary>
        /// Only the None entry gets the AllToggleClicked hook; each call adds another delegate, so
        /// call it once.
        /// </summary>
        public void SubScribeToAllToggles()
        {
            foreach (SerializableKeyValuePair<SimDeviceType,ToggleButtonHandler> pair in listOfToggles)
            {
                if (pair.Key == SimDeviceType.None)
                {
                    pair.Value.AddToToggleButtonDelegate(delegate(bool state)
                    {
                        AllToggleClicked(state);
                    });
                }
            }
        }

        private void AllToggleClicked(bool state)
        {
            foreach (SerializableKeyValuePair<SimDeviceType,ToggleButtonHandler> pair in listOfToggles)
            {
                // Toggles that are not interactable are left alone, and the None entry itself is
                // skipped.
                if (pair.Value.button.interactable && pair.Key != SimDeviceType.None)
                {
                    pair.Value.SetButtonState(state);
                }
            }
        }

        public void SetToggleInteractable(SimDeviceType type, bool interactable)
        {
            foreach (SerializableKeyValuePair<SimDeviceType,ToggleButtonHandler> pair in listOfToggles)
            {
                if (pair.Key == type)
                {
                    // A type never passed to SetToggleAllowedState reads as false here, so its
                    // toggle ends up non-interactable and hidden.
                    toggleEnabled.TryGetValue(type, out var allowed);
                    pair.Value.SetInteractability(allowed && interactable);
                    // Allowed toggles stay visible even when made non-interactable; only
                    // disallowed ones are hidden. Either way the loop stops at the first matching
                    // entry.
                    if (allowed)
                    {
                        break;
                    }
                    pair.Value.SetVisibility(false);
                    break;
                }
            }
            // Runs after every change, even when no entry matched the type.
            isAllToggleInteractable(type);
        }

        /// <summary>
        /// Enables the all toggle as soon as any device toggle is interactable and disables it when
        /// none are. The None entry must come before the device entries in listOfToggles for the
        /// enable path to reach it. Otherwise the loop breaks with allButtonHandler still null, and
        /// the all toggle keeps its previous state.
        /// </summary>
        private void isAllToggleInteractable(SimDeviceType simDeviceType)
        {
            bool defaultAllInteractable = true;
            ToggleButtonHandler allButtonHandler = null;
                
            foreach (SerializableKeyValuePair<SimDeviceType,ToggleButtonHandler> pair in listOfToggles)
            {
                if (pair.Key == SimDeviceType.None)
                {
                    allButtonHandler = pair.Value;
                    continue;
                }
                    
                if (pair.Value.button.interactable)
                {
                    defaultAllInteractable = false;
                    //need at least one interactable to make it useful
                    if (allButtonHandler != null)
                    {
                        allButtonHandler.SetInteractability(true);
                    }
                    break;
                }
            }

            if (defaultAllInteractable && allButtonHandler != null)
            {
                allButtonHandler.SetInteractability(false);
            }
        }

        public void SetToggleState(SimDeviceType type, bool state, bool withoutNotify = false)
        {
            foreach (SerializableKeyValuePair<SimDeviceType,ToggleButtonHandler> pair in listOfToggles)
            {
                if (pair.Key == type)
                {
                    // withoutNotify is passed through unchanged to every entry matching the type.
                    pair.Value.SetButtonState(state, withoutNotify);
                }
            }
        }

        public void UpdateColorsOnLEDSelectorGroup()
        {
            // The count is set before RebuildSelectors so the rebuilt group has one selector per
            // color. An empty colorsToSet gives zero selectors.
            ledSelectorGroup.numberOfSelectors = colorsToSet.Count;
            ledSelectorGroup.rebuildOnStart = false;
            ledSelectorGroup.RebuildSelectors();
            ledSelectorGroup.SetMultipleLEDSelectorColorsWithColorList(colorsToSet);
        }
    }
}
