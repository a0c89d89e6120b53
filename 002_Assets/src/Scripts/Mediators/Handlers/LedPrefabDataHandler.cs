/*
 * Keeps the LED menu item handlers grouped by display layout element type, and keeps their
 * per-device toggles in agreement with the master toggles that are serialized by hand. Init comes
 * first. It wires the master toggles once and appends one empty list per enum value; these lists
 * are handed to LedPrefabFactory in InstantiateMenuItems, after which the items are ordered
 * alphabetically and subscribed to their own toggles. A master click goes through
 * MasterToggleClicked. From there it either sets effect states directly through LEDEffectService
 * or sets the item toggles with notification on. CheckLEDUIState then rebuilds the item,
 * per-device and all-device master toggles from the bottom up without notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Display;
using Display.Profile;
using LEDHandling;
using Mediators.LedRendering;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;
using UI.LEDConfiguration;
using UnityEngine;
using UnityEngine.Localization;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

namespace Mediators.Handlers
{
    /// <summary>
    /// A plain serializable class rather than a component. LedMenuItemsList receives one appended
    /// entry per enum value from GenerateLedMenuItemLists.
    /// </summary>
    [Serializable]
    public class LedPrefabDataHandler
    {
        // As its a struct this is displayed oddly in the Serializer, a pair/KeyValuePair is prefered so you can see it is a list of enums
        public List<SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>> LedMenuItemsList;

        // Serialized in editor by hand.
        // This is a list of the elements for the master on/off switch.
        public List<SerializableKeyValuePair<DisplayLayoutElementType, LedMenuItemHandler>> LedMenuItemHandlerMaster;

        /// <summary>
        /// True only during the SetButtonState call in ClickedSimDeviceTypeToggle. Code that reads
        /// IsMasterToggled while that notification runs can tell the change came from a per-device
        /// master toggle rather than from the item itself.
        /// </summary>
        private bool _isMasterAllToggled = false;


        #region Init

        public void Init()
        {
            // Only Init calls this, so repeated DestroyOldMenuItems and InstantiateMenuItems
            // cycles never add a second set of master delegates.
            SubscribeToMasterToggles();
            GenerateLedMenuItemLists();
        }

        private void GenerateLedMenuItemLists()
        {
            // Enum.GetValues yields the values sorted by their underlying number, so each list's
            // position follows that order. SortFlagsTogether depends on the entry at index 4.
            var list = Enum.GetValues(typeof(DisplayLayoutElementType));
            foreach (DisplayLayoutElementType displayLayoutElementType in list)
            {
                var newList = new List<LedMenuItemHandler>();
                var SerializableKeyValuePair = new SerializableKeyValuePair<DisplayLayoutElementType, List<LedMenuItemHandler>>
                    { Key = displayLayoutElementType, Value = newList };

                // Appends without clearing, so a second call without Clear leaves two entries per
                // type. DestroyOldMenuItems clears first for that reason.
                LedMenuItemsList.Add(SerializableKeyValuePair);
            }
        }

        #endregion

        //This is so the Passive Radio Mute button isn't invertible etc.
        private bool IsMasterToggled()
        {
            // Handed to LedPrefabFactory as a callback rather than a bool, so the flag's value is
            // read at the moment of use.
            return _isMasterAllToggled;
        }


        #region Visuals and Rendering

        public void InstantiateMenuItems(List<LedMenuItemAttributes> ledMenuItemAttributesList,
            List<SerializableKeyValuePair<GameDataWrapper.GameDataIdentifier, LocalizedString>> ledMenuItemTooltips, Transform parentTransform, bool hideMenuItems)
        {
            LedPrefabFactory.InstantiateMenuItems(ledMenuItemAttributesList, ledMenuItemTooltips, parentTransform, hideMenuItems, LedMenuItemsList, IsMasterToggled);
            // Sorting must follow instantiation because it reorders the created GameObjects under
            // their parent.
            SortAllMenuItems();
            SetupSubscriptionToToggleButtons(ledMenuItemAttributesList);
        }
    
        private void SortAllMenuItems()
        {
            foreach (var pair in LedMenuItemsList)
            {
                var itemHandlers = pair.Value;
                SortMenuItems(itemHandlers);
            }
        }

        private void SortMenuItems(List<LedMenuItemHandler> itemHandlers)
        {
            // Empty lists skip both the reordering and SortFlagsTogether.
            if (itemHandlers.Count == 0)
                return;

            //Sorts it alphabetically.
            var sortedList = itemHandlers.OrderBy(x => x.menuItemTitle.text).ToList();
            // Moving each item to the end in ascending title order leaves them as the last
            // children, alphabetised. For example, titles C, A, B become A, B, C after three
            // SetAsLastSibling calls. Siblings that are not in this list stay ahead of them.
            foreach (var ledMenuItemHandler in sortedList)
            {
                // Hack: we just set it as the last sibling, meaning all of the list gets sorted alphabetically.
                ledMenuItemHandler.gameObject.transform.SetAsLastSibling();
            }

            // Runs once per non-empty list. The Contains check in SortFlagsTogether keeps these
            // repeated calls from adding duplicates.
            SortFlagsTogether();
        }

        public void DestroyOldMenuItems()
        {
            foreach (var pair in LedMenuItemsList)
            {
                var simDeviceTypeList = pair.Value;
                foreach (var ledMenuItemHandler in simDeviceTypeList)
                {
                    // Object.Destroy takes effect at the end of the frame. A flag handler that
                    // SortFlagsTogether copied into the list at index 4 is passed here once for
                    // each list that holds it.
                    UnityEngine.Object.Destroy(ledMenuItemHandler.gameObject);
                }
            }

            // Clearing and then regenerating leaves one empty list per enum value, ready for the
            // next InstantiateMenuItems.
            LedMenuItemsList.Clear();
            GenerateLedMenuItemLists();
        }

        #endregion


        #region Checks

        public void SetupSubscriptionToToggleButtons(List<LedMenuItemAttributes> ledMenuItemAttributesList)
        {
            foreach (var ledMenuItemAttributes in ledMenuItemAttributesList)
            {
                // Each attribute triggers a full scan of LedMenuItemsList, so an item matched by
                // several attributes subscribes once per match.
                SubscribeToToggles(ledMenuItemAttributes);
            }
        }

        public void CheckLEDUIState(List<LedMenuItemAttributes> ledMenuItemAttributesList)
        {
            // The guard is required because the final call reads ledMenuItemAttributesList[0].
            if (ledMenuItemAttributesList.Count == 0)
                return;

            foreach (var pair in LedMenuItemsList)
            {
                var itemHandlers = pair.Value;
            
                foreach (var itemHandler in itemHandlers)
                {
                    // Stays false unless at least one counted toggle is on. For example, None,
                    // SteeringWheel on, Wheelbase off gives false; None, SteeringWheel on, Pedal
                    // hidden gives true; a handler with no visible, interactable device toggle
                    // gives false.
                    var allChecked = false;

                    // The None toggle is skipped, as are hidden or non-interactable ones, so only
                    // device toggles the user can change decide the item's master state.
                    foreach (var handler in itemHandler.listOfToggles)
                    {
                        //We don't want it be checked if it hasn't been initialized or an unknown simDeviceType
                        if (handler.Key != SimDeviceType.None && handler.Value.GetVisibility() && handler.Value.button.interactable)
                        {
                            if (handler.Value.GetButtonState() == false)
                            {
                                allChecked = false;
                                break;
                            }

                            allChecked = handler.Value.GetButtonState();
                        }
                        

                    }

                    //The zero pos is the master toggle, so we set it accordingly if all of the simDeviceType toggles are set to on.

                    if (itemHandler.listOfToggles[0].Value.button.interactable)
                    {
                        // Every handler must have an entry at index 0. The second argument true is
                        // passed as withoutNotify, so this refresh updates the button without
                        // firing the delegates that change effect states.
                        itemHandler.listOfToggles[0].Value.SetButtonState(allChecked, true);
                    }
                }
            }

            // The per-device masters are refreshed after the item masters. The all-device master
            // follows, but only for the first attribute's element type.
            foreach (var item in ledMenuItemAttributesList)
            {
                CheckMasterToggleState(item.DisplayLayoutElementType, item.SimDeviceType);
            }
        
            // Master All on/off button.
            CheckMasterAllToggle(ledMenuItemAttributesList[0].DisplayLayoutElementType);
        }

        /// <summary>
        /// Subscribes a handler only if its element type and gameDataIdentifier match the attribute
        /// and it owns a None toggle. It subscribes once for each None entry it holds.
        /// </summary>
        private void SubscribeToToggles(LedMenuItemAttributes ledMenuItemAttributes)
        {
            //Hack: See if I can make this more DRY, simpler and more efficient.
            foreach (var pair in LedMenuItemsList)
            {
                var displayLayout = pair.Key;
                foreach (var ledMenuItemHandler in pair.Value)
                {
                    if (displayLayout == ledMenuItemAttributes.DisplayLayoutElementType)
                    {
                        if(ledMenuItemHandler.gameDataIdentifier == ledMenuItemAttributes.gameDataIdentifier)
                        {
                            foreach (var pair2 in ledMenuItemHandler.listOfToggles)
                            {
                                if (pair2.Key == SimDeviceType.None)
                                {
                                    ledMenuItemHandler.SubScribeToAllToggles();
                                }
                            }
                        }
                    }
                }
            }
        }
    
        private void SubscribeToMasterToggles()
        {
            foreach (var masterToggle in LedMenuItemHandlerMaster)
            {
                foreach (var toggle in masterToggle.Value.listOfToggles)
                {
                    // Each master toggle is marked as allowed for its own device type before its
                    // delegate is added.
                    masterToggle.Value.SetToggleAllowedState(toggle.Key, true);
                    // Each foreach iteration has its own masterToggle and toggle variables, so
                    // every closure reports its own element type and device type.
                    toggle.Value.AddToToggleButtonDelegate((bool state) =>
                    {
                        MasterToggleClicked(masterToggle.Key, toggle.Key, state);
                    });
                }
            }
        }

        private void MasterToggleClicked(DisplayLayoutElementType displayLayoutElementType, SimDeviceType deviceType, bool toggleState)
        {
            // None is the all-devices master for the element type. The three device types share
            // ClickedSimDeviceTypeToggle, and any other value is only logged.
            switch (deviceType)
            {
                case SimDeviceType.None:
                    ToggleEveryThing(displayLayoutElementType, deviceType, toggleState);
                    return;
                case SimDeviceType.SteeringWheel:
                    ClickedSimDeviceTypeToggle(displayLayoutElementType, deviceType, toggleState);
                    return;
                case SimDeviceType.Wheelbase:
                    ClickedSimDeviceTypeToggle(displayLayoutElementType, deviceType, toggleState);
                    return;
                case SimDeviceType.Pedal:
                    ClickedSimDeviceTypeToggle(displayLayoutElementType, deviceType, toggleState);
                    return;
                default:
                    Debug.Log("Got the Wrong SimDeviceType");
                    return;
            }
        }

        private void ToggleEveryThing(DisplayLayoutElementType displayLayoutElementType, SimDeviceType deviceType, bool toggleState)
        {
            // Copying the flag handlers first keeps the list at index 4 complete before any state
            // changes.
            SortFlagsTogether();
            // Effect states are set directly through LEDEffectService rather than by clicking each
            // item toggle. Only device types returned by GetEditAllowedDeviceTypes are affected.
            SetStateOfAllEffectsOfType(displayLayoutElementType, toggleState);

            // Switching LEDFLAGLIGHTS also switches every LEDEFFECTFLAG effect to the same state.
            if (displayLayoutElementType == DisplayLayoutElementType.LEDFLAGLIGHTS)
            {
                //Hack
                SetStateOfAllEffectsOfType(DisplayLayoutElementType.LEDEFFECTFLAG, toggleState);
            }


            // Demos play only when switching on; switching off ends after the state change.
            if (!toggleState) return;
            switch (displayLayoutElementType)
            {
                case DisplayLayoutElementType.LEDEFFECTCAR:
                    LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
                    LEDEffectService.DemoEffect(GameDataWrapper.GameDataIdentifier.AbsActive, SimDeviceType.None,
                        2);
                    break;
                // Reads index 0 of the LEDEFFECTFLAG attribute list, so that list must not be
                // empty when this master is turned on.
                case DisplayLayoutElementType.LEDEFFECTFLAG:
                    LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
                    LEDEffectService.DemoEffect(GameDataWrapper.GameDataIdentifier.FlagGreen, SimDeviceType.None,
                        2);
                    // Show the flag lights
                    LedMediatorCarAssists
                        .GetLedMenuItemAttributeList(DisplayLayoutElementType.LEDEFFECTFLAG)[0]
                        .showDemoFlagLights(FIA_Flags.GreenFlag);
                    break;
                // This case also reads index 0 of the LEDEFFECTFLAG attribute list, not a list of
                // its own type.
                case DisplayLayoutElementType.LEDFLAGLIGHTS:
                    LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
                    LEDEffectService.DemoEffect(GameDataWrapper.GameDataIdentifier.FlagGreen, SimDeviceType.None,
                        2);
                    // Show the flag lights
                    LedMediatorCarAssists
                        .GetLedMenuItemAttributeList(DisplayLayoutElementType.LEDEFFECTFLAG)[0]
                        .showDemoFlagLights(FIA_Flags.GreenFlag);
                    break;
                // Idle effects have their state set above but get no demo.
                case DisplayLayoutElementType.LEDEFFECTIDLE:
                    break;
            }
        }

        private List<SimDeviceType> GetEditAllowedDeviceTypes()
        {
            var simDeviceTypes = new List<SimDeviceType>();
            // Always reads the first entry of LedMenuItemHandlerMaster, whatever element type is
            // being edited. It keeps each device type whose master button is interactable,
            // including the None key if that button is interactable.
            foreach (var simDeviceTypePair in LedMenuItemHandlerMaster[0].Value.listOfToggles)
            {
                if (simDeviceTypePair.Value.button.interactable)
                {
                    simDeviceTypes.Add(simDeviceTypePair.Key);
                }
            }

            return simDeviceTypes;
        }

        private void SetStateOfAllEffectsOfType(DisplayLayoutElementType displayLayoutElementType, bool toggleState)
        {
            var lEDEffectIdentifiers = LEDEffectService.GetLEDEffectIdentifiers();
            foreach (var lEDEffectIdentifier in lEDEffectIdentifiers)
            {
                // The allowed list is rebuilt for each identifier, so button interactability is
                // read anew for every effect.
                if (lEDEffectIdentifier.Serializables.DisplayLayoutElementType == displayLayoutElementType &&
                    GetEditAllowedDeviceTypes().Contains(lEDEffectIdentifier.Serializables.SimDeviceType))
                {
                    // Set all flags
                    lEDEffectIdentifier.setStateAction(toggleState);
                }
            }
        }

        private void ClickedSimDeviceTypeToggle(DisplayLayoutElementType displayLayoutElementType,
            SimDeviceType deviceType, bool toggleState)
        {
            // Running this first puts the flag-effect handlers into the list at index 4, so a
            // click for that list's type reaches them too.
            SortFlagsTogether();

            foreach (var pair in LedMenuItemsList)
            {
                if (pair.Key == displayLayoutElementType)
                {
                    foreach (var ledMenuItemHandler in pair.Value)
                    {
                        foreach (var simDeviceTypeHandler in ledMenuItemHandler.listOfToggles)
                        {
                            // Item toggles that cannot be interacted with keep their state.
                            if (simDeviceTypeHandler.Key == deviceType && simDeviceTypeHandler.Value.button.interactable)
                            {
                                //Hack this whole thing
                                if (displayLayoutElementType == DisplayLayoutElementType.LEDEFFECTCAR)
                                {
                                    // For LEDEFFECTCAR, the first matching toggle hands the whole
                                    // device type to DemoLedEffectCar and returns, so the item
                                    // buttons are not set one by one.
                                    DemoLedEffectCar(displayLayoutElementType, deviceType, toggleState);
                                    return;
                                }

                                // The flag brackets a SetButtonState call that notifies, since
                                // withoutNotify is false. The item's delegates therefore run while
                                // IsMasterToggled returns true, and resetting it right after keeps
                                // later user clicks reported as not coming from the master.
                                _isMasterAllToggled = true;
                                simDeviceTypeHandler.Value.SetButtonState(toggleState, false);
                                _isMasterAllToggled = false;
                            }
                        }
                    }
                }
            }
        }

        private void DemoLedEffectCar(DisplayLayoutElementType displayLayoutElementType, SimDeviceType deviceType,
            bool toggleState)
        {
            // The demo plays only when switching on; the state change below runs either way.
            if (toggleState)
            {
                LEDEffectService.DemoEffect(GameDataWrapper.GameDataIdentifier.AbsActive, SimDeviceType.None,
                    2);
            }

            var lEDEffectIdentifiers = LEDEffectService.GetLEDEffectIdentifiers();
            foreach (var lEDEffectIdentifier in lEDEffectIdentifiers)
            {
                // Changes only effects whose element type and device type both match, and whose
                // device type is allowed by the first master entry.
                if (lEDEffectIdentifier.Serializables.DisplayLayoutElementType == displayLayoutElementType &&
                    lEDEffectIdentifier.Serializables.SimDeviceType == deviceType && GetEditAllowedDeviceTypes().Contains(lEDEffectIdentifier.Serializables.SimDeviceType))
                {
                    // Set
                    lEDEffectIdentifier.setStateAction(toggleState);
                }
            }
        }

        private void SortFlagsTogether()
        {
            // Hack: Find a way to sort them directly with the enum.
            foreach (var pair in LedMenuItemsList)
            {
                if (pair.Key == DisplayLayoutElementType.LEDEFFECTFLAG)
                {
                    foreach (var ledMenuItemHandler in pair.Value)
                    {
                        // This is a hack so the flags is at the back of the list.
                        var i = 4;
                        // Each LEDEFFECTFLAG handler also stays in its own list, so it appears in
                        // two lists unless index 4 is the LEDEFFECTFLAG entry. The Contains check
                        // makes repeated calls add nothing new.
                        if (!LedMenuItemsList[i].Value.Contains(ledMenuItemHandler))
                            LedMenuItemsList[i].Value.Add(ledMenuItemHandler);
                    }
                }
            }
        }

        private bool GetAllTogglesState(List<SerializableKeyValuePair<SimDeviceType, ToggleButtonHandler>> allToggles)
        {
            // All returns true for an empty list.
            return allToggles.All(x => x.Value.GetButtonState());
        }

        private void CheckMasterToggleState(DisplayLayoutElementType displayLayoutElementType,
            SimDeviceType deviceType)
        {
            bool allToggles;
            var toggleList = new List<SerializableKeyValuePair<SimDeviceType, ToggleButtonHandler>>();
            foreach (var pair in LedMenuItemsList)
            {
                if (displayLayoutElementType == pair.Key)
                {
                    foreach (var ledMenuItemHandler in pair.Value)
                    {
                        foreach (var simDeviceTypeHandler in ledMenuItemHandler.listOfToggles)
                        {
                            // Only visibility is checked here, not interactability, unlike
                            // CheckLEDUIState.
                            if (simDeviceTypeHandler.Key == deviceType &&
                                simDeviceTypeHandler.Value.GetVisibility() == true)
                            {
                                toggleList.Add(simDeviceTypeHandler);
                            }
                        }
                    }
                }
            }

            // For example, visible Wheelbase toggles on, on, off give false. With no visible
            // Wheelbase toggles the list is empty, and the master shows on.
            allToggles = GetAllTogglesState(toggleList);

            foreach (var pair in LedMenuItemHandlerMaster)
            {
                if (pair.Key == displayLayoutElementType)
                {
                    //Hack this.
                    foreach (var toggle in pair.Value.listOfToggles)
                    {
                        if (toggle.Key == deviceType)
                        {
                            // Set without notify, and the return means only the first matching
                            // master toggle is updated.
                            toggle.Value.SetButtonState(allToggles, true);
                            return;
                        }
                    }
                }
            }
        }

        private void CheckMasterAllToggle(DisplayLayoutElementType displayLayoutElementType)
        {
            // Starts true, so an element type with no interactable device toggle, or with no
            // master entry, ends up on.
            var masterAllToggle = true;

            foreach (var masterToggle in LedMenuItemHandlerMaster)
            {
                // Once a master entry has an off toggle, later entries are not checked.
                if (!masterAllToggle)
                    break;
                
                if (masterToggle.Key == displayLayoutElementType)
                {
                    foreach (var pair2 in masterToggle.Value.listOfToggles)
                    {
                        //We know that peddelboards doesn't exists yet in all the instances, maybe use something else as a check.
                        //Not a very big performance problem since this isn't called a lot.
                        if (pair2.Key != SimDeviceType.None && pair2.Value.button.interactable)
                        {
                            if(!pair2.Value.GetButtonState())
                            {
                                masterAllToggle = false;
                                break;
                            }
                            else
                            {
                                masterAllToggle = true;
                            }
                        }
                    }
                }
            }

            //Hack
            foreach (var masterAllHandler in LedMenuItemHandlerMaster)
            {
                if (masterAllHandler.Key == displayLayoutElementType)
                {
                    // Index 0 of each matching master is treated as the all-devices toggle. It is
                    // set without notify, so this refresh does not feed back into
                    // MasterToggleClicked.
                    masterAllHandler.Value.listOfToggles[0].Value.SetButtonState(masterAllToggle, true);
                }
            }
        }

        #endregion
    }
}
