/*
 * Drives the LED settings sub-panel that lists car-assist effects and flag effects, and lets the
 * user enable them per device. RebuildMenu reads every LED effect identifier from the effect
 * service and wraps each one in a LedMenuItemAttributes. It sorts them into two static lists that
 * every instance shares, then has the prefab handler create the UI items from those lists. The
 * flag-mode radio group stores its index in the LED profile. After two end-of-frame waits it
 * either demos a steering wheel flag effect or switches into SimHub mode, and then rebuilds the
 * menu. Device-connection events and the non-connected edit toggle decide which device toggles
 * stay interactable. Init wires the profile, radio, device and UI-bus callbacks, and the rest
 * relies on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ProfileManagement;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using Mediators.Handlers;
using UI.LEDConfiguration;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using GameDataWrapper = Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;

namespace Mediators.LedRendering
{
    using Display = global::Display;
    /// <summary>
    /// Mediator for the car-assist and flag LED sub-panels. Its item lists and demo-reset handle
    /// are static, so all instances read and overwrite the same data.
    /// </summary>
    [Serializable]
    public class LedMediatorCarAssists : SubPanelMediatorBase
    {
        #region Variables

        [SerializeField] private Transform carAssistParentLedMenuItem;
        [SerializeField] private Transform flagsParentLedMenuItem;

        [SerializeField] private RadioButtonGroup ledFlagsRadioButtonGroup;
        [SerializeField] private CanvasGroup ledFlagsRadioButtonCanvasGroup;

        [FormerlySerializedAs("LedPrefabDataHandler")] [SerializeField] private LedPrefabDataHandler ledPrefabDataHandler;
        [SerializeField] private FoldoutMenuButton flagPageFoldoutMenuButton;

        [SerializeField] private List<ToolTipInstantiator> _toolTipsInBottom;
        /// <summary>
        /// Seconds a flag-light demo stays active before ResetFlagLedDemoAfterTime sets the demo
        /// identifier back to FIA_Flags.Max.
        /// </summary>
        [SerializeField] private float flagDemoWaitTime = 2f;

        [SerializeField] private ToggleButtonHandler editNonConnectedToggle;

        /// <summary>
        /// Tooltip texts keyed by game data identifier. The same list is handed to
        /// InstantiateMenuItems for both the car list and the flag list.
        /// </summary>
        [SerializeField] private List<SerializableKeyValuePair<GameDataWrapper.GameDataIdentifier, LocalizedString>>
            ledMenuItemTooltips;

        /// <summary>
        /// These are static so GetLedMenuItemAttributeList can return them without an instance.
        /// RebuildMenu clears and refills the same list objects, so a reference handed out earlier
        /// sees the new contents.
        /// </summary>
        private static List<LedMenuItemAttributes> ledMenuItemAttributesListFlagEffect = new List<LedMenuItemAttributes>();
        private static List<LedMenuItemAttributes> ledMenuItemAttributesListCarEffect = new List<LedMenuItemAttributes>();

        /// <summary>
        /// Handle of the pending demo reset. OnShowDemoFlagLights stops it before scheduling a new
        /// one.
        /// </summary>
        private static Coroutine flagLedDemoResetCoroutine;

        /// <summary>
        /// Set to true when SimHub flag mode is chosen. Set to false only after an AllLeds or
        /// Priority demo actually plays. RebuildMenu, GetSavedSettings and OnNonConnectedToggle
        /// read it to keep the steering wheel flag-light items in their SimHub state.
        /// </summary>
        private bool simhubMode;

        #endregion

        #region Public Methods

        /// <summary>
        /// Wires every callback. The menu itself is built by RebuildMenu when the LED profile
        /// changes, not here.
        /// </summary>
        public override void Init()
        {
            ledPrefabDataHandler.Init();

            ProfileManagerHandler.LED.AddProfileChangeAction(RebuildMenu);

            SubscribeToFlagLedModeRadioBtn();

            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChanged;

            flagPageFoldoutMenuButton.Init(flagsParentLedMenuItem);

            editNonConnectedToggle.AddToToggleButtonDelegate(OnNonConnectedToggle);

            GetSavedSettings();

            // Each subscription fetches the other panel's current state so the decision sees both
            // panels. SubPanelStateHandle ORs its two arguments, so which panel's state lands in
            // which parameter does not change the result.
            UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.LEDMenuAssists),
                stateFlags =>
                {
                    UIBus.GetCurrentDataStateWithAction(new ControlWrapperInfo(UIIdentifier.LEDMenuFlags),
                        stateAssists =>
                        {
                            SubPanelStateHandle(stateAssists, stateFlags);
                        });
                });
            
            UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.LEDMenuFlags),
                stateFlags =>
                {
                    UIBus.GetCurrentDataStateWithAction(new ControlWrapperInfo(UIIdentifier.LEDMenuAssists),
                        stateAssists =>
                        {
                            SubPanelStateHandle(stateAssists, stateFlags);
                        });
                });
        }

        /// <summary>
        /// Either panel open is enough to enable. For example, assists true and flags false
        /// enables; only both false disables.
        /// </summary>
        private void SubPanelStateHandle(UIDataState dataStateAssists, UIDataState dataStateFlags)
        {
            if (dataStateAssists.GetState<bool>() || dataStateFlags.GetState<bool>())
            {
                OnSubPanelEnable();
            }
            else
            {
                OnSubPanelDisable();
            }
        }
        
        public override void OnSubPanelDisable()
        {
            editNonConnectedToggle.gameObject.SetActive(false);
        }

        public override void OnSubPanelEnable()
        {
            editNonConnectedToggle.gameObject.SetActive(true);
            // Opening either panel also asks the LED master to switch into Game state.
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
        }

        public override void GetSavedSettings()
        {
            // int.MinValue marks a missing int key. In that case the bool key with the same name
            // is read and converted, so true loads as radio index 1 and false as index 0.
            int stateToLoad = ProfileManagerHandler.LED.GetCurrentProfile().TryGetIntKey(CarAssistMenuStates.FLAGLEDMODEALL, int.MinValue);

            if (stateToLoad == int.MinValue)
            {
                stateToLoad = Convert.ToInt32(ProfileManagerHandler.LED.GetCurrentProfile().GetBoolKey(CarAssistMenuStates.FLAGLEDMODEALL));
            }

            ledFlagsRadioButtonGroup.RadioButtonSelectWithIndex(stateToLoad);

            // Re-applies the SimHub temporary state when the mode is already SimHub, because
            // selecting the radio index alone does not set it.
            if (simhubMode)
            {
                SetSimhubStateOnSteeringWheelEffects();
            }
        }

        /// <summary>
        /// Returns the live shared list for car or flag effects. The flag list also holds
        /// LEDFLAGLIGHTS items. Any other type gets a new empty list, so callers never receive
        /// null.
        /// </summary>
        public static List<LedMenuItemAttributes> GetLedMenuItemAttributeList(Display.DisplayLayoutElementType displayLayoutElementType)
        {
            if (displayLayoutElementType == Display.DisplayLayoutElementType.LEDEFFECTFLAG)
            {
                return ledMenuItemAttributesListFlagEffect;
            }

            if (displayLayoutElementType == Display.DisplayLayoutElementType.LEDEFFECTCAR)
            {
                return ledMenuItemAttributesListCarEffect;
            }

            return new List<LedMenuItemAttributes>();
        }

        #endregion

        #region Private Methods

        #region Flag LEDs

        private void SubscribeToFlagLedModeRadioBtn()
        {
            // The index argument is ignored; ChangeToFlagLeds reads the current index back from
            // the group.
            ledFlagsRadioButtonGroup.AddRadioButtonOnAction(index =>
            {
                ChangeToFlagLeds();
            });
        }

        private void ChangeToFlagLeds()
        {
            var profile = ProfileManagerHandler.LED.GetCurrentProfile();

            int stateToSet = ledFlagsRadioButtonGroup.GetCurrentIndex();

            // Saved as an int key. GetSavedSettings reads the same key on load.
            profile.AddOrUpdateIntKey(CarAssistMenuStates.FLAGLEDMODEALL, stateToSet);

            ProfileManagerHandler.LED.UpdateOrAddProfile(profile);

            // The radio index is cast straight to FlagModeStates, so the button order must match
            // the enum order.
            CoroutineHandler.StartCoroutineExternalWithAction(CO_SetTempStateAndRunDemo((FlagModeStates)stateToSet));
        }

        private IEnumerator CO_SetTempStateAndRunDemo(FlagModeStates flagMode)
        {
            // Waits for two end-of-frame points so the demo and rebuild run only after the current
            // frames have finished.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            var effectGameIdentifier = FindFirstEnabledSteeringWheelEffectIdentifier();

            var flagModeCalc = flagMode;

            // A demo plays only if some steering wheel flag item is enabled. With none enabled,
            // AllLeds or Priority leaves simhubMode unchanged.
            if (effectGameIdentifier != GameDataWrapper.GameDataIdentifier.None)
            {
                if (flagModeCalc == FlagModeStates.AllLeds || flagModeCalc == FlagModeStates.Priority)
                {
                    // Passes true only for AllLeds, which also runs the device-wide effect demo.
                    PlaySteeringWheelDemoWithIdentifier(effectGameIdentifier, flagModeCalc == FlagModeStates.AllLeds);
                    simhubMode = false;
                }
            }

            if (flagModeCalc == FlagModeStates.SimHub)
            {
                SetSimhubStateOnSteeringWheelEffects();
                simhubMode = true;
            }

            // Rebuild runs last so it reads the simhubMode value set just above.
            RebuildMenu();
        }

        /// <summary>
        /// Calls the temporary-state action with false on every steering wheel item of type
        /// LEDFLAGLIGHTS in the flag list.
        /// </summary>
        private void SetSimhubStateOnSteeringWheelEffects()
        {
            foreach (var identifier in ledMenuItemAttributesListFlagEffect)
            {
                if (identifier.SimDeviceType == SimDeviceType.SteeringWheel && identifier.DisplayLayoutElementType == Display.DisplayLayoutElementType.LEDFLAGLIGHTS)
                {
                    identifier.itemTempStateAction.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Every enabled steering wheel item whose identifier matches gets the flag-light demo. In
        /// AllLeds mode it also gets DemoEffect with SimDeviceType.None.
        /// </summary>
        private void PlaySteeringWheelDemoWithIdentifier(GameDataWrapper.GameDataIdentifier identifier, bool flagModeAll)
        {
            foreach (var identifierInList in ledMenuItemAttributesListFlagEffect)
            {
                if (identifierInList.gameDataIdentifier == identifier && identifierInList.SimDeviceType == SimDeviceType.SteeringWheel && identifierInList.State)
                {
                    if (flagModeAll)
                    {
                        LEDHandling.LEDEffectService.DemoEffect(identifierInList.gameDataIdentifier, SimDeviceType.None);
                    }

                    identifierInList.showDemoFlagLights(GameDataMediator.GetFiaFlagsFromGameDataIdentifier(identifierInList.gameDataIdentifier));
                }
            }
        }
        /// <summary>
        /// Builds a one-off item for the first green flag-light identifier from the service and
        /// demos it. First throws if the service has no such identifier.
        /// </summary>
        public void PlaySteeringWheelGreenFlagDemo()
        {
            var ledMenuItem = CreateNewLedMenuItemAttributes(LEDHandling.LEDEffectService.GetLEDEffectIdentifiers().First(x =>

                x.Serializables.DisplayLayoutElementType == Display.DisplayLayoutElementType.LEDFLAGLIGHTS &&
                x.Serializables.GameDataIdentifiers[0] == GameDataWrapper.GameDataIdentifier.FlagGreen));

            // The demo callback must be set on this one-off item; only RebuildMenu sets it on list
            // items.
            ledMenuItem.showDemoFlagLights = OnShowDemoFlagLights;

            ledMenuItem.showDemoFlagLights(GameDataMediator.GetFiaFlagsFromGameDataIdentifier(ledMenuItem.gameDataIdentifier));
        }

        /// <summary>
        /// Writes the state straight through the service identifier's action, not through the
        /// cached menu lists.
        /// </summary>
        public void SetGreenFlagState(bool state)
        {
            LEDHandling.LEDEffectService.GetLEDEffectIdentifiers().First(x =>

                x.Serializables.DisplayLayoutElementType == Display.DisplayLayoutElementType.LEDFLAGLIGHTS &&
                x.Serializables.GameDataIdentifiers[0] == GameDataWrapper.GameDataIdentifier.FlagGreen).setStateAction(state);
        }

        /// <summary>
        /// Reads the cached flag list. First throws if that list holds no green flag-light item,
        /// for example before any RebuildMenu.
        /// </summary>
        public bool GetGreenFlagState()
        {
            return ledMenuItemAttributesListFlagEffect.First(x =>
                x.gameDataIdentifier == GameDataWrapper.GameDataIdentifier.FlagGreen
                && x.DisplayLayoutElementType == Display.DisplayLayoutElementType.LEDFLAGLIGHTS).State;
        }

        /// <summary>
        /// The loop never breaks, so the result is the last enabled steering wheel item in list
        /// order, or None if there is none.
        /// </summary>
        private GameDataWrapper.GameDataIdentifier FindFirstEnabledSteeringWheelEffectIdentifier()
        {
            var identifier = GameDataWrapper.GameDataIdentifier.None;

            foreach (var menuItem in ledMenuItemAttributesListFlagEffect)
            {
                if (menuItem.SimDeviceType == SimDeviceType.SteeringWheel && menuItem.State)
                {
                    identifier = menuItem.gameDataIdentifier;
                }
            }

            return identifier;
        }

        #endregion
        /// <summary>
        /// Clears and refills both shared lists from the service. Car effects go to one list. Flag
        /// effects and flag lights go to the other. Items of any other type are built but dropped.
        /// </summary>
        private void RebuildMenu()
        {
            ledMenuItemAttributesListFlagEffect.Clear();
            ledMenuItemAttributesListCarEffect.Clear();

            foreach (var displayLayoutElementIdentifier in LEDHandling.LEDEffectService.GetLEDEffectIdentifiers())
            {
                var ledMenuItem = CreateNewLedMenuItemAttributes(displayLayoutElementIdentifier);

                // Every item gets the flag-light demo callback, including car items.
                ledMenuItem.showDemoFlagLights = OnShowDemoFlagLights;

                switch (displayLayoutElementIdentifier.Serializables.DisplayLayoutElementType)
                {
                    case Display.DisplayLayoutElementType.LEDEFFECTCAR:
                        ledMenuItemAttributesListCarEffect.Add(ledMenuItem);
                        break;

                    case Display.DisplayLayoutElementType.LEDEFFECTFLAG:
                    case Display.DisplayLayoutElementType.LEDFLAGLIGHTS:
                        ledMenuItemAttributesListFlagEffect.Add(ledMenuItem);
                        break;
                }
            }

            // Old UI items are destroyed before new ones are made, so items from an earlier
            // profile never stay on screen.
            ledPrefabDataHandler.DestroyOldMenuItems();

            ledPrefabDataHandler.InstantiateMenuItems(ledMenuItemAttributesListCarEffect, ledMenuItemTooltips, carAssistParentLedMenuItem, false);
            // Flag items follow the foldout's current state; car items are always created with
            // false.
            ledPrefabDataHandler.InstantiateMenuItems(ledMenuItemAttributesListFlagEffect, ledMenuItemTooltips, flagsParentLedMenuItem,
                flagPageFoldoutMenuButton.GetFoldOutState());

            // Sets the temporary state of each enabled steering wheel flag item. Radio index 0
            // gives flagsState true, so false is passed. Index 1 gives true. SimHub mode forces
            // false whatever the index.
            foreach (var effectItem in ledMenuItemAttributesListFlagEffect)
            {
                if (effectItem.State && effectItem.SimDeviceType == SimDeviceType.SteeringWheel)
                {
                    var flagsState = ledFlagsRadioButtonGroup.GetCurrentIndex() == 0;

                    if (simhubMode)
                    {
                        flagsState = true;
                    }

                    effectItem.itemTempStateAction(flagsState == false);
                }
            }

            // New items are added under the parents, so the foldout button is moved back to the
            // end.
            flagPageFoldoutMenuButton.SetAsLastSibling();

            // Re-sends flag-light priorities to the wheel; the coroutine waits until the flag list
            // is non-empty.
            CoroutineHandler.StartCoroutineExternalWithAction(OnFlagLightSetupChanged());

            // Re-applies interactable states to the freshly created items using the toggle's
            // current value.
            OnNonConnectedToggle(editNonConnectedToggle.GetButtonState());

            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListCarEffect);
            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListFlagEffect);
        }

        /// <summary>
        /// Tooltips show below the cursor only while the flag foldout is open.
        /// </summary>
        private void SetTooltipPositions()
        {
            foreach (var tooltip in _toolTipsInBottom)
            {
                tooltip.SetToolTipBelowCursor = flagPageFoldoutMenuButton.GetFoldOutState();
            }
        }

        /// <summary>
        /// The title is the override name when it is non-empty. Otherwise it is the localized
        /// friendly name of the first game data identifier, and it stays null if no name is found.
        /// Only GameDataIdentifiers[0] is used for the identifier as well.
        /// </summary>
        private static LedMenuItemAttributes CreateNewLedMenuItemAttributes(Display.Profile.DisplayLayoutElementIdentifier identifier)
        {
            var ledMenuItem = new LedMenuItemAttributes();

            if (identifier.overrideName != string.Empty)
            {
                ledMenuItem.title = identifier.overrideName;
            }
            else
            {
                var gameDataIdentifierName = GameDataMediator.GetGameDataIdentifierHumanFriendlyName(identifier.Serializables.GameDataIdentifiers[0]);

                if (gameDataIdentifierName != null)
                {
                    ledMenuItem.title = gameDataIdentifierName.GetLocalizedString();
                }
            }

            ledMenuItem.gameDataIdentifier = identifier.Serializables.GameDataIdentifiers[0];

            ledMenuItem.ItemColor = identifier.Serializables.Color;

            // The identifier's delegates are stored as they are, so toggling a menu item invokes
            // the identifier's own state actions.
            ledMenuItem.itemStateAction = identifier.setStateAction;
            ledMenuItem.itemTempStateAction = identifier.setStateTempAction;

            ledMenuItem.SimDeviceType = identifier.Serializables.SimDeviceType;

            // State is taken once at build time from the serialized value.
            ledMenuItem.State = identifier.Serializables.state;
            ledMenuItem.DisplayLayoutElementType = identifier.Serializables.DisplayLayoutElementType;

            ledMenuItem.showDemo = identifier.overrideDataAction;

            ledMenuItem.priorityLevel = identifier.priorityLevel;

            return ledMenuItem;
        }

        /// <summary>
        /// Only an Added event counts as connected; every other event type is handled as a
        /// disconnect. A steering wheel change also re-sends the flag-light priorities.
        /// </summary>
        private void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            bool connectionState = deviceChangedEventArgs.eventType == DeviceChangedEventType.Added;

            switch (deviceChangedEventArgs.deviceIdentifier.DeviceType)
            {
                case SimDeviceType.SteeringWheel:
                    CoroutineHandler.StartCoroutineExternalWithAction(OnFlagLightSetupChanged());
                    CheckDeviceLedAllowedState(MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel(), connectionState);
                    break;
                case SimDeviceType.Wheelbase:
                    CheckDeviceLedAllowedState(WheelbaseDataMediator.GetCurrentRenroTorWheelbase(), connectionState);
                    break;
                case SimDeviceType.Pedal:
                    CheckDeviceLedAllowedState(MediatorPedalsMaster.CurrentPedal, connectionState);
                    break;
            }

            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListCarEffect);
            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListFlagEffect);
        }

        /// <summary>
        /// Whichever branch runs, each device currently present is checked with the default
        /// connected override. Each missing device type then has its toggles set to the toggle
        /// state, so they are editable only while the toggle is on.
        /// </summary>
        private void OnNonConnectedToggle(bool state)
        {
            RenroTorPedal pedal = null;
            RenroTorWheelbase wheelbase = null;
            RenroTorSteeringWheel steeringWheel = null;

            if (!state) //Turned off
            {
                if (MediatorPedalsMaster.CurrentPedal != null)
                {
                    pedal = MediatorPedalsMaster.CurrentPedal;
                }
                if (WheelbaseDataMediator.GetCurrentRenroTorWheelbase() != null)
                {
                    wheelbase = WheelbaseDataMediator.GetCurrentRenroTorWheelbase();
                }
                if (MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() != null)
                {
                    steeringWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
                }

                if(pedal != null)
                {
                    CheckDeviceLedAllowedState(pedal);
                }
                if(wheelbase != null)
                {
                    CheckDeviceLedAllowedState(wheelbase);
                }
                if(steeringWheel != null)
                {
                    CheckDeviceLedAllowedState(steeringWheel);
                }
            }
            else
            {
                if (MediatorPedalsMaster.CurrentPedal != null)
                {
                    CheckDeviceLedAllowedState(MediatorPedalsMaster.CurrentPedal);
                }
                if (WheelbaseDataMediator.GetCurrentRenroTorWheelbase() != null)
                {
                    CheckDeviceLedAllowedState(WheelbaseDataMediator.GetCurrentRenroTorWheelbase());
                }
                if (MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() != null)
                {
                    CheckDeviceLedAllowedState(MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel());
                }
            }

            if (MediatorPedalsMaster.CurrentPedal == null)
            {
                SetDisconnectedDeviceState(SimDeviceType.Pedal, state);
            }
            if (WheelbaseDataMediator.GetCurrentRenroTorWheelbase() == null)
            {
                SetDisconnectedDeviceState(SimDeviceType.Wheelbase, state);
            }
            if (MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() == null)
            {
                SetDisconnectedDeviceState(SimDeviceType.SteeringWheel, state);
            }

            // In SimHub mode with the toggle off, the steering wheel's flag-light toggles are
            // locked and its toggles for all other layout types are unlocked.
            if (simhubMode && editNonConnectedToggle.GetButtonState() == false)
            {
                SetToggleInteractableState(SimDeviceType.SteeringWheel, Display.DisplayLayoutElementType.LEDFLAGLIGHTS);
            }

            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListCarEffect);
            ledPrefabDataHandler.CheckLEDUIState(ledMenuItemAttributesListFlagEffect);
        }

        /// <summary>
        /// stateOverride true means treat the device as connected. Both handler collections are
        /// updated. For a steering wheel, the radio group is enabled if the toggle is on, or if the
        /// wheel has flag-light LEDs and counts as connected.
        /// </summary>
        private void CheckDeviceLedAllowedState(RenroTorDevice deviceIdentifier, bool stateOverride = true)
        {
            var stateOverride1 = stateOverride;

            foreach (var ledMenuItem in ledPrefabDataHandler.LedMenuItemsList)
            {
                foreach (var menuItem in ledMenuItem.Value)
                {
                    CheckDeviceLedAllowedStateOnAllMenuItems(menuItem, deviceIdentifier, stateOverride1);
                }
            }

            foreach (var pair in ledPrefabDataHandler.LedMenuItemHandlerMaster)
            {
                CheckDeviceLedAllowedStateOnAllMenuItems(pair.Value, deviceIdentifier, stateOverride1);
            }

            if (deviceIdentifier.GetDeviceIdentifier().DeviceType == SimDeviceType.SteeringWheel)
            {
                var steeringWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
                UpdateRadioGroupTextColor(editNonConnectedToggle.GetButtonState() || (steeringWheel.HasFlagLightsLeds() && stateOverride1));
            }
        }

        /// <summary>
        /// Full opacity when enabled, 0.2 when not. Input is blocked together with the dimming.
        /// </summary>
        public void UpdateRadioGroupTextColor(bool deviceConnectState)
        {
            if (deviceConnectState)
            {
                ledFlagsRadioButtonCanvasGroup.alpha = 1f;
            }
            else
            {
                ledFlagsRadioButtonCanvasGroup.alpha = 0.2f;
            }

            ledFlagsRadioButtonCanvasGroup.interactable = deviceConnectState;
            ledFlagsRadioButtonCanvasGroup.blocksRaycasts = deviceConnectState;
        }

        /// <summary>
        /// A pedal's capability comes from the class found through its override. Other devices use
        /// their own device class.
        /// </summary>
        private void CheckDeviceLedAllowedStateOnAllMenuItems(LedMenuItemHandler menuItem, RenroTorDevice device, bool deviceConnectState)
        {
            bool allowedState;

            if (device.GetDeviceIdentifier().DeviceType == SimDeviceType.Pedal)
            {
                //We need to retrieve the correct LED effect capability of the pedal (Override Identifier not pedal class)
                allowedState = LedMediatorMaster.CheckIfDeviceLEDEffectAllowed(DeviceUpgradeMediator.FindPedalClassFromOverride((RenroTorPedal)device));
            }
            else
            {
                allowedState = LedMediatorMaster.CheckIfDeviceLEDEffectAllowed(device.GetDeviceIdentifier().DeviceClass);
            }

            // && binds tighter than ||. Connected but not allowed with the toggle off gives false;
            // with the toggle on the result is true in every case.
            var setInteractableState = deviceConnectState && allowedState || editNonConnectedToggle.GetButtonState();

            menuItem.SetToggleInteractable(device.GetDeviceIdentifier().DeviceType, setInteractableState);
        }

        /// <summary>
        /// Applies one interactable value for the given device type to every item in both handler
        /// collections.
        /// </summary>
        private void SetDisconnectedDeviceState(SimDeviceType simDeviceType, bool toggleState)
        {
            foreach (var pair in ledPrefabDataHandler.LedMenuItemsList)
            {
                foreach (var menuItem in pair.Value)
                {
                    menuItem.SetToggleInteractable(simDeviceType, toggleState);
                }
            }

            foreach (var ledMenuItemHandler in ledPrefabDataHandler.LedMenuItemHandlerMaster)
            {
                ledMenuItemHandler.Value.SetToggleInteractable(simDeviceType, toggleState);
            }
        }

        /// <summary>
        /// Only used when receiving data via Simhub
        /// </summary>
        public void SetToggleInteractableState(SimDeviceType simDeviceType, Display.DisplayLayoutElementType displayLayoutElementType)
        {
            bool stateToSet;

            // Items whose layout type matches become non-interactable for the device; items of
            // every other type become interactable.
            foreach (var pair in ledPrefabDataHandler.LedMenuItemsList)
            {
                if (pair.Key == displayLayoutElementType)
                {
                    stateToSet = false;
                }
                else
                {
                    stateToSet = true;
                }

                foreach (var menuItem in pair.Value)
                {
                    menuItem.SetToggleInteractable(simDeviceType, stateToSet);
                }
            }

            foreach (var pair in ledPrefabDataHandler.LedMenuItemHandlerMaster)
            {
                if (pair.Key == displayLayoutElementType)
                {
                    stateToSet = false;
                }
                else
                {
                    stateToSet = true;
                }

                pair.Value.SetToggleInteractable(simDeviceType, stateToSet);
            }
        }

        IEnumerator OnFlagLightSetupChanged()
        {
            // Waits until RebuildMenu has filled the flag list. Then it pushes each steering wheel
            // flag-light item to the wheel.
            yield return new WaitUntil(() => ledMenuItemAttributesListFlagEffect.Count != 0);

            for (int i = 0; i < ledMenuItemAttributesListFlagEffect.Count; i++)
            {
                var effect = ledMenuItemAttributesListFlagEffect[i];

                if (effect.DisplayLayoutElementType == Display.DisplayLayoutElementType.LEDFLAGLIGHTS && effect.SimDeviceType == SimDeviceType.SteeringWheel)
                {
                    OnFlagLightSetupItemToggle(effect, i, true);
                }
            }
        }

        private void OnFlagLightSetupItemToggle(LedMenuItemAttributes attributes, int index, bool noUpdate = false)
        {
            // Nothing is sent while no steering wheel is present.
            if (MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() == null)
            {
                return;
            }

            var fiaFlag = GameDataMediator.GetFiaFlagsFromGameDataIdentifier(attributes.gameDataIdentifier);

            // Enabled items register a priority with exactly six colours, made by cycling
            // ItemColor. For example, [red, blue] becomes red, blue, red, blue, red, blue.
            // ItemColor needs at least one entry. Disabled items remove their flag's priority.
            if (attributes.State)
            {
                List<Color> colorsToProcess = new List<Color>();

                int counter = 0;

                while (colorsToProcess.Count < 6)
                {
                    var colorOut = attributes.ItemColor[counter];

                    colorsToProcess.Add(colorOut);

                    counter++;

                    if (counter >= attributes.ItemColor.Count)
                    {
                        counter = 0;
                    }
                }

                LedMediatorSteeringWheel.SetFlagLedPriority(fiaFlag, colorsToProcess, attributes.priorityLevel);
            }
            else
            {
                LedMediatorSteeringWheel.RemoveFlagLedPriority(fiaFlag);
            }
        }

        /// <summary>
        /// Sets the flag to demo and cancels any pending reset. It then schedules a new reset and
        /// stores its handle through the callback, so repeated calls keep the demo running until
        /// flagDemoWaitTime after the last call.
        /// </summary>
        private void OnShowDemoFlagLights(FIA_Flags flag)
        {
            LedMediatorSteeringWheel.FlagLedDemoIdentifier = flag;

            if (flagLedDemoResetCoroutine != null)
            {
                CoroutineHandler.StopCoroutineExternal(flagLedDemoResetCoroutine);
            }

            Action<Coroutine> callback = coroutine =>
            {
                flagLedDemoResetCoroutine = coroutine;
            };

            CoroutineHandler.StartCoroutineExternalWithAction(ResetFlagLedDemoAfterTime(flagDemoWaitTime), callback);
        }

        private IEnumerator ResetFlagLedDemoAfterTime(float waitTime)
        {
            yield return new WaitForSeconds(waitTime);
            LedMediatorSteeringWheel.FlagLedDemoIdentifier = FIA_Flags.Max;
        }

        /// <summary>
        /// True if any enabled item for the device type exists in either list. It reflects the
        /// State values captured at the last rebuild.
        /// </summary>
        public bool GetDeviceAnyCarAssistsState(SimDeviceType deviceType)
        {
            var carEffects = ledMenuItemAttributesListCarEffect.Any(x => x.SimDeviceType == deviceType && x.State);
            var flagEffects = ledMenuItemAttributesListFlagEffect.Any(x => x.SimDeviceType == deviceType && x.State);

            return carEffects || flagEffects;
        }

        #endregion
    }
}
