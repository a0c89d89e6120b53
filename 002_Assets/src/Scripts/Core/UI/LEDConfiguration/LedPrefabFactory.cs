/*
 * Creates and wires LED menu toggles for display layout elements, reusing a toggle already present
 * for the same game data identifier instead of making a second one. The static methods reach the
 * prefab through the singleton Instance, so that instance has to exist before they are called.
 * InstantiateMenuItems looks up an optional tooltip per item, delegates each item to
 * InstantiateMenuItem, then refreshes the LED selector colors of every handler once. Switching an
 * item on stops running LED effects, moves the LED mediator to the game state and plays demos for
 * all attributes bound to that toggle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Display;
using LEDHandling;
using Mediators.LedRendering;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

namespace UI.LEDConfiguration
{
    public class LedPrefabFactory : SingletonMonoBehaviour<LedPrefabFactory>
    {
        /// <summary>
        /// Prefab instantiated for each new menu item; it has to carry a LedMenuItemHandler
        /// component.
        /// </summary>
        [SerializeField]
        private GameObject LEDMenuItemPrefab;

        public static void InstantiateMenuItems(
            List<LedMenuItemAttributes> itemList,
            List<SerializableKeyValuePair<GameDataIdentifier, LocalizedString>> ledMenuItemTooltips,
            Transform parent,
            bool setActive,
            List<SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>> ledMenuItemsList,
            Func<bool> isMasterAllToggled)
        {
            foreach (LedMenuItemAttributes menuItem in itemList)
            {
                // Matched by gameDataIdentifier; the first match wins, and no match gives null, in
                // which case the item is created without a tooltip.
                SerializableKeyValuePair<GameDataIdentifier, LocalizedString> ledMenuItemTooltip =
                    ledMenuItemTooltips.FirstOrDefault(x => x.Key == menuItem.gameDataIdentifier);
                if (ledMenuItemTooltip != null)
                {
                    InstantiateMenuItem(menuItem, menuItem.title, menuItem.ItemColor, parent, setActive,
                        ledMenuItemsList, isMasterAllToggled, true, ledMenuItemTooltip.Value);
                }
                else
                {
                    InstantiateMenuItem(menuItem, menuItem.title, menuItem.ItemColor, parent, setActive,
                        ledMenuItemsList, isMasterAllToggled);
                }
            }

            // Runs once after all items are processed, so colors replaced on reused handlers are
            // applied as well.
            UpdateLEDSelectors(ledMenuItemsList);
        }

        private static void OnToggleAction(bool state, LedMenuItemAttributes menuItemAttributes,
            LedMenuItemHandler ledMenuItem, Func<bool> isMasterAllToggled)
        {
            // The attribute's state callback runs for both on and off; everything after it runs
            // only when switched on.
            menuItemAttributes.itemStateAction.Invoke(state);

            if (state)
            {
                List<LedMenuItemAttributes> ledAttributes = FindActiveToggleToDemo(menuItemAttributes);

                LEDEffectService.StopEffects(SimDeviceType.None);

                // With the master all toggle on, per-item flag lights are skipped and a single red
                // flag demo is shown instead.
                bool isAllToggleOn = isMasterAllToggled.Invoke();
                LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);

                foreach (LedMenuItemAttributes ledAttribute in ledAttributes)
                {
                    ledAttribute.showDemo.Invoke(true, ledMenuItem.demoTimer);

                    // The flag is derived from the toggled item's identifier; FIA_Flags.Max means
                    // there is no flag counterpart, so no flag lights are shown.
                    FIA_Flags fiaFlagEquivalent =
                        GameDataMediator.GetFiaFlagsFromGameDataIdentifier(menuItemAttributes.gameDataIdentifier);
                    if (fiaFlagEquivalent != FIA_Flags.Max && !isAllToggleOn)
                    {
                        ledAttribute.showDemoFlagLights.Invoke(fiaFlagEquivalent);
                    }
                }

                if (isAllToggleOn)
                {
                    menuItemAttributes.showDemoFlagLights.Invoke(FIA_Flags.RedFlag);
                }
            }
        }

        private static List<LedMenuItemAttributes> FindActiveToggleToDemo(
            LedMenuItemAttributes activatedToggle)
        {
            List<LedMenuItemAttributes> ledAttributes = new List<LedMenuItemAttributes>();
            // Only entries with both the same element type and the same game data identifier are
            // kept, so the demo covers every attribute bound to this toggle.
            foreach (LedMenuItemAttributes ledAttribute in LedMediatorCarAssists.GetLedMenuItemAttributeList(
                         activatedToggle.DisplayLayoutElementType))
            {
                if (ledAttribute.DisplayLayoutElementType == activatedToggle.DisplayLayoutElementType &&
                    ledAttribute.gameDataIdentifier == activatedToggle.gameDataIdentifier)
                {
                    ledAttributes.Add(ledAttribute);
                }
            }

            return ledAttributes;
        }

        public static void InstantiateMenuItem(LedMenuItemAttributes menuItemAttributes, string title,
            List<Color> color, Transform parent, bool setActive,
            List<SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>> existingItemHandlers,
            Func<bool> isMasterAllToggled, bool tooltip = false,
            LocalizedString tooltipText = null)
        {
            // Every handler visited has its button made non-interactable, and the scan stops at
            // the first handler with the same identifier.
            foreach (SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>> itemHandler in
                     existingItemHandlers)
            {
                foreach (LedMenuItemHandler ledMenuItem in itemHandler.Value)
                {
                    ledMenuItem.ledMenuItemBtn.interactable = false;
                    if (ledMenuItem.gameDataIdentifier == menuItemAttributes.gameDataIdentifier)
                    {
                        // A reused handler gets the toggle action added for this attribute's
                        // device type, so one handler can serve several device types.
                        ledMenuItem.AddToggleAction(menuItemAttributes.SimDeviceType,
                            (state) => { OnToggleAction(state, menuItemAttributes, ledMenuItem, isMasterAllToggled); });

                        SetMenuItemToggle(ledMenuItem, menuItemAttributes);

                        // Colors are replaced only by a list at least as long as the current one;
                        // for example, an existing list of 3 colors is kept when the new list has
                        // 2.
                        if (ledMenuItem.colorsToSet.Count <= color.Count)
                        {
                            ledMenuItem.colorsToSet = color;
                        }

                        // Implementation - Already exists - Grey Out
                        return;
                    }
                }
            }

            GameObject menuItem = Instantiate(Instance.LEDMenuItemPrefab, parent);
            menuItem.SetActive(!setActive);
            LedMenuItemHandler ledMenuItemHandler = menuItem.GetComponent<LedMenuItemHandler>();
            ledMenuItemHandler.gameDataIdentifier = menuItemAttributes.gameDataIdentifier;
            ledMenuItemHandler.menuItemTitle.text = title;
            SetMenuItemToggle(ledMenuItemHandler, menuItemAttributes);

            if (tooltip)
            {
                ledMenuItemHandler.ToolTipInstantiator.toolTipEnabled = true;
                ledMenuItemHandler.ToolTipInstantiator.toolTipLocalizedString = tooltipText;
            }

            if (ledMenuItemHandler.colorsToSet.Count <= color.Count)
            {
                ledMenuItemHandler.colorsToSet = color;
            }

            ledMenuItemHandler.AddToggleAction(menuItemAttributes.SimDeviceType, (state) =>
            {
                OnToggleAction(state, menuItemAttributes, ledMenuItemHandler, isMasterAllToggled);
            });

            // The enum value is used as the list index, so existingItemHandlers must hold one
            // entry per DisplayLayoutElementType in enum order; a type with value 2 goes into the
            // third entry.
            int ledMenuItemIndex = (int) menuItemAttributes.DisplayLayoutElementType;
            existingItemHandlers[ledMenuItemIndex].Value.Add(ledMenuItemHandler);
        }

        private static void UpdateLEDSelectors(
            List<SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>> ledMenuItemsList)
        {
            foreach (SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>> itemHandler in
                     ledMenuItemsList)
            {
                foreach (LedMenuItemHandler ledMenuItem in itemHandler.Value)
                {
                    ledMenuItem.UpdateColorsOnLEDSelectorGroup();
                }
            }
        }

        /// <summary>
        /// Marks the toggle for the attribute's device type as allowed and interactable, and sets
        /// it to the attribute's stored State.
        /// </summary>
        private static void SetMenuItemToggle(LedMenuItemHandler ledMenuItemHandler,
            LedMenuItemAttributes menuItemAttributes)
        {
            ledMenuItemHandler.SetToggleAllowedState(menuItemAttributes.SimDeviceType, true);
            ledMenuItemHandler.SetToggleInteractable(menuItemAttributes.SimDeviceType, true);
            ledMenuItemHandler.SetToggleState(menuItemAttributes.SimDeviceType, menuItemAttributes.State, true);
        }
    }
}
