/*
 * Picks the first connected handbrake from GlobalDeviceManager, keeps polling it and passes its
 * data to callbacks registered through the static Add methods. CO_GetActiveHandbrake runs after
 * each handbrake device change. It moves the event subscriptions to the chosen device and restarts
 * the analog-input polling coroutine. It starts the mode-polling coroutine if none is running.
 * Device property events only store data and set flags; Update later runs the callbacks with that
 * data, so they run inside the Unity frame loop. Saving is debounced: each
 * SaveSettingsToCurrentHandbrake call writes the settings into the default profile and resets
 * saveDelay. Only one CO_SaveWithDelay run is active at a time, and it sends the save command to
 * the device when the countdown reaches zero. The HandbrakeMenu UI state turns panelEnabled on and
 * off, which controls how often the device is polled.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using MenuHandling.DialogBoxes;
using Mediators.Pedals;
using Optimization;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Handbrake;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using TMPro;
using UI.ProductGraphics;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Mediators.Handbrake
{
    public partial class MediatorHandbrakeMaster : SingletonMonoBehaviour<MediatorHandbrakeMaster>, IMasterMediator
    {
        /// <summary>
        /// Set to true when CO_GetActiveHandbrake picks a handbrake, and back to false when it
        /// finds none.
        /// </summary>
        public static bool HandbrakeFound;

        [SerializeField] private MediatorHandbrakeCalibration mediatorHandbrakeCalibration;
        [SerializeField] private MediatorHandbrakeMap mediatorHandbrakeMap;

        /// <summary>
        /// Stops a second CO_GetActiveHandbrake run from starting while one is in progress; the
        /// finally block clears it even after an exception.
        /// </summary>
        private bool _gettingActiveHandbrake;
        private Coroutine _coroutineHandbrakeInput;
        /// <summary>
        /// Null while no mode polling is running; the coroutine sets this back to null when it
        /// ends, so the next chosen handbrake can start it again.
        /// </summary>
        private Coroutine _coroutineHandbrakeModePeriodically;
        /// <summary>
        /// Set by the property handler and cleared by Update before it runs the input callbacks.
        /// </summary>
        private bool _handbrakeInputUpdated;
        /// <summary>
        /// Tells Update that _lastDeviceEventArgs has entries to deliver.
        /// </summary>
        private bool _handbrakeEventArgsUpdated;

        [SerializeField] private LocalizedString fileBrowserImportTitleText;
        [SerializeField] private LocalizedString userDialogAskCancelText;
        [SerializeField] private LocalizedString userDialogAskAcceptText;
        [SerializeField] private LocalizedString userDialogAskWarningText;

        [SerializeField] private TextMeshProUGUI infoMenuFirmwareVersionText;
        [SerializeField] private TextMeshProUGUI infoMenuFirmwareVersionTitleText;
        [SerializeField] private Button infoMenuFirmwareVersionButton;

        [SerializeField] private LocalizedString localizedStringHandbrake;
        [SerializeField] private LocalizedString localizedStringVersion;
        [SerializeField] private LocalizedString updateWithArgs;
        [SerializeField] private LocalizedString areUpToDateWithArgs;

        [SerializeField] private UIbuttonGroupHandlerButtonSetup<ButtonWrapper, HandbrakeContextButtons> contextMenuSetup;
        [SerializeField] private ContextMenuWrapper contextMenuBoxPrefab;

        /// <summary>
        /// Holds the most recently started CO_SaveWithDelay coroutine.
        /// </summary>
        public Coroutine saveCoroutine;
        private bool panelEnabled;
        private Action destroyContextMenuAction;

        /// <summary>
        /// Callback lists filled by the static Add methods below and run through ActionUtil. A
        /// callback added twice is stored twice.
        /// </summary>
        private List<Action> _newHandbrakeActions = new List<Action>();
        private List<Action> _onPanelEnableActions = new List<Action>();
        private List<Action> _onPanelDisableActions = new List<Action>();
        private List<Action<HandbrakeInputHolder[]>> _onInputHolderChangedActions = new List<Action<HandbrakeInputHolder[]>>();
        private List<Action<DevicePropertyEventArgs>> _onDevicePropertyChangedActions = new List<Action<DevicePropertyEventArgs>>();
        /// <summary>
        /// Holds only the latest analog input array; each AnalogInput event replaces the whole
        /// array. It starts as a one-element array until the first event arrives.
        /// </summary>
        private HandbrakeInputHolder[] _lastHandbrakeInput = new HandbrakeInputHolder[1];
        /// <summary>
        /// A concurrent queue, so the property handler can add entries while Update removes them.
        /// Every non-analog property event is kept in order.
        /// </summary>
        private ConcurrentQueue<DevicePropertyEventArgs> _lastDeviceEventArgs = new ConcurrentQueue<DevicePropertyEventArgs>();

        /// <summary>
        /// Used when SaveSettingsToCurrentHandbrake is called with a negative delay, which includes
        /// its default argument of -1.
        /// </summary>
        [SerializeField] private float saveDelayDefaultSeconds = 60f;
        /// <summary>
        /// Countdown in seconds read by CO_SaveWithDelay. Every save request overwrites it, so
        /// repeated requests push the save back. Example: delay 2 at t=0, then delay 2 again at
        /// t=1.5, means the save starts at about t=3.5.
        /// </summary>
        public float saveDelay = 1f;

        private List<SubPanelMediatorBase> _subPanelMediators = new List<SubPanelMediatorBase>();
        /// <summary>
        /// A single instance, reused for every one-second wait in the mode-polling loop; it counts
        /// real time, not scaled time.
        /// </summary>
        private readonly WaitForSecondsRealtime waitForSecondsHandbrakeMode = new WaitForSecondsRealtime(1f);

        public static RenroTorHandbrake CurrentHandbrake { get; private set; }
        public static bool IsSaving { get; private set; }
        public static bool profileIsApplying { get; set; }
        /// <summary>
        /// Reads the singleton instance, so it only works once Instance exists.
        /// </summary>
        public static bool PanelEnabled => Instance.panelEnabled;

        /// <summary>
        /// Subscribes to device and profile events and starts the first handbrake search. It
        /// initialises the calibration sub-panel, then the map sub-panel; GetSavedSettings later
        /// reads them in the same order.
        /// </summary>
        private void Start()
        {
            GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
            StartCoroutine(CO_GetActiveHandbrake());
            HandbrakeProfileManager.profileAddedEvent += OnProfileAddedEvent;

            _subPanelMediators.Add(mediatorHandbrakeCalibration);
            _subPanelMediators.Add(mediatorHandbrakeMap);
            foreach (SubPanelMediatorBase subPanelMediator in _subPanelMediators)
            {
                subPanelMediator.Init();
            }

            // A true HandbrakeMenu state means the panel is open; any other state is handled as
            // closed.
            UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.HandbrakeMenu), state =>
            {
                if (state.GetState<bool>())
                {
                    OnPanelEnable();
                    return;
                }
                OnPanelDisable();
            });
            UIBus.SubscribeToUserInteraction(SetupInfoBox, UIIdentifier.HandbrakeMenuExtrasTopPanelContextMenu, UIHandlerInteraction.All, UIHandlerType.All);
            UIBus.SubscribeToUserInteractionWithValue<int>(DropdownClicked, UIIdentifier.HandbrakeMenuExtrasTopDropdownMenuItem, UIHandlerInteraction.All, UIHandlerType.All);
        }

        private void Update()
        {
            // Input callbacks run only while a connected handbrake exists. The flag is cleared
            // first, so an event arriving during the callbacks raises it again for the next frame.
            if (CurrentHandbrakeIsValid() && _handbrakeInputUpdated)
            {
                _handbrakeInputUpdated = false;
                ActionUtil.RunActionListWithArguments(_onInputHolderChangedActions, _lastHandbrakeInput);
            }

            if (_handbrakeEventArgsUpdated)
            {
                _handbrakeEventArgsUpdated = false;
                // Delivers every queued property event in arrival order, one callback pass for
                // each event.
                while (_lastDeviceEventArgs.TryDequeue(out DevicePropertyEventArgs eventArgs))
                {
                    ActionUtil.RunActionListWithArguments(_onDevicePropertyChangedActions, eventArgs);
                }
                _lastDeviceEventArgs.Clear();
                // Runs once after the queue has been emptied, not once for each event.
                PanelProductGraphicsHandler.ActivateCurrentDevice(SimDeviceType.Handbrake);
            }
        }

        private void FixedUpdate()
        {
        }

        private static bool CurrentHandbrakeIsValid()
        {
            RenroTorHandbrake handbrake = CurrentHandbrake;
            // Valid means a handbrake has been chosen and it reports itself as connected.
            return handbrake != null && handbrake.connected;
        }

        private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            // Changes to other device types do not affect which handbrake is chosen.
            if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.Handbrake)
            {
                return;
            }
            // Starts the search through CoroutineHandler instead of StartCoroutine on this object.
            CoroutineHandler.StartCoroutineExternalWithAction(CO_GetActiveHandbrake(), null, null);
        }

        private void OnProfileAddedEvent(object sender, RenroTorHandbrakeProfileXML e)
        {
            // A new profile is applied only when a connected handbrake exists; otherwise the event
            // is ignored.
            if (!CurrentHandbrakeIsValid())
            {
                return;
            }
            StartCoroutine(CO_ApplyProfileToCurrentHandbrake(e));
        }

        /// <summary>
        /// Chooses the handbrake to use, one frame-end after it is requested. Input polling always
        /// stops first; if no handbrake is left, it stays stopped, the old device is reported as
        /// Removed and the static fields are cleared. If handbrakes are found, the first one in the
        /// list is chosen.
        /// </summary>
        private IEnumerator CO_GetActiveHandbrake()
        {
            yield return new WaitForEndOfFrame();
            if (_gettingActiveHandbrake)
            {
                yield break;
            }
            _gettingActiveHandbrake = true;
            try
            {
                if (_coroutineHandbrakeInput != null)
                {
                    StopCoroutine(_coroutineHandbrakeInput);
                }

                List<RenroTorHandbrake> handbrakes = GlobalDeviceManager.GetAllDevicesOfType<RenroTorHandbrake>(false);
                if (handbrakes.Count == 0)
                {
                    if (CurrentHandbrake != null)
                    {
                        CurrentHandbrake.PropertyChangedEvent -= OnHandbrakePropertyChangedEvent;
                        CurrentHandbrake.UpdateStateChangedEvent -= HandbrakeStateChangedEvent;
                        GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentHandbrake, DeviceChangedEventType.Removed);
                    }
                    CurrentHandbrake = null;
                    HandbrakeFound = false;
                    yield break;
                }

                // Unsubscribes from the previous device before subscribing to the new one, so
                // choosing the same device again does not attach the handlers twice.
                if (CurrentHandbrake != null)
                {
                    CurrentHandbrake.PropertyChangedEvent -= OnHandbrakePropertyChangedEvent;
                    CurrentHandbrake.UpdateStateChangedEvent -= HandbrakeStateChangedEvent;
                }
                CurrentHandbrake = handbrakes[0];
                HandbrakeFound = true;
                UIBus.PublishControlValue(UIIdentifier.HandbrakeMenuTitle, CurrentHandbrake.GetDeviceUiName(), UIHandlerType.All);
                CurrentHandbrake.PropertyChangedEvent += OnHandbrakePropertyChangedEvent;
                CurrentHandbrake.UpdateStateChangedEvent += HandbrakeStateChangedEvent;
                _coroutineHandbrakeInput = StartCoroutine(CO_GetHandbrakeInput());
                // Mode polling continues across re-selection; it is started only when the previous
                // loop has ended.
                if (_coroutineHandbrakeModePeriodically == null)
                {
                    _coroutineHandbrakeModePeriodically = StartCoroutine(CO_GetHandbrakeModePeriodically());
                }
                // Other code is told about the new device, and only then do the registered
                // new-handbrake callbacks run.
                GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentHandbrake, DeviceChangedEventType.Added);
                ActionUtil.RunActionList(_newHandbrakeActions);
            }
            catch (Exception exception)
            {
                ErrorInformer.AddErrorMessage("Handbrake mediator: Error while getting handbrake");
                ErrorInformer.AddException(exception);
            }
            finally
            {
                _gettingActiveHandbrake = false;
            }
        }

        private void HandbrakeStateChangedEvent(object sender, DeviceFirmwareUpdateStateChangedArgs e)
        {
            CoroutineHandler.StartCoroutineExternalWithAction(CO_SetFirmwareUpdateButtonState(), null, null);
        }

        private IEnumerator CO_SetFirmwareUpdateButtonState()
        {
            SetFirmwareUpdateButtonState();
            yield return null;
        }

        /// <summary>
        /// Requests analog inputs every 0.05 s of scaled time, which is 20 requests per second.
        /// Requests are sent only while the panel is open and the device is connected. The loop
        /// runs until the application quits or CO_GetActiveHandbrake stops it.
        /// </summary>
        private IEnumerator CO_GetHandbrakeInput()
        {
            float timeBetweenUpdates = 0.05f;
            while (true)
            {
                if (ApplicationQuitManager.IsQuitting)
                {
                    yield break;
                }

                if (CurrentHandbrakeIsValid() && panelEnabled)
                {
                    CurrentHandbrake.analogService.GetAnalogInputsWithAction();
                }
                yield return new WaitForSeconds(timeBetweenUpdates);
            }
        }

        /// <summary>
        /// Requests the input mode every frame while the panel is open and
        /// GraphicsOptimization.currentFocus is true. Otherwise it requests it once per real
        /// second. The loop ends as soon as the handbrake is disconnected or missing, including on
        /// entry.
        /// </summary>
        private IEnumerator CO_GetHandbrakeModePeriodically()
        {
            while (CurrentHandbrakeIsValid())
            {
                GetHandbrakeMode();
                if (panelEnabled && GraphicsOptimization.currentFocus)
                {
                    yield return null;
                }
                else
                {
                    yield return waitForSecondsHandbrakeMode;
                }
            }
            _coroutineHandbrakeModePeriodically = null;
        }

        private void SetupInfoBox()
        {
            // Refreshes the firmware button before the menu is built, so the menu shows the
            // current version.
            SetFirmwareUpdateButtonState();
            destroyContextMenuAction = UIDevUtil.SetupContextMenu(contextMenuBoxPrefab, "Handbrake Info", contextMenuSetup);
        }

        private void CloseContextMenu()
        {
            // Only works after SetupInfoBox has stored the destroy action.
            destroyContextMenuAction.Invoke();
        }

        /// <summary>
        /// Writes the current handbrake's settings into its default profile right away on every
        /// call; only the device save is delayed. A negative delay selects saveDelayDefaultSeconds,
        /// for example 60. If a save is already pending, only the countdown is reset.
        /// StartCoroutine runs CO_SaveWithDelay up to its first yield, so IsSaving is true before
        /// this method returns.
        /// </summary>
        public static void SaveSettingsToCurrentHandbrake(float delay = -1f)
        {
            Instance.saveDelay = delay >= 0f ? delay : Instance.saveDelayDefaultSeconds;
            HandbrakeProfileManager.SetSettingsToProfileAndSave(HandbrakeProfileManager.GetGuidForDefaultProfile(CurrentHandbrake), CurrentHandbrake);
            if (!IsSaving)
            {
                Instance.saveCoroutine = Instance.StartCoroutine(Instance.CO_SaveWithDelay());
            }
        }

        public static void SaveSettingsToCurrentHandbrakeAfterDummyCommand()
        {
            if (!CurrentHandbrakeIsValid())
            {
                return;
            }
            // The lambda captures this local variable, so the wait below sees when the dummy
            // command's callback sets it to true.
            bool dummy = false;
            CurrentHandbrake.HandbrakeGeneralFunctions.AddDummyCommandToQueue(() => dummy = true);
            SaveSettingsToCurrentHandbrakeWithPredicate(() => dummy);
        }

        public static void SaveSettingsToCurrentHandbrakeWithPredicate(Func<bool> predicate)
        {
            Instance.StartCoroutine(Instance.CO_SaveSettingsToCurrentHandbrakeWithPredicate(predicate));
        }

        private IEnumerator CO_SaveSettingsToCurrentHandbrakeWithPredicate(Func<bool> predicate)
        {
            // Once the predicate is true, the save uses the default delay, because no delay
            // argument is passed.
            yield return new WaitUntil(predicate);
            SaveSettingsToCurrentHandbrake();
        }

        /// <summary>
        /// Debounced device save. It exits if no connected handbrake exists or a save is already
        /// running. A delay of zero or less becomes 1 s. The countdown subtracts
        /// Time.fixedDeltaTime once per fixed step; for example, 1 s with a 0.02 step takes about
        /// 50 steps. Every exit after IsSaving is set back clears it again, so a disconnect does
        /// not block later saves.
        /// </summary>
        private IEnumerator CO_SaveWithDelay()
        {
            if (!CurrentHandbrakeIsValid())
            {
                yield break;
            }
            if (IsSaving)
            {
                yield break;
            }
            IsSaving = true;

            if (saveDelay <= 0f)
            {
                saveDelay = 1f;
            }
            while (saveDelay > 0f && CurrentHandbrakeIsValid())
            {
                yield return new WaitForFixedUpdate();
                saveDelay -= Time.fixedDeltaTime;
            }

            if (!CurrentHandbrakeIsValid())
            {
                IsSaving = false;
                yield break;
            }

            ErrorInformer.AddMessage("Saving Handbrake Settings");
            CurrentHandbrake.HandbrakeGeneralFunctions.SaveAllSettingsWithAction();
            yield return new WaitForSecondsRealtime(0.5f);

            if (!CurrentHandbrakeIsValid())
            {
                IsSaving = false;
                yield break;
            }

            // The save counts as finished only after a firmware-version request, and then a dummy
            // command on the analog service, have been queued and the dummy's callback has run.
            bool savingToHandbrake = true;
            CurrentHandbrake.HandbrakeGeneralFunctions.GetFirmwareVersionWithAction(1000);
            CurrentHandbrake.analogService.AddDummyCommandToQueue(() => savingToHandbrake = false);
            yield return new WaitWhile(() => savingToHandbrake);

            ErrorInformer.AddMessage("Handbrake Settings Saved");
            IsSaving = false;
        }

        /// <summary>
        /// Applies an added profile and waits until profileIsApplying is set back to false through
        /// its public setter. It then copies the device's resulting settings into the default
        /// profile, renders one frame of the 3D view and reloads the panel as if it had just
        /// opened.
        /// </summary>
        private IEnumerator CO_ApplyProfileToCurrentHandbrake(RenroTorHandbrakeProfileXML profileXML)
        {
            if (!CurrentHandbrakeIsValid())
            {
                yield break;
            }
            profileIsApplying = true;
            CurrentHandbrake.ApplyProfile(profileXML);
            yield return new WaitUntil(() => !profileIsApplying);
            HandbrakeProfileManager.GetDefaultProfileForHandbrake(CurrentHandbrake).SetSettingsFromHandbrake(CurrentHandbrake);
            RTT3DCameraUtil.instance.HandleRender1Frame();
            OnPanelEnable();
        }

        private static void GetHandbrakeMode()
        {
            if (!CurrentHandbrakeIsValid())
            {
                return;
            }
            CurrentHandbrake.HandbrakeGeneralFunctions.GetHandbrakeInputModeWithAction(true);
        }

        private void SetFirmwareUpdateButtonState()
        {
            // Does nothing until a handbrake is chosen and its firmware version is known.
            if (CurrentHandbrake == null)
            {
                return;
            }
            if (CurrentHandbrake.FirmwareVersion == null)
            {
                return;
            }

            // The update button becomes active if the firmware or the bootloader is outdated. In a
            // debug build it is always active, whatever the versions.
            if (CurrentHandbrake.FirmwareVersion.UpdateState == UpdateState.OutDated
                || CurrentHandbrake.BootloaderVersion.UpdateState == UpdateState.OutDated
                || Debug.isDebugBuild)
            {
                contextMenuSetup.SetLocalisedString(HandbrakeContextButtons.HandbrakeContextFirmwareStatus, updateWithArgs);
                contextMenuSetup.SetButtonTextArgument(HandbrakeContextButtons.HandbrakeContextFirmwareStatus, localizedStringHandbrake.GetLocalizedString(), 0);
                // Text slot 0 holds the localized handbrake name; slot 1 holds the localized
                // version label followed by the firmware version string.
                contextMenuSetup.SetButtonTextWithIndex(HandbrakeContextButtons.HandbrakeContextFirmwareStatus, 1, localizedStringVersion.GetLocalizedString() + CurrentHandbrake.FirmwareVersion.PresentableString);
                contextMenuSetup.SetButtonIntactableState(HandbrakeContextButtons.HandbrakeContextFirmwareStatus, true);
                return;
            }

            // Fills the same text slots as the update case, without switching to the
            // updateWithArgs text, and makes the button inactive.
            contextMenuSetup.SetButtonTextArgument(HandbrakeContextButtons.HandbrakeContextFirmwareStatus, localizedStringHandbrake.GetLocalizedString(), 0);
            contextMenuSetup.SetButtonTextWithIndex(HandbrakeContextButtons.HandbrakeContextFirmwareStatus, 1, localizedStringVersion.GetLocalizedString() + CurrentHandbrake.FirmwareVersion.PresentableString);
            contextMenuSetup.SetButtonIntactableState(HandbrakeContextButtons.HandbrakeContextFirmwareStatus, false);
        }

        private void UpdateFirmwareOnHandbrake(RenroTorHandbrake handbrake)
        {
            if (handbrake == null)
            {
                return;
            }
            SoftwareUpdateManager.UpdateDeviceFirmware(handbrake);
        }

        private void UpdateFirmwareOnCurrentBrakes()
        {
            UpdateFirmwareOnHandbrake(CurrentHandbrake);
        }

        /// <summary>
        /// Analog readings are not queued. Each one replaces the previous array, so Update only
        /// delivers the most recent reading. The value must be a HandbrakeInputHolder array. Every
        /// other property is queued, so each change reaches the callbacks.
        /// </summary>
        private void OnHandbrakePropertyChangedEvent(object sender, DevicePropertyEventArgs devicePropertyEventArgs)
        {
            if (devicePropertyEventArgs.property == DevicePropertyEventType.AnalogInput)
            {
                _lastHandbrakeInput = (HandbrakeInputHolder[])devicePropertyEventArgs.value;
                _handbrakeInputUpdated = true;
                return;
            }
            _lastDeviceEventArgs.Enqueue(devicePropertyEventArgs);
            _handbrakeEventArgsUpdated = true;
        }

        public static PedalCalibrationRangeInfo GetHandbrakePinRangeInfo(PedalPin pin)
        {
            // The calibration range comes from the calibration sub-panel for the currently chosen
            // handbrake.
            return Instance.mediatorHandbrakeCalibration.GetPedalCalibrationRangeInfo(pin, CurrentHandbrake);
        }

        public void OnButtonExportProfile()
        {
            XMLImportExportService.ExportXml(new RenroTorHandbrakeProfileXML(CurrentHandbrake), SimDeviceType.Handbrake, true, XmlImportExportType.Profile);
        }

        public void OnButtonImportProfile()
        {
            // The import runs only if the user accepts the warning dialog.
            DialogBoxHandler.SpawnUserAskDialog(
                Instance.fileBrowserImportTitleText.GetLocalizedString(),
                Instance.userDialogAskWarningText.GetLocalizedString(),
                () => XMLImportExportService.ImportXML(SimDeviceType.Handbrake, XmlImportExportType.Profile),
                Instance.userDialogAskAcceptText,
                Instance.userDialogAskCancelText,
                null,
                null,
                true,
                256,
                DialogBoxQueuePriority.Default);
        }

        private void GetSavedSettings()
        {
            foreach (SubPanelMediatorBase subPanelMediator in _subPanelMediators)
            {
                subPanelMediator.GetSavedSettings();
            }
        }

        public void OnPanelEnable()
        {
            // The flag is set even without a connected handbrake, so polling starts as soon as one
            // appears. Saved settings and the enable callbacks run only while a handbrake is
            // valid.
            panelEnabled = true;
            if (!CurrentHandbrakeIsValid())
            {
                return;
            }
            GetSavedSettings();
            ActionUtil.RunActionList(_onPanelEnableActions);
        }

        public void OnPanelDisable()
        {
            // Clearing the flag stops input requests and slows mode polling to once per second.
            panelEnabled = false;
            if (!CurrentHandbrakeIsValid())
            {
                return;
            }
            ActionUtil.RunActionList(_onPanelDisableActions);
        }

        public void OnSubPanelEnable(GameObject subPanel)
        {
            foreach (SubPanelMediatorBase subPanelMediator in _subPanelMediators)
            {
                // Every sub-panel mediator whose subPanel equals the given object is notified, not
                // just the first match.
                if (subPanelMediator.subPanel.Equals(subPanel))
                {
                    subPanelMediator.OnSubPanelEnable();
                }
            }
        }

        public void OnSubPanelDisable(GameObject subPanel)
        {
        }

        public static void AddNewHandbrakeAction(Action action)
        {
            Instance._newHandbrakeActions.Add(action);
        }

        public static void AddPanelEnableAction(Action action)
        {
            Instance._onPanelEnableActions.Add(action);
        }

        public static void AddPanelDisableAction(Action action)
        {
            Instance._onPanelDisableActions.Add(action);
        }

        public static void AddInputHolderChangedAction(Action<HandbrakeInputHolder[]> action)
        {
            Instance._onInputHolderChangedActions.Add(action);
        }

        public static void RemoveInputHolderChangedAction(Action<HandbrakeInputHolder[]> action)
        {
            // List.Remove deletes only the first stored copy of a callback that was added more
            // than once.
            if (Instance._onInputHolderChangedActions.Contains(action))
            {
                Instance._onInputHolderChangedActions.Remove(action);
            }
        }

        public static void AddDevicePropertyChangedAction(Action<DevicePropertyEventArgs> action)
        {
            Instance._onDevicePropertyChangedActions.Add(action);
        }

        public static void RemoveDevicePropertyChangedAction(Action<DevicePropertyEventArgs> action)
        {
            if (Instance._onDevicePropertyChangedActions.Contains(action))
            {
                Instance._onDevicePropertyChangedActions.Remove(action);
            }
        }

        /// <summary>
        /// Keys for the buttons in the handbrake info context menu; the firmware status button is
        /// the only one.
        /// </summary>
        private enum HandbrakeContextButtons
        {
            HandbrakeContextFirmwareStatus = 0,
        }
    }
}
