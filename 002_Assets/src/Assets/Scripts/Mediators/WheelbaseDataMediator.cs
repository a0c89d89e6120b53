/*
 * Binds the wheelbase settings screen to the first initialized RenroTorWheelbase that
 * GlobalDeviceManager reports, and rebinds when that device's hash id changes. Device events only
 * set flags or fill a queue. Update and OnGUI act on them later: they rebuild the profile
 * dropdown, recompute slider ranges and start a coroutine that rewrites every slider from the
 * active profile. A looping coroutine polls status bits to drive the save and reset buttons,
 * warnings, the left-panel status text and the default-preset radio button. Save and factory-reset
 * requests lock input through InputLockerManager and wait in coroutines for device flags, with
 * timeouts that release the lock. The shared renroTorWheelbase field is null while no usable
 * device is bound, and most entry points return early in that case.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Mediators;
using Mediators.Handlers;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.Services.Wheelbase;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.StatusHolders;
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Race_Hub_Scripts.MelteNo.Enums;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Wheelbase;
using Race_Hub_Scripts.Utils;
using MenuHandling.DialogBoxes;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using UI;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Mediator for the wheelbase. Connects all ui elements to the backend specific to the wheelbase.
/// </summary>
public partial class WheelbaseDataMediator : ServicesAndManagers.SingletonMonoBehaviour<WheelbaseDataMediator>, IMasterMediator
{
    /// <summary>
    /// Reads the singleton's currentlySaving flag. The save, save-as and reset paths set it while
    /// input is locked; completion and both timeout helpers clear it.
    /// </summary>
    public static bool CurrentlySaving => Instance.currentlySaving;

    /// <summary>
    /// Awake forces this off in any build that is neither running in the editor nor a debug build.
    /// </summary>
    [SerializeField] private bool TestMode;
    public LocalizedString newProfileNameDialogText;
    public LocalizedString highTorqueWarningTitle;
    public LocalizedString highTorqueWarningSubTitle;
    public LocalizedString highTorqueWarningContentTitle;
    public LocalizedString highTorqueWarningContent;
    public LocalizedString highTorqueWarningCheckText;
    public LocalizedString advancedToggleWarningTitle;
    public LocalizedString advancedToggleWarningText;
    public LocalizedString advancedToggleYesText;
    public LocalizedString advancedToggleNoText;
    public LocalizedString safetyTorqueWarningTitle;
    public LocalizedString safetyTorqueWarningContent;
    public LocalizedString firmwareUpdateOkButtonText;
    public LocalizedString firmwareUpdateCancelButtonText;
    public LocalizedString firmwareUpdateTitle;
    public LocalizedString firmwareUpdateDialogText;
    public LocalizedString updateWithArgs;
    public LocalizedString isUpToDateWithArgs;
    public LocalizedString localizedStringWheelbase;
    public LocalizedString localizedStringVersion;

    /// <summary>
    /// Budget in seconds for device replies. CheckForTimeout adds frame time to timeOutTimeCurrent
    /// until it reaches this value. SaveConfirmedWait uses it when no override is passed. Each wait
    /// resets timeOutTimeCurrent to 0 before it starts counting.
    /// </summary>
    public float timeOutTime = 15f;
    public float timeOutTimeCurrent;
    public DropDownDataHandler dropDownDataHandler = new DropDownDataHandler();
    public CenterCalibrationHandler centerCalibrationHandler = new CenterCalibrationHandler();

    public ToggleButtonDataHandler toggleButtonHighTorque;
    public ToggleGroupHandler toggleButtonAdvancedTorque;
    public ToggleButtonDataHandler toggleButtonNotificationDeviceStart;
    public ToggleButtonDataHandler toggleButtonNotificationTorqueClipping;
    public ToggleButtonDataHandler toggleButtonNotificationResonanceReduction;
    public ToggleButtonDataHandler toggleButtonNotificationAll;
    public ToggleButtonDataHandler toggleButtonNotificationLed;
    public List<CanvasGroup> torqueCanvasGroups;
    [SerializeField] private LocalizedString fileBrowserImportTitleText;
    [SerializeField] private LocalizedString userDialogAskCancelText;
    [SerializeField] private LocalizedString userDialogAskAcceptText;
    [SerializeField] private LocalizedString userDialogAskWarningText;
    public Button buttonSaveChanges;
    public Button buttonSaveChangesNew;
    public Button buttonSaveAsNew;
    public Button buttonCopy;
    public Button buttonReset;
    public Button buttonDownloadPresets;
    public GameObject infoIconButtonPresetAfterUpgrade;
    public GameObject infoWarningPresetUnsaved;
    public Button buttonDefaultPreset;
    public RadioButtonGroup radioButtonDefaultPreset;


    /// <summary>
    /// The slider arrays below are wired once in SubscribeToSliderEvents and refreshed from the
    /// active profile in ForceUpdateAllSliders. SetOverallForceSliderRange and
    /// SetSlewRateSliderRange write their ranges at runtime.
    /// </summary>
    public SliderDataHandler<WheelbaseProfileSettings>[] sliderDataHandlersProfile;
    public SliderDataHandlerMultiHolder<WheelbaseProfileSettings>[] sliderDataHandlersMultiProfile;
    public SliderDataHandlerMultiHolderWithIdenfication<WheelbaseProfileSettings, WheelbaseProfile.SimpleUISetting>[] sliderDataHandlersMultiProfileSimple;
    [SerializeField] private SliderDataHandlerMultiHolder<SafetySliderSetting>[] sliderDataHandlerSafetySettings;
    public SliderDataHandlerMultiHolder<WheelbaseProfileSettings>[] sliderDataHandlersOverallForce;

    /// <summary>
    /// Snapshot of every profile, taken in InitializeMediator and after each profile change.
    /// ResetCurrentProfile restores settings from it, so it is the baseline that reset discards
    /// edits back to.
    /// </summary>
    private Dictionary<int, WheelbaseProfile> currentProfilesCopy = new Dictionary<int, WheelbaseProfile>();
    /// <summary>
    /// Scratch copy used only by SaveProfileAs, so that renaming the profile to be added leaves the
    /// live profile's name untouched.
    /// </summary>
    private Dictionary<int, WheelbaseProfile> currentProfilesCopySave = new Dictionary<int, WheelbaseProfile>();

    public LocalizedString buttonAddProfileAsOverride;
    public LocalizedString buttonAddProfileAsNew;
    public LocalizedString buttonExportProfile;
    public LocalizedString buttonDownloadPresetsKebab;

    public LocalizedString leftPanelStatusHighTorque;
    public LocalizedString leftPanelStatusLowTorque;
    public LocalizedString leftPanelStatusStandby;
    public LocalizedString leftPanelStatusTorqueOff;

    /// <summary>
    /// The bound device. It is null when no initialized wheelbase exists, after a disconnect, or
    /// when InitializeMediator rejects the firmware or a missing communication service.
    /// </summary>
    private RenroTorWheelbase renroTorWheelbase;
    private List<RenroTorWheelbase> renroTorWheelbaseList;
    /// <summary>
    /// Profiles whose firmware index is below this count are treated as read-only: slider and
    /// overall-force edits are not written, override import is refused and the advanced toggle is
    /// un-highlighted. The value comes from the device's latest packet in InitializeMediator.
    /// </summary>
    private int wheelbaseDefaultProfilesCount;

    public GameObject slidersNormalPanel;
    public GameObject slidersAdvancedPanel;

    /// <summary>
    /// Callbacks from other components. newWheelbaseActions run at the end of each
    /// InitializeMediator. removeWheelbaseActions run once each time Update finds the device
    /// unusable.
    /// </summary>
    private List<Action> newWheelbaseActions = new List<Action>();
    private List<Action> removeWheelbaseActions = new List<Action>();

    private List<Action> OnPanelEnableActions = new List<Action>();
    private List<Action> OnPanelDisableActions = new List<Action>();
    
    public List<WarningUIObject<WheelbaseMotorFaultBits>> warningMotorFaults;
    public List<WarningUIObject<WheelbaseSMPFaults>> warningSMPFaults;    
    public List<WarningUIObject<WheelbaseSystemStatus>> warningSystemFaults;
    public List<WarningUIObject<WheelbaseSimucubeStatusBits>> warningStatusBits;
    public List<WarningUIObject<WheelbaseSimucubeStatusBits>> warningStatusBitsHighTorque;

    /// <summary>
    /// Warnings shown on the previous poll, diffed against warningTemp (this poll's active
    /// warnings) so that only new warnings are enabled and vanished ones disabled.
    /// </summary>
    private List<WarningUIObject> warningLastRun = new List<WarningUIObject>();
    private List<WarningUIObject> warningTemp = new List<WarningUIObject>();

    private Action<int> currentSelectAction;
    private Action<int> currentTrashAction;
    private Action<int, string> currentRenameAction;
    private Action<string> currentAddAction;
    bool currentWarningFound = true;

    /// <summary>
    /// The flags below are set by device callbacks and UI handlers, and consumed in Update, OnGUI
    /// or ForceUpdateAllSliders. Slow work therefore runs once per frame on Unity's main loop
    /// rather than inside the event.
    /// </summary>
    private bool profileChanged;

    private bool wheelbaseHasChanged;
    private bool currentlySaving;

    private bool newProfileSelection;

    /// <summary>
    /// Last mode applied by SetTorqueSliderMenuState, true meaning the advanced panel. Repeated
    /// calls with the same mode are ignored.
    /// </summary>
    private bool lastTorqueSliderMenuState;

    private bool advancedModeHasChanged;
    private bool simpleModeSliderShouldBeApplied;

    private bool subscribedToUIEvents;

    private bool hightorqueChanged;

    /// <summary>
    /// Request for a full slider refresh. OnGUI turns it into ForceSliderUpdateRoutine, which also
    /// clears it. forceTorqueSliderMenuStateUpdate additionally re-derives the simple or advanced
    /// panel from the profile.
    /// </summary>
    private bool forceSliderUpdateOnGUI;
    private bool forceTorqueSliderMenuStateUpdate;

    [SerializeField] private ContextMenuWrapper contextMenuBoxPrefab;
    [SerializeField] private UIbuttonGroupHandlerButtonSetup<ButtonWrapper, WheelbaseContextButtons> contextMenuSetup;

    private const string deviceNameArg = "Wheelbase";

    private enum WheelbaseContextButtons
    {
        WheelbaseContextImport,
        WheelbaseContextImportAsOverride,
        WheelbaseContextExport,
        WheelbaseContextDownloadPreset,
        WheelbaseContextFirmwareStatus,
    }

    /// <summary>
    /// OnPropertyChangedEvent only enqueues here. Update drains the queue in
    /// RunPropertyChangedQueue. The concurrent queue lets the device raise events from another
    /// thread while the main loop reads.
    /// </summary>
    private ConcurrentQueue<DevicePropertyEventArgs> _propertyChangedEventQueue = new ConcurrentQueue<DevicePropertyEventArgs>();
    private bool _runRemovedActions = true;

    /// <summary>
    /// Profile to return to after a factory reset or after leaving Xbox mode. InitializeMediator
    /// sets it to 0 when the device starts in Xbox mode.
    /// </summary>
    private int _profileIndexBeforeReset;

    /// <summary>
    /// Cleared when a reset starts and set when a FlashReload property event is dequeued. It ends
    /// the CheckTimeoutForResetEvent loop.
    /// </summary>
    private bool _receivedFlashReloadEvent;

    /// <summary>
    /// Chooses between overwrite and add when an imported preset arrives. It becomes true only
    /// after the user confirms the override dialog, and both import paths reset it.
    /// </summary>
    private bool _profileImportOverride;

    public static bool WheelbaseUiActive;
    /// <summary>
    /// _xboxMode is true while the active profile index is 91 or above; SetXboxState compares it
    /// with _xboxModeLast so that only real changes switch profiles.
    /// </summary>
    private bool _xboxMode;
    private bool _xboxModeLast;

    private Action destroyContextMenuAction;

    /// <summary>
    /// Last accepted HandsOffSensitivity raw value. When the user cancels the zero-sensitivity
    /// confirmation, the slider is pushed back to this value.
    /// </summary>
    private int prevRawValue;

    /// <summary>
    /// Cached inputs of the last status-text update, so the left panel is rewritten only when one
    /// of the three bits changes.
    /// </summary>
    private bool lastStateForTorqueOff;
    private bool lastStateForStandby;
    private bool lastStateForHighTorque;

    private void Awake()
    {
        SetTorqueSliderMenuState(false, false);
        if (!Application.isEditor && !Debug.isDebugBuild)
        {
            TestMode = false;
        }

        // Opening the top-panel context menu builds it through SetupInfoBox; dropdown menu items
        // report their index to DropdownClicked.
        UIBus.SubscribeToUserInteraction(SetupInfoBox, UIIdentifier.WheelbaseMenuExtrasTopPanelContextMenu, UIHandlerInteraction.All);

        UIBus.SubscribeToUserInteractionWithValue<int>(DropdownClicked, UIIdentifier.WheelbaseMenuExtrasTopDropdownMenuItem);
    }

    private void Start()
    {
        // Clears the left-panel status text and glow before any device is known, then starts the
        // status polling coroutine, which runs for the object's lifetime.
        SetLeftPanelTextOff();
        SetLeftPanelTooltipState(false);

        StartCoroutine(PeriodicStatusUpdateRequest());
        buttonDownloadPresets.onClick.AddListener(OnButtonDownloadPresets);
        
        SetLeftPanelGlowSprite(_leftPanelGlowSprite);
        SetLeftPanelGlowColor(ColorStyleNames.FULLTRANSPARENT);
        // The first bind attempt happens here. If no device is ready yet, the polling coroutine
        // keeps retrying with warnings suppressed.
        CheckForWheelbaseAndSetUpUI();
        WheelbaseProfileManager.profileAddedEvent += OnWheelbaseProfileAdded;

        // Visibility of the wheelbase menu drives WheelbaseUiActive, the parameterless
        // OnPanelEnable (including OnPanelEnableActions) and OnPanelDisable.
        UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.WheelbaseMenu), state =>
        {
            WheelbaseUiActive = state.GetState<bool>();
            
            if (WheelbaseUiActive)
            {
                OnPanelEnable();
            }
            else
            {
                OnPanelDisable();
            }
        });
        
        // Toggling the Xbox force-feedback control switches between the profile stored at index 91
        // and the profile used before.
        UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.WheelbaseMenuForceFeedbackXbox), state =>
        {
            SetXboxState(state.GetState<bool>());
        });
    }

    /// <summary>
    /// Per-frame work is skipped entirely while there is no device, no communication service, or
    /// the device is initializing or waiting for data after a firmware update.
    /// </summary>
    private void Update()
    {
        if (renroTorWheelbase == null || renroTorWheelbase.CommunicationService == null || renroTorWheelbase.initializingCurrently || renroTorWheelbase.AwaitingFirmwareDataAfterUpdate)
        {
            // _runRemovedActions makes the remove callbacks fire once per change from usable to
            // unusable. The next usable frame re-arms it.
            if (_runRemovedActions)
            {
                ActionUtil.RunActionList(removeWheelbaseActions);
                _runRemovedActions = false;
            }
            return;
        }

        _runRemovedActions = true;

        // The profile and high-torque checks only repopulate data and set forceSliderUpdateOnGUI.
        // The actual slider writes happen later in OnGUI, after both have run.
        CheckProfileChanged();
        CheckHighTorqueChanged();
        RunPropertyChangedQueue();

        UpdateCenterCalibrationGraphics();
    }

    /// <summary>
    /// When the global graphics optimization says no redraw is needed, pending slider refreshes
    /// stay queued until a later OnGUI pass.
    /// </summary>
    private void OnGUI()
    {
        if (Optimization.GraphicsOptimization.graphicsUpdateNotNeeded)
        {
            return;
        }

        if (forceSliderUpdateOnGUI)
        {
            if (renroTorWheelbase == null)
            {
                ErrorInformer.AddErrorMessage("No wheelbase found. Can't do a slider update.");
                forceSliderUpdateOnGUI = false;
                return;
            }

            forceSliderUpdateOnGUI = false;
            // The refresh is deferred to a coroutine that waits for end of frame, so it runs after
            // this frame's UI layout.
            StartCoroutine(ForceSliderUpdateRoutine());
        }
    }

    /// <summary>
    /// Variant for callers that want to rebind with warnings optionally suppressed; unlike the
    /// parameterless overload, it does not run OnPanelEnableActions.
    /// </summary>
    public void OnPanelEnable(bool noWarning = false)
    {
        WheelbaseUiActive = true;
        CheckForWheelbaseAndSetUpUI(noWarning);
    }
    public void OnPanelEnable()
    {
        WheelbaseUiActive = true;
        CheckForWheelbaseAndSetUpUI();
        ActionUtil.RunActionList(OnPanelEnableActions);
    }
    public void OnPanelDisable()
    {
        WheelbaseUiActive = false;
        // Unity's overloaded null comparison is true for a destroyed component, so disable
        // callbacks are not run after this object has been destroyed.
        if (this != null)
        {
            ActionUtil.RunActionList(OnPanelDisableActions);
        }
    }

    public void OnSubPanelDisable(GameObject subPanel)
    {

    }

    public void OnSubPanelEnable(GameObject subPanel)
    {
        
    }

    /// <summary>
    /// Drains every queued device event. A failed TryDequeue simply retries the loop.
    /// </summary>
    private void RunPropertyChangedQueue()
    {
        while (_propertyChangedEventQueue.Count > 0)
        {
            if (!_propertyChangedEventQueue.TryDequeue(out DevicePropertyEventArgs args)) 
                continue;

            // A FlashReload marks the end of a factory reset: it releases
            // CheckTimeoutForResetEvent and starts ResetButtonConfirmedWait, which rebuilds the UI
            // and restores the previous profile.
            if (args.property == DevicePropertyEventType.FlashReload)
            {
                _receivedFlashReloadEvent = true;
                StartCoroutine(ResetButtonConfirmedWait());
            }
            
            switch (args.property)
            {
                // CAN devices joining or leaving cause a full UI rebuild only when they support
                // the Xbox platform, so the Xbox feature state in SetXboxStateOnUI is recomputed.
                // The cast assumes args.value is a RenroTorDevice for these event types.
                case DevicePropertyEventType.CanDeviceAdded:
                case DevicePropertyEventType.CanDeviceRemoved:
                    if (((RenroTorDevice)args.value).SupportedPlatforms[PlatformType.Xbox])
                    {
                        CheckForWheelbaseAndSetUpUI();
                    }
                    break;
            }
        }
    }

    private void SetupInfoBox()
    {
        // Button states are refreshed before the menu is instantiated, so the menu starts with
        // current firmware and import availability. The returned destroy action is kept for
        // CloseContextMenu.
        GetFirmwareUpdateButtonState();
        CheckProfileStatus();
        
        destroyContextMenuAction = UIDevUtil.SetupContextMenu(contextMenuBoxPrefab, "Wheelbase Info", contextMenuSetup);
        UIBus.PublishControlVisibility(UIIdentifier.WheelbaseMenuExtrasTopDropdownMenuWarning, false);
    }

    /// <summary>
    /// Import-as-override is blocked while a read-only profile is active. Plain import is blocked
    /// once the number of profiles below index 91 reaches the dropdown's maximum allowed index; for
    /// example, a limit of 10 and 10 such profiles disables import.
    /// </summary>
    private void CheckProfileStatus()
    {
        //disable read only profiles
        if (renroTorWheelbase.CurrentProfile < wheelbaseDefaultProfilesCount)
            contextMenuSetup.SetButtonIntactableState(WheelbaseContextButtons.WheelbaseContextImportAsOverride, false);
        else
            contextMenuSetup.SetButtonIntactableState(WheelbaseContextButtons.WheelbaseContextImportAsOverride, true);
        
        //disable on too many profiles
        if (Instance.renroTorWheelbase.Profiles.Count(x => x.Value.ProfileIndexFw < 91) >= Instance.dropDownDataHandler.GetMaxIndexAllowedInDropdown())
            contextMenuSetup.SetButtonIntactableState(WheelbaseContextButtons.WheelbaseContextImport, false);
        else
            contextMenuSetup.SetButtonIntactableState(WheelbaseContextButtons.WheelbaseContextImport, true);
    }

    /// <summary>
    /// Only valid after SetupInfoBox has stored the destroy action; before that the delegate is
    /// null.
    /// </summary>
    private void CloseContextMenu()
    {
        destroyContextMenuAction();
    }

    /// <summary>
    /// Nothing changes while FirmwareVersion is null. If firmware or bootloader is out of date, or
    /// in any debug build, the firmware entry shows the update text with the version and is
    /// clickable. Otherwise it shows the version and is not clickable.
    /// </summary>
    private void GetFirmwareUpdateButtonState()
    {
        if (renroTorWheelbase.FirmwareVersion != null)
        {
            if (renroTorWheelbase.FirmwareVersion.UpdateState == UpdateState.OutDated || renroTorWheelbase.BootloaderVersion.UpdateState == UpdateState.OutDated || Debug.isDebugBuild)
            {
                contextMenuSetup.SetLocalisedString(WheelbaseContextButtons.WheelbaseContextFirmwareStatus, updateWithArgs);
                contextMenuSetup.SetButtonTextArgument(
                    WheelbaseContextButtons.WheelbaseContextFirmwareStatus, deviceNameArg);
                contextMenuSetup.SetButtonTextWithIndex(WheelbaseContextButtons.WheelbaseContextFirmwareStatus, 1,
                    localizedStringVersion.GetLocalizedString() +
                    renroTorWheelbase.FirmwareVersion.PresentableString);
                contextMenuSetup.SetButtonIntactableState(WheelbaseContextButtons.WheelbaseContextFirmwareStatus, true);
            }
            else
            {
                contextMenuSetup.SetButtonTextArgument(
                    WheelbaseContextButtons.WheelbaseContextFirmwareStatus, deviceNameArg);
                contextMenuSetup.SetButtonTextWithIndex(WheelbaseContextButtons.WheelbaseContextFirmwareStatus, 1,
                    localizedStringVersion.GetLocalizedString() +
                    renroTorWheelbase.FirmwareVersion.PresentableString);
                contextMenuSetup.SetButtonIntactableState(WheelbaseContextButtons.WheelbaseContextFirmwareStatus,
                    false);
            }
        }
    }

    /// <summary>
    /// Static entry so other screens can toggle the 360 Hz mode on the bound wheelbase. With no
    /// device bound it does nothing.
    /// </summary>
    public static void Set360HzStateInWheelbase(bool state)
    {
        if (Instance.renroTorWheelbase == null)
            return;
        Instance.renroTorWheelbase?.CommunicationService?.Set360HzStateWithAction(state);
    }

    /// <summary>
    /// GetFirstWheelbase may swap the device and flag the change. CheckWheelBaseChanged then runs
    /// InitializeMediator, which can null the field again for unsupported firmware; that is why the
    /// null and connection check comes after both calls.
    /// </summary>
    private void CheckForWheelbaseAndSetUpUI(bool noWarning = false)
    {
        GetFirstWheelbase(noWarning);
        CheckWheelBaseChanged();

        if (renroTorWheelbase == null || !renroTorWheelbase.connected)
            return;

        WheelbaseProfile currentProfile = GetCurrentWheelbaseProfile();
        SetTorqueSliderMenuState(!currentProfile.IsSimple, currentProfile.Dirty);
        CheckToggleStates();
        CheckButtonDirtyState();

        UIBus.PublishControlValue(UIIdentifier.WheelbaseMenuTitle, renroTorWheelbase.GetDeviceUiName());
        // Upgraded devices get " +" appended to the title. They also get the download-presets hint
        // icon, except for the Initium hardware type, and the icon stays hidden once presets were
        // downloaded.
        if (renroTorWheelbase.IsUpgraded())
        {
            UIBus.PublishControlValue(UIIdentifier.WheelbaseMenuTitle, renroTorWheelbase.GetDeviceUiName() + " +");
            if (renroTorWheelbase.GetWheelbaseHardwareType(true) != WheelbaseHardwareType.Initium)
                SetInfoIconDownloadPresetState(true);
        }

        RePopulateDropDownProfiles();

        CheckButtonAddProfileState();
        SetXboxStateOnUI();
    }

    /// <summary>
    /// Device callback; it only queues the event, and RunPropertyChangedQueue handles it on the
    /// next usable frame.
    /// </summary>
    public void OnPropertyChangedEvent(object sender, DevicePropertyEventArgs args)
    {
        _propertyChangedEventQueue.Enqueue(args);
    }

    public void AddNewWheelbaseAction(Action action)
    {
        newWheelbaseActions.Add(action);
    }

    public void AddRemoveWheelbaseAction(Action action)
    {
        removeWheelbaseActions.Add(action);
    }

    /// <summary>
    /// Detaches the three device handlers that InitializeMediator attaches; it does nothing when no
    /// device is bound.
    /// </summary>
    private void UnsubscribeFromWheelbase()
    {

        if (renroTorWheelbase == null) 
            return;

        renroTorWheelbase.ProfileChangedEvent -= OnProfileChanged;
        renroTorWheelbase.HighTorqueModeChangedEvent -= OnHighTorqueChangedEvent;
        renroTorWheelbase.PropertyChangedEvent -= OnPropertyChangedEvent;
    }

    public static RenroTorWheelbase GetCurrentRenroTorWheelbase()
    {
        return Instance.renroTorWheelbase;
    }

    /// <summary>
    /// Binds the mediator to a newly found device. It must run after GetFirstWheelbase has set
    /// renroTorWheelbase, because it reads the device's latest packet first.
    /// </summary>
    private void InitializeMediator()
    {
        wheelbaseDefaultProfilesCount = renroTorWheelbase.latestPacket.Item1.defaultProfilesCount;

        // UI handlers are attached once per mediator lifetime. Attaching them again for each new
        // device would stack duplicate delegates on the same controls.
        if (!subscribedToUIEvents)
        {
            SubscribeToToggleButtonActions();
            SubscribeToDropdownActions();
            SubscribeToSliderEvents();
            SubscribeToButtonActions();
            
            subscribedToUIEvents = true;
        }

        if (renroTorWheelbase == null) 
            return;

        var state = renroTorWheelbase.FirmwareVersion.UpdateState;
        // Because && binds tighter than ||, a missing communication service drops the device
        // regardless of firmware. Otherwise, firmware marked unsupported (too new or too old)
        // drops it unless it is a debug version. Dropping only nulls the field, so the polling
        // coroutine keeps retrying.
        if ((state == UpdateState.UnsupportedTooNew || state == UpdateState.UnsupportedTooOld)
             && !renroTorWheelbase.FirmwareVersion.IsDebugVersion 
             || renroTorWheelbase.CommunicationService == null)
        {
            renroTorWheelbase = null;
            return;
        }
        
        // The device may start on an Xbox profile (index 91 or above). In that case 0 is
        // remembered as the profile to return to when Xbox mode is turned off.
        _xboxMode = renroTorWheelbase.CurrentProfile >= 91;
        _xboxModeLast = _xboxMode;

        _profileIndexBeforeReset = _xboxMode ? 0 : renroTorWheelbase.CurrentProfile;

        renroTorWheelbase.ProfileChangedEvent += OnProfileChanged;
        renroTorWheelbase.HighTorqueModeChangedEvent += OnHighTorqueChangedEvent;
        renroTorWheelbase.PropertyChangedEvent += OnPropertyChangedEvent;
        
        //populate profiles
        SetOverallForceSliderRange();
        SetSlewRateSliderRange();

        newProfileSelection = true;

        RePopulateDropDownProfiles();
        dropDownDataHandler.SetRenameActionCharacterLimit(32);
        CheckSliderValueDirtyState();
        CheckButtonDirtyState();

        // Baseline for ResetCurrentProfile, taken before any user edits on this device.
        CopyProfiles(renroTorWheelbase.Profiles, currentProfilesCopy);

        // The auto-enable setting is written by the high-torque dialog's checkbox and cleared when
        // the user turns high torque off.
        if (!renroTorWheelbase.HighTorqueModeOn && SettingsManager.GetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque))
        {
            renroTorWheelbase.CommunicationService?.ActivateHighTorqueWithAction();
        }

        //adjust max slew rate so that a slider change won't set the setting to a new value
        foreach (var handlerSingleHolder in sliderDataHandlersMultiProfileSimple)
        {
            if (handlerSingleHolder.identification != WheelbaseProfile.SimpleUISetting.Smoothing)
                continue;
            
            foreach (var dataHandlerMulti in handlerSingleHolder.holder.dataHandlers)
            {
                if (dataHandlerMulti.backEndEnum != WheelbaseProfileSettings.addr_slew_rate_limit)
                    continue;
                
                // For the simple Smoothing slider's slew-rate handler, the device maximum becomes
                // both the custom raw maximum and the first preset, so the slider's first preset
                // matches the device limit.
                var max = (int) renroTorWheelbase.GetSlewRateMax();
                    
                dataHandlerMulti.rawRangeMaxCustom = max;
                dataHandlerMulti.presets[0] = max;
            }
        }
        
        // The global device manager hears about the new device before the registered new-wheelbase
        // callbacks run.
        GlobalDeviceManager.OnMediatorDeviceChangedEvent(renroTorWheelbase, DeviceChangedEventType.Added);
        ActionUtil.RunActionList(newWheelbaseActions);
    }
    
    /// <summary>
    /// Waits until end of frame, then rewrites every slider from the active profile. When a profile
    /// change requested it, it also re-derives the simple or advanced panel from that profile.
    /// </summary>
    private IEnumerator ForceSliderUpdateRoutine()
    {
        yield return new WaitForEndOfFrame();

        if (renroTorWheelbase == null) yield break;
        
        ForceUpdateAllSliders(renroTorWheelbase.CurrentProfile);
        forceSliderUpdateOnGUI = false;

        if (forceTorqueSliderMenuStateUpdate)
        {
            SetTorqueSliderMenuStateBasedOnCurrentProfile();
            forceTorqueSliderMenuStateUpdate = false;
        }
    }

    /// <summary>
    /// Polls once per frame while the app has focus and the wheelbase menu is visible, and every
    /// 0.25 s otherwise. It pauses during firmware updates and stops when the application is
    /// quitting.
    /// </summary>
    private IEnumerator PeriodicStatusUpdateRequest()
    {
        while (true)
        {
            if (ApplicationQuitManager.IsQuitting)
                yield break;

            //update at maximum speed if the app is in focus and this page is open
            if (Application.isFocused && WheelbaseUiActive)
                yield return new WaitForEndOfFrame();
            else
                yield return new WaitForSeconds(.25f);

            if (SoftwareUpdateService.IsUpdatingFirmware)
                continue;

            // With no device bound, it keeps trying to bind one with warnings suppressed. The bind
            // happens in CheckForWheelbaseAndSetUpUI.
            if (renroTorWheelbase == null)
            {
                CheckForWheelbaseAndSetUpUI(true);
                continue;
            }

            // On disconnect it reports the removal, drops the device and clears the left-panel
            // glow and text. A later iteration can bind a replacement.
            if (!renroTorWheelbase.connected)
            {
                GlobalDeviceManager.OnMediatorDeviceChangedEvent(renroTorWheelbase, DeviceChangedEventType.Removed);
                
                renroTorWheelbase = null;
                SetLeftPanelGlowColor(ColorStyleNames.FULLTRANSPARENT);
                SetLeftPanelTextOff();
                continue;
            }

            if (renroTorWheelbase.CommunicationService == null)
            {
                SetLeftPanelTextOff();
                continue;
            }

            CheckAddAllowedState();

            //update save button if unsaved settings bit is set
            if (renroTorWheelbase[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status)
            {
                ResetButtonState();
                EnableSaveButtons();
            }
            else
            {
                ResetButtonState();
            }

            //update warning bits
            CheckAndUpdateWarningStates();

            //update wheelbase status text
            UpdateWheelbaseStatusText();

            CheckAndUpdateDefaultProfile();
        }
    }

    /// <summary>
    /// Radio button 0 is on exactly when the active profile's firmware index equals the device's
    /// default profile index.
    /// </summary>
    private void CheckAndUpdateDefaultProfile()
    {
        var isDefaultProfile = renroTorWheelbase.CurrentProfile == renroTorWheelbase.DefaultProfileIndex;
        radioButtonDefaultPreset.radioButtons[0].SetRadioButtonStateWithBool(isDefaultProfile);
    }

    /// <summary>
    /// Chooses the left-panel status text by priority: torque forced off, then standby, then high
    /// or low torque for device classes other than Initium. Initium without those faults gets empty
    /// text and the text cleared.
    /// </summary>
    private void UpdateWheelbaseStatusText()
    {
        var htActive = renroTorWheelbase.HighTorqueModeOn;
        var standby = renroTorWheelbase.statusBitsDict[WheelbaseSimucubeStatusBits.SERVO_STANDBY_BIT].Status;
        var torqueOff = renroTorWheelbase.motorFaultBitsDict[WheelbaseMotorFaultBits.FLT_PSTAGE_FORCED_OFF].Status;

        // Returns early when none of the three inputs changed since the last call, so the text is
        // rewritten only when one of them changes.
        if (ChangesToWheelBaseStatus(htActive, standby, torqueOff))
            return;

        if (torqueOff)
        {
            SetLeftPanelTextValue(leftPanelStatusTorqueOff.GetLocalizedString());
            SetLeftPanelTooltipState(true);
            return;
        }

        if (standby)
        {
            SetLeftPanelTextValue(leftPanelStatusStandby.GetLocalizedString());
            SetLeftPanelTooltipState(true);
            return;
        }

        if (htActive && renroTorWheelbase.GetDeviceIdentifier().DeviceClass != SimDeviceClass.Initium)
        {
            SetLeftPanelTextValue(leftPanelStatusHighTorque.GetLocalizedString());
            SetLeftPanelTooltipState(false);
            return;
        }

        if (renroTorWheelbase.GetDeviceIdentifier().DeviceClass != SimDeviceClass.Initium)
        {
            SetLeftPanelTextValue(leftPanelStatusLowTorque.GetLocalizedString());
            SetLeftPanelTooltipState(false);
            return;
        }

        SetLeftPanelTextValue(string.Empty);
        SetLeftPanelTooltipState(false);
        SetLeftPanelTextOff();
    }

    /// <summary>
    /// Returns true when all three values equal the cached ones; otherwise it stores the new values
    /// and returns false. The caches start false, so a device whose three bits are all false leaves
    /// the status text untouched until one of them sets.
    /// </summary>
    private bool ChangesToWheelBaseStatus(bool highTorque, bool standby, bool torqueOff)
    {
        if (highTorque == lastStateForHighTorque && standby == lastStateForStandby && torqueOff == lastStateForTorqueOff)
            return true;

        lastStateForHighTorque = highTorque;
        lastStateForStandby = standby;
        lastStateForTorqueOff = torqueOff;
        return false;
    }

    /// <summary>
    /// Passes the bound device to SoftwareUpdateManager; the wrapper below ignores a null device.
    /// </summary>
    private void UpdateFirmwareOnCurrentWheelbase()
    {
        UpdateFirmwareOnWheelbase(renroTorWheelbase);
    }

    private void UpdateFirmwareOnWheelbase(RenroTorWheelbase wheelbase)
    {
        if (wheelbase == null)
            return;

        SoftwareUpdateManager.UpdateDeviceFirmware(wheelbase);
    }

    private bool lastStateForWarningHighTorque;

    private bool lastStateForhighTorqueBit;

    /// <summary>
    /// Rebuilds warningTemp each poll from status bits, motor faults and SMP faults that are set
    /// and have a matching UI entry. Entries not shown on the previous poll are enabled on the top
    /// dropdown warning control, and CheckForRemovedWarnings then disables those no longer active.
    /// </summary>
    private void CheckAndUpdateWarningStates()
    {
        warningFound = false;
        warningTemp.Clear();

        var htBit = renroTorWheelbase[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status;

        if (htBit && renroTorWheelbase.GetDeviceIdentifier().DeviceClass != SimDeviceClass.Initium)
        {
            if (htBit != lastStateForhighTorqueBit)
            {
                lastStateForhighTorqueBit = htBit;
            }
        }

        //unified warning uiObject
        foreach (var statusBit in renroTorWheelbase.statusBitsDict)
        {
            if (!statusBit.Value.Status) continue;
            
            if (!UpdateWarningState(warningStatusBitsHighTorque, statusBit.Key, out var warning)) continue;
            
            warningTemp.Add(warning);

            if (warningLastRun.Contains(warning)) continue;
        }

        //unified warning uiObject
        foreach (var statusBit in renroTorWheelbase.statusBitsDict)
        {
            if (!statusBit.Value.Status) continue;

            if (!UpdateWarningState(warningStatusBits, statusBit.Key, out var warning)) continue;

            warningTemp.Add(warning);

            if (warningLastRun.Contains(warning)) continue;

            WarningUIHandlerGen2.WarningEnable(UIIdentifier.WheelbaseMenuExtrasTopDropdownMenuWarning, warning, WarningType.None);
        }

        //unified warning uiObject
        foreach (var motorFault in renroTorWheelbase.motorFaultBitsDict)
        {
            if (!motorFault.Value.Status) continue;

            if (!UpdateWarningState(warningMotorFaults, motorFault.Key, out var warning)) continue;

            warningTemp.Add(warning);

            if (warningLastRun.Contains(warning)) continue;

            WarningUIHandlerGen2.WarningEnable(UIIdentifier.WheelbaseMenuExtrasTopDropdownMenuWarning, warning, WarningType.None);
        }

        //unified warning uiObject
        foreach (var smpFault in renroTorWheelbase.SMPFaultsDict)
        {
            if (!smpFault.Value.Status) continue;

            if (!UpdateWarningState(warningSMPFaults, smpFault.Key, out var warning)) continue;

            warningTemp.Add(warning);

            if (warningLastRun.Contains(warning)) continue;

            WarningUIHandlerGen2.WarningEnable(UIIdentifier.WheelbaseMenuExtrasTopDropdownMenuWarning, warning, WarningType.None);
        }

        CheckForRemovedWarnings();
    }

    /// <summary>
    /// Disables every warning present on the previous poll but missing now. A new list is created
    /// from warningTemp rather than keeping a reference to it, because the next poll clears
    /// warningTemp.
    /// </summary>
    private void CheckForRemovedWarnings()
    {
        foreach (var warningUIElement in warningLastRun)
        {
            if (warningTemp.Contains(warningUIElement)) continue;

            WarningUIHandlerGen2.DisableWarning(warningUIElement);
        }

        warningLastRun = new List<WarningUIObject>(warningTemp);
    }

    /// <summary>
    /// Handles a ProfileChangedEvent flagged since the last frame. It rebuilds the dropdown,
    /// updates the advanced toggle's availability, schedules a slider and panel refresh, and
    /// retakes the reset baseline.
    /// </summary>
    private void CheckProfileChanged()
    {
        if (!profileChanged)
            return;

        dropDownDataHandler.DestroyAllMenuItems();
        PopulateDropDownProfiles();
        // Stops with an error if no current profile can be returned. profileChanged then stays
        // set, so the whole step is retried next frame.
        if (GetCurrentWheelbaseProfile() == null)
        {
            ErrorInformer.AddErrorWithTrace("Current profile is null. Do you need to wait for the wheelbase to be ready?");
            return;
        }

        if (renroTorWheelbase.CurrentProfile < wheelbaseDefaultProfilesCount)
        {
            toggleButtonAdvancedTorque.DisableTogglesHighlight();
        }
        else
        {
            toggleButtonAdvancedTorque.EnableAllToggles();
        }

        forceSliderUpdateOnGUI = true;
        forceTorqueSliderMenuStateUpdate = true;
        // Cancels any pending push of simple-mode slider values, so a mode switch confirmed on the
        // previous profile is not applied to the newly selected one.
        simpleModeSliderShouldBeApplied = false;

        CheckSliderValueDirtyState();
        CopyProfiles(renroTorWheelbase.Profiles, currentProfilesCopy);

        profileChanged = false;
    }

    /// <summary>
    /// High-torque mode changes the overall force limit, so the range is recomputed before sliders
    /// are rewritten.
    /// </summary>
    private void CheckHighTorqueChanged()
    {
        if (hightorqueChanged)
        {
            SetOverallForceSliderRange();
            forceSliderUpdateOnGUI = true;
            hightorqueChanged = false;
        }
    }

    /// <summary>
    /// Runs InitializeMediator only after GetFirstWheelbase has seen a different device hash id, or
    /// the first device.
    /// </summary>
    private void CheckWheelBaseChanged()
    {
        if (wheelbaseHasChanged)
        {
            InitializeMediator();
            wheelbaseHasChanged = false;
        }
    }

    /// <summary>
    /// Builds new WheelbaseProfile objects keyed by ProfileIndexFw, copying each setting value.
    /// Later edits to the source settings therefore do not reach the copy. Only the index and
    /// settings are carried over; Name is not copied. Dictionary.Add throws if two source profiles
    /// share the same ProfileIndexFw.
    /// </summary>
    private void CopyProfiles(Dictionary<int, WheelbaseProfile> copyFrom, Dictionary<int, WheelbaseProfile> copyTo)
    {
        copyTo.Clear();

        foreach (var wheelbaseProfile in copyFrom)
        {
            WheelbaseProfile wheelbaseProfileCopy = new WheelbaseProfile(wheelbaseProfile.Value.ProfileIndexFw);
            foreach (WheelbaseProfileSettings setting in wheelbaseProfile.Value.Settings.Keys)
            {
                wheelbaseProfileCopy.SetSetting(setting, wheelbaseProfile.Value.Settings[setting]);
            }
            copyTo.Add(wheelbaseProfileCopy.ProfileIndexFw, wheelbaseProfileCopy);
        }
    }

    /// <summary>
    /// Runs in the device's event context, so it only raises the flag that CheckProfileChanged
    /// consumes in Update.
    /// </summary>
    private void OnProfileChanged(object sender, int index)
    {
        profileChanged = true;
    }

    /// <summary>
    /// Events from any other wheelbase instance are ignored.
    /// </summary>
    private void OnHighTorqueChangedEvent(object sender, bool state)
    {
        if (sender != renroTorWheelbase)
            return;

        hightorqueChanged = true;
    }

    /// <summary>
    /// Only ever turns the save and reset buttons off for a clean profile. Enabling them is left to
    /// the polling coroutine's unsaved-bit check.
    /// </summary>
    private void CheckButtonDirtyState()
    {
        if (!GetCurrentWheelbaseProfile().Dirty)
        {
            ResetButtonState();
        }
    }

    /// <summary>
    /// Considers only the first wheelbase in the manager's list, and does nothing while it is
    /// uninitialized or still awaiting firmware data. With an empty list the current binding is
    /// kept. The change flag is set for the first binding or a different hash id.
    /// </summary>
    private void GetFirstWheelbase(bool noWarning = false)
    {
        renroTorWheelbaseList = GlobalDeviceManager.GetAllDevicesOfType<RenroTorWheelbase>();

        if (renroTorWheelbaseList.Count > 0)
        {
            var foundWheelbase = renroTorWheelbaseList[0];

            if (!foundWheelbase.Initialized) return;
            if (foundWheelbase.AwaitingFirmwareDataAfterUpdate) return;

            wheelbaseHasChanged = renroTorWheelbase == null || renroTorWheelbase.GetDeviceHashId() != foundWheelbase.GetDeviceHashId();
            renroTorWheelbase = foundWheelbase;
        }
    }

    /// <summary>
    /// Rotation objects are registered only when the rotational display mode is enabled. The center
    /// calibration handler then turns them from the wheel's input.
    /// </summary>
    public static void AddCenterCalibrationRotationObject(GameObject gameObject, bool rotX, bool rotY, bool rotZ, bool invertRot)
    {
        if (MediatorDisplayLayout.GetRotationalModeEnabled())
        {
            var wheelbaseRotationObject = new WheelbaseRotationObject(gameObject.transform, rotX, rotY, rotZ, invertRot);
            Instance.centerCalibrationHandler.AddRotationObject(wheelbaseRotationObject);
        }
    }

    /// <summary>
    /// Runs every usable frame. It polls devices without LEDs, spins registered rotation objects to
    /// the wheel input, and feeds the range indicator with normalized end-stop ranges.
    /// </summary>
    private void UpdateCenterCalibrationGraphics()
    {
        if (renroTorWheelbase == null)
        {
            ErrorInformer.AddErrorMessage(
                "WheelbaseDataMediator - attempted to update center calibration graphics - renroTorWheelbase is null");
            return;
        }

        // For devices without LEDs, a status request is sent from here each frame, plus a HID read
        // when the device supports CAN.
        if (!renroTorWheelbase.HasLEDs())
        {
            renroTorWheelbase.CommunicationService.RequestStatusUpdateWithAction();
            
            if(renroTorWheelbase.SupportedFeatures[WheelbaseFeatureType.CANSupport])
                renroTorWheelbase.CommunicationService.ReadHidInputWithAction();
        }
        
        if (!renroTorWheelbase.WheelbaseIsReady) 
            return;

        int rawInput = renroTorWheelbase.InputGamepad;
        int maxAngle = renroTorWheelbase.GetProfileSetting(
            renroTorWheelbase.CurrentProfile, 
            WheelbaseProfileSettings.addr_max_angle
        );
        
        int rawActual = renroTorWheelbase.InputActual;

        // Rotation objects follow the wheel even when the menu is hidden; the third argument tells
        // the handler whether the menu is currently hidden.
        centerCalibrationHandler.SetWheelRotation(rawInput, maxAngle, !WheelbaseUiActive);

        //normalize angle range depending on endstop
        //normalized angle range tells the mediator to only update the UI if something has changed

        //getting endstop offset and calculating bar range
        var endstopOffset = renroTorWheelbase.GetProfileSetting(
            renroTorWheelbase.CurrentProfile, 
            WheelbaseProfileSettings.addr_endstop_offset
        );

        // int.MinValue from GetProfileSetting is treated as "setting unavailable", and the
        // indicator is left unchanged.
        if (maxAngle == int.MinValue || endstopOffset == int.MinValue)
            return;

        //get current angle range
        var angleRange = maxAngle;
        var angleRangeHalf = maxAngle - endstopOffset * 2;
        //init values to fallback value in case neither if gets used
        var rangeLess = 0f;
        var rangeMore = 0f;
        var actualAngle = 0f;

        // With a positive end-stop offset the usable range shrinks: for maxAngle 900 and offset
        // 45, angleRange and angleRangeHalf are both 810, rangeLess is 1 and rangeMore is 810
        // normalized over 0–900. A negative offset of -45 instead makes angleRangeHalf 990, and
        // rangeLess is 900 normalized over 0–990.
        if (endstopOffset > 0)
        {
            angleRange -= endstopOffset * 2;

            rangeLess = 1;
            rangeMore = NormalizationUtil.GetNormalizedValue(angleRange, 0, maxAngle);
            actualAngle = (float) rawActual / maxAngle * 2;
        }
        else
        {
            rangeLess = NormalizationUtil.GetNormalizedValue(angleRange, 0, angleRangeHalf);
            rangeMore = 1;
            actualAngle = (float) rawActual / angleRangeHalf * 2;
        }

        //only update center calibration visualisation if rotation is above half in any direction
        if ((rangeMore > 0.01f && rangeLess > 0.01f) || (maxAngle < 181 && maxAngle > 0))
        {
            rangeIndicator.UpdateText(angleRangeHalf, maxAngle);
            rangeIndicator.UpdateRange(rangeMore, rangeLess, actualAngle);
        }
    }

    [SerializeField] private RangeIndicator rangeIndicator;

    /// <summary>
    /// With no device, it returns a placeholder named "Profile not found" with index
    /// UInt16.MaxValue, so callers can still read fields. If the active index has no profile, it
    /// falls back to the first one; First throws when the device has no profiles at all.
    /// </summary>
    private WheelbaseProfile GetCurrentWheelbaseProfile()
    {
        if (renroTorWheelbase == null)
        {
            ErrorInformer.AddErrorMessage("Wheelbase Mediator can't get current wheelbase profile - Wheelbase is null - Returning fake profile.");
            return new WheelbaseProfile(UInt16.MaxValue){ Name = "Profile not found"};
        }

        if (renroTorWheelbase.Profiles.TryGetValue(renroTorWheelbase.CurrentProfile, out var wheelbaseProfile)) return wheelbaseProfile;
        
        ErrorInformer.AddErrorWithTrace("Current wheelbase profile is out of range. Can't get it. returning first profile.");
        return renroTorWheelbase.Profiles.First().Value;
    }

    /// <summary>
    /// Copies device state into the toggles: high-torque visibility and value, the audible
    /// notification bit, resonance reduction and the torque saturation sound. It then sets the
    /// advanced toggle and panel from the active profile and queues a slider refresh.
    /// </summary>
    private void CheckToggleStates()
    {
        toggleButtonHighTorque.SetToggleGameObjectState(renroTorWheelbase.SupportedFeatures[WheelbaseFeatureType.HighTorqueMode]);

        //high torque mode
        var htBit = renroTorWheelbase[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status;
        toggleButtonHighTorque.SetToggleValue(htBit);

        var notStartBit = renroTorWheelbase[WheelbaseHardwareSettingsBits.BIT_AUDIBLE_NOTIFICATIONS_ENA].Status;
        toggleButtonNotificationDeviceStart.SetToggleValue(notStartBit);
        toggleButtonNotificationResonanceReduction.SetToggleValue(renroTorWheelbase.ResonanceReductionEnabled);
        toggleButtonNotificationTorqueClipping.SetToggleValue(renroTorWheelbase.TorqueSaturationSoundEnabled);

        var currentProfile = GetCurrentWheelbaseProfile();
        
        if (renroTorWheelbase.CurrentProfile < wheelbaseDefaultProfilesCount)
        {
            toggleButtonAdvancedTorque.DisableTogglesHighlight();
        }
        else
        {
            toggleButtonAdvancedTorque.EnableAllToggles();
        }

        toggleButtonAdvancedTorque.SetToggleState(!currentProfile.IsSimple);
        forceSliderUpdateOnGUI = true;

        SetTorqueSliderMenuState(toggleButtonAdvancedTorque.GetToggleStateAsBool(), currentProfile.Dirty);
        
        var ledState = renroTorWheelbase.LedSetting;
    }

    /// <summary>
    /// Enabling goes straight to the device. Disabling also clears the auto-enable setting, so
    /// InitializeMediator will not switch high torque back on for the next bound device.
    /// </summary>
    public void SetHighTorqueState(bool highTorqueEnabled)
    {
        if (renroTorWheelbase == null) return;

        if (highTorqueEnabled)
        {
            renroTorWheelbase.CommunicationService.ActivateHighTorqueWithAction();
            return;
        }
        
        renroTorWheelbase.CommunicationService.DisableHighTorqueModeWithAction();
        SettingsManager.SetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque, false);
    }

    /// <summary>
    /// Confirming enables high torque. Cancelling sets the toggle back off. The checkbox writes the
    /// auto-enable setting only when its state differs from the stored one.
    /// </summary>
    public void InitializeHighTorqueDialog()
    {
        void CheckBoxAction(bool state)
        {
            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque) != state)
            {
                SettingsManager.SetBoolSetting(RaceHubSettingsBool.WheelbaseAutoEnableHighTorque, state);
            }
        }

        DialogBoxHandler.SpawnWarningUserAskDialog(
            () =>
            {
                SetHighTorqueState(true);
            },
            () => { toggleButtonHighTorque.SetToggleValue(false); },
            CheckBoxAction,
            highTorqueWarningTitle, highTorqueWarningSubTitle, highTorqueWarningContentTitle, highTorqueWarningContent,
            highTorqueWarningCheckText
        );
    }
    
    /// <summary>
    /// Acts only on a real change. Entering Xbox mode remembers the active index and activates
    /// profile 91; leaving reactivates the remembered index. The UI is then rebuilt so the dropdown
    /// lists the other set of profiles.
    /// </summary>
    private void SetXboxState(bool state)
    {
        _xboxMode = state;
        
        if(_xboxMode == _xboxModeLast)
            return;
        
        _xboxModeLast = _xboxMode;

        if (_xboxMode)
        {
            _profileIndexBeforeReset = renroTorWheelbase.CurrentProfile;
            renroTorWheelbase.CommunicationService.SetActiveProfileWithAction(91); //profile xbox
        }
        else
        {
            renroTorWheelbase.CommunicationService.SetActiveProfileWithAction(_profileIndexBeforeReset);
        }
        
        CheckForWheelbaseAndSetUpUI(true);
    }

    /// <summary>
    /// Fills the dropdown from Profiles.Values order. In Xbox mode it lists only profiles with
    /// index 91 and above, otherwise only those below 91, and selects the active profile.
    /// </summary>
    private void PopulateDropDownProfiles()
    {
        if (renroTorWheelbase == null)
        {
            ErrorInformer.AddErrorMessage("Wheelbase Mediator can't populate dropdown profiles. Wheelbase is null");
            dropDownDataHandler.DropDownMenuItemAdd(GetCurrentWheelbaseProfile().Name, false, false, false);
            dropDownDataHandler.SelectMenuItem(0, false);
            return;
        }

        var profiles = renroTorWheelbase.Profiles.Values.ToArray();
        int rewindIndex = 0;
        for (int i = 0; i < profiles.Length; i++)
        {
            // The check uses > rather than >=, so an entry at position equal to the maximum
            // allowed index is still considered. With a maximum of 9, positions 0 to 9 can be
            // added.
            if (i > dropDownDataHandler.GetMaxIndexAllowedInDropdown())
            {
                ErrorInformer.AddErrorMessage("Wheelbase contains more profiles than the dropdown supports. No more presets will be added to dropdown");
                break;
            }

            WheelbaseProfile wheelbaseProfile = profiles[i];

            // rewindIndex records the active profile's position among all profiles, before
            // filtering. The Xbox branch below subtracts the count of profiles below index 91 to
            // turn it into a position among the listed entries.
            if (wheelbaseProfile.ProfileIndexFw == renroTorWheelbase.CurrentProfile)
            {
                rewindIndex = i;
            }

            if(!_xboxMode && wheelbaseProfile.ProfileIndexFw >= 91)
                continue;
            
            if (_xboxMode && wheelbaseProfile.ProfileIndexFw < 91)
                continue;

            string name = wheelbaseProfile.Name;
            // An entry is editable only when its position is at or beyond the read-only count and
            // its index is below 91.
            bool isEditable = i >= wheelbaseDefaultProfilesCount && wheelbaseProfile.ProfileIndexFw < 91;
            dropDownDataHandler.DropDownMenuItemAdd(name, isEditable, wheelbaseProfile.Dirty);
        }

        // Example: with profile indices 0–4 plus 91 and 92 and 92 active in Xbox mode, rewindIndex
        // is 6, five profiles lie below 91, and the second listed entry (position 1) is selected.
        if (_xboxMode)
        {
            int readOnlyProfilesCount = renroTorWheelbase.Profiles.Count(x => x.Value.ProfileIndexFw < 91);

            rewindIndex -= readOnlyProfilesCount;
        }
        
        if (!renroTorWheelbase.Profiles.ContainsKey(renroTorWheelbase.CurrentProfile) || rewindIndex > dropDownDataHandler.GetMaxIndexAllowedInDropdown())
        {
            ErrorInformer.AddErrorWithTrace("Wheelbase profile is out of range. Selecting first profile instead | serial num: " + renroTorWheelbase.SerialNumber);
            dropDownDataHandler.SelectMenuItem(0, false);
        }
        else
        {
            if(dropDownDataHandler.GetDropDownMenuItemMaxIndex() >= 0)
            {
                // The position is clamped into the dropdown's item range, so a stale position
                // still selects an existing item.
                rewindIndex = Math.Clamp(rewindIndex, 0, dropDownDataHandler.GetDropDownMenuItemMaxIndex());
                
                dropDownDataHandler.SelectMenuItem(rewindIndex);
    
                //check for read only profile
                //disable when read only profile is active
                SetTorqueInteractableState(dropDownDataHandler.GetDropDownSelectedIndex() < wheelbaseDefaultProfilesCount && !_xboxMode);
            }
            else
            {
                ErrorInformer.AddErrorMessage("max index is out of range");
            }
        }
        CheckButtonAddProfileState();
    }

    private void RePopulateDropDownProfiles()
    {
        dropDownDataHandler.DestroyAllMenuItems();
        PopulateDropDownProfiles();
    }

    private void SetTorqueInteractableState(bool state)
    {
        foreach (var canvasGroup in torqueCanvasGroups)
        {
            canvasGroup.enabled = state;
        }
    }

    /// <summary>
    /// Hides the save and save-as buttons and disables save-new, the unsaved warning and reset. The
    /// copy button stays visible only while the dropdown has room for another item and Xbox mode is
    /// off.
    /// </summary>
    private void ResetButtonState()
    {
        buttonSaveChanges.gameObject.SetActive(false);
        buttonSaveChangesNew.interactable = false;
        infoWarningPresetUnsaved.SetActive(false);
        buttonSaveAsNew.gameObject.SetActive(false);
        buttonReset.interactable = false;

        if (dropDownDataHandler.GetMaxIndexAllowedInDropdown() <= dropDownDataHandler.GetDropDownMenuItemMaxIndex() || _xboxMode)
        {
            buttonCopy.gameObject.SetActive(false);
        }
        else
        {
            buttonCopy.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The toggle index maps to the mode: any index above 0 means advanced. On a read-only profile
    /// the requested mode is still applied, after an info message.
    /// </summary>
    private void ToggleAdvancedTorqueSettingsStart(int index)
    {
        var state = index > 0;
        //Button is read only profile and state is true -> disable advanced to simple
        if (renroTorWheelbase != null && renroTorWheelbase.CurrentProfile < wheelbaseDefaultProfilesCount)
        {
            ErrorInformer.AddMessage("Mode change isn't possible with a read-only profile.");
            ToggleAdvancedTorqueSettings(state);
            return;
        }
        

        //on failure to get profile
        if (renroTorWheelbase?.Profiles[renroTorWheelbase.CurrentProfile].IsSimple != state) return;

        //button is currently on advanced and we want to move back to simple -> ask for user permission
        if (!state)
        {
            DialogBoxHandler.SpawnUserAskDialog(
                advancedToggleWarningTitle.GetLocalizedString(),
                advancedToggleWarningText.GetLocalizedString(),
                () =>
                {
                    // The flag makes the next ForceUpdateAllSliders re-send the simple sliders'
                    // values, so the profile takes the simple-mode values after the user confirms.
                    simpleModeSliderShouldBeApplied = true;
                    ToggleAdvancedTorqueSettings(state);
                },
                advancedToggleYesText, advancedToggleNoText
            );
        }
        //otherwise switch states as normal
        else
        {
            ToggleAdvancedTorqueSettings(state);
        }
    }

    /// <summary>
    /// Switches the panels and toggle first, then stores the mode in the profile (simple is the
    /// inverse of advanced) and queues a slider refresh.
    /// </summary>
    private void ToggleAdvancedTorqueSettings(bool state)
    {
        SetTorqueSliderMenuState(state);
        toggleButtonAdvancedTorque.SetToggleState(state);

        if (renroTorWheelbase == null)
        {
            ErrorInformer.AddErrorMessage("No wheelbase found when attempting to toggle from/to simple/advanced mode.");
            return;
        }

        renroTorWheelbase.SetProfileSimpleState(renroTorWheelbase.CurrentProfile, !state);

        forceSliderUpdateOnGUI = true;
    }

    private void SubscribeToToggleButtonActions()
    {
        // Turning high torque on always goes through the confirmation dialog; turning it off is
        // applied at once.
        toggleButtonHighTorque.AddToggleButtonDelegate(toggleState =>
        {
            if (toggleState)
            {
                InitializeHighTorqueDialog();
            }
            else
            {
                SetHighTorqueState(false);
            }
        });
        
        toggleButtonAdvancedTorque.AddToggleAction(ToggleAdvancedTorqueSettingsStart);

        toggleButtonNotificationDeviceStart.AddToggleButtonDelegate(toggleState =>
        {
            if (renroTorWheelbase == null)
            {
                ErrorInformer.AddErrorMessage("No wheelbase found. Can't change setting.");
                return;
            }
            
            var stateHolder = new StatusHolderBool(toggleState);
            // Writes the audible-notification hardware bit through the device indexer. When it is
            // turned on, the device plays Sound_TorqueActiveWhileIdling.
            renroTorWheelbase[WheelbaseHardwareSettingsBits.BIT_AUDIBLE_NOTIFICATIONS_ENA] = stateHolder;

            if (toggleState)
            {
                renroTorWheelbase.CommunicationService.PlaySoundWithAction(WheelbaseSoundEffectId.Sound_TorqueActiveWhileIdling);
            }

        });
        toggleButtonNotificationResonanceReduction.AddToggleButtonDelegate(toggleState =>
        {
            if (renroTorWheelbase == null)
            {
                ErrorInformer.AddErrorMessage("No wheelbase found. Can't change setting.");
                return;
            }

            renroTorWheelbase.ResonanceReductionEnabled = toggleState;
        });
        toggleButtonNotificationTorqueClipping.AddToggleButtonDelegate(toggleState =>
        {
            if (renroTorWheelbase == null)
            {
                ErrorInformer.AddErrorMessage("No wheelbase found. Can't change setting.");
                return;
            }

            renroTorWheelbase.TorqueSaturationSoundEnabled = toggleState;
        });

        // Turning the master notification toggle off also sets the three sub-toggles off. The
        // master state also decides whether those sub-toggles are active.
        toggleButtonNotificationAll.AddToggleButtonDelegate(toggleState =>
        {
            if (!toggleState)
            {
                toggleButtonNotificationDeviceStart.SetToggleValue(false);
                toggleButtonNotificationResonanceReduction.SetToggleValue(false);
                toggleButtonNotificationTorqueClipping.SetToggleValue(false);
            }

            toggleButtonNotificationDeviceStart.SetToggleActiveState(toggleState);
            toggleButtonNotificationResonanceReduction.SetToggleActiveState(toggleState);
            toggleButtonNotificationTorqueClipping.SetToggleActiveState(toggleState);
        });
    }

    private void SubscribeToDropdownActions()
    {
        currentSelectAction = index =>
        {
            // In Xbox mode the dropdown lists only the Xbox profiles, so dropdown position 0 maps
            // to firmware index 91. Otherwise the position is used as the firmware index directly.
            var target = _xboxMode ? index + 91 : index;
            renroTorWheelbase.CommunicationService.SetActiveProfileWithAction(target);
            SetTorqueInteractableState(target < wheelbaseDefaultProfilesCount && !_xboxMode);
            newProfileSelection = true;
            CheckAndUpdateDefaultProfile();
            CheckButtonAddProfileState();
        };
        currentTrashAction = index =>
        {
            var currentProfileIndex = renroTorWheelbase.CurrentProfile;
            // The dropdown position is mapped to a firmware index through its position in
            // Profiles.Values. If a different profile was deleted, the previously active one is
            // activated again afterwards.
            var profids = renroTorWheelbase.Profiles.Values.ToList()[index].ProfileIndexFw;
            renroTorWheelbase.CommunicationService.DeleteProfileWithAction(profids);
            if (currentProfileIndex != profids)
            {
                renroTorWheelbase.CommunicationService.SetActiveProfileWithAction(currentProfileIndex);
            }
            CheckAddAllowedState();
            CheckButtonAddProfileState();
        };
        currentRenameAction = (index, str) =>
        {
            var profidsLocal = renroTorWheelbase.Profiles.Values.ToList()[index].ProfileIndexFw;
            renroTorWheelbase.ProfileRename(profidsLocal, str);
            dropDownDataHandler.SetDropDownItemAsEdited(index);
        };
        currentAddAction = str =>
        {
            SaveProfileAs(str);
            CheckButtonAddProfileState();
        };

        dropDownDataHandler.AddDropDownActionsAll(currentSelectAction, currentTrashAction, currentRenameAction, currentAddAction);
    }

    /// <summary>
    /// Wires every slider to the device. Handlers write raw values only when the active profile is
    /// at or beyond the read-only count, but always queue a refresh, so a read-only slider is
    /// rewritten back from its profile.
    /// </summary>
    private void SubscribeToSliderEvents()
    {
        //subscribe to events
        foreach (var dataHandler in sliderDataHandlersProfile)
        {
            dataHandler.AddSliderValueChangedDummyAction();
            dataHandler.AddSliderDragEndAction(() =>
            {
                SliderChanged(dataHandler);
                forceSliderUpdateOnGUI = true;
            });
        }

        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfileSimple)
        {
            dataHandlerHolder.Init();
            dataHandlerHolder.AddToSliderDragEndDelegate(rawValue =>
            {
                if (renroTorWheelbase == null)
                {
                    ErrorInformer.AddErrorMessage("No wheelbase found for multi setting slider. Can't set raw variable.");
                    return;
                }
                // Simple sliders store one combined UI setting per identification. The device sets
                // the underlying raw values, and the dropdown item is marked edited.
                renroTorWheelbase.SetProfileSimpleUISetting(renroTorWheelbase.CurrentProfile, dataHandlerHolder.identification, rawValue);
                dropDownDataHandler.SetDropDownItemAsEdited();
            });
            dataHandlerHolder.AddRawRangeReturnAction((rawValue, setting) =>
            {
                if (renroTorWheelbase == null)
                {
                    ErrorInformer.AddErrorMessage("No wheelbase found for multi setting slider. Can't set raw variable.");
                    return;
                }

                if (renroTorWheelbase.CurrentProfile >= wheelbaseDefaultProfilesCount)
                    SetRawNumber(renroTorWheelbase.CurrentProfile, setting, rawValue);
                
                forceSliderUpdateOnGUI = true;
            });
        }
        
        foreach (var dataHandlerHolder in sliderDataHandlersOverallForce)
        {
            dataHandlerHolder.Init();
            dataHandlerHolder.AddRawRangeReturnAction((rawValue, setting) =>
            {
                if (renroTorWheelbase == null)
                {
                    ErrorInformer.AddErrorMessage("No wheelbase found for multi setting slider. Can't set raw variable.");
                    return;
                }
                
                if (renroTorWheelbase.CurrentProfile >= wheelbaseDefaultProfilesCount)
                {
                    SetRawNumber(renroTorWheelbase.CurrentProfile, setting, rawValue);
                }

                dropDownDataHandler.SetDropDownItemAsEdited();
                forceSliderUpdateOnGUI = true;
            });
        }

        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfile)
        {
            dataHandlerHolder.Init();
            dataHandlerHolder.AddRawRangeReturnAction((rawValue, setting) =>
            {
                if (renroTorWheelbase == null)
                {
                    ErrorInformer.AddErrorMessage("No wheelbase found for multi setting slider. Can't set raw variable.");
                    return;
                }
                
                if (renroTorWheelbase.CurrentProfile >= wheelbaseDefaultProfilesCount)
                    SetRawNumber(renroTorWheelbase.CurrentProfile, setting, rawValue);

                dropDownDataHandler.SetDropDownItemAsEdited();
                forceSliderUpdateOnGUI = true;
            });
        }
        
        foreach (var dataHandlerHolder in sliderDataHandlerSafetySettings)
        {
            dataHandlerHolder.Init();
            dataHandlerHolder.AddRawRangeReturnAction((rawValue, setting) =>
            {
                // Dropping hands-off sensitivity to 0 from another value asks for confirmation.
                // Accepting applies it; cancelling moves the slider back to prevRawValue.
                if (rawValue == 0 && setting == SafetySliderSetting.HandsOffSensitivity && rawValue != prevRawValue)
                {
                    DialogBoxHandler.SpawnUserAskDialog(
                        safetyTorqueWarningTitle.GetLocalizedString(),
                        safetyTorqueWarningContent.GetLocalizedString(),
                        () =>
                        {
                            SetSafetySetting(rawValue, setting);
                            forceSliderUpdateOnGUI = true;
                            prevRawValue = rawValue;
                        },
                        advancedToggleYesText, advancedToggleNoText,
                        () =>
                        {
                            dataHandlerHolder.SetRawValueOnSlider(prevRawValue, SafetySliderSetting.HandsOffSensitivity);
                        }
                    );
                }
                else
                {
                    SetSafetySetting(rawValue, setting);
                }

                //guard against setting stuff twice
                //when manually setting a new raw value
                int rawDefault = (int) dataHandlerHolder.GetRawMinValueFromDataHandler(SafetySliderSetting.HandsOffSensitivity);
                if (setting == SafetySliderSetting.HandsOffSensitivity && rawValue != rawDefault)
                    prevRawValue = rawValue;
            });
        }
    }

    private void SubscribeToButtonActions()
    {
        radioButtonDefaultPreset.AddRadioButtonOnAction(SetDefaultProfileToCurrentSelected);
    }

    /// <summary>
    /// The radio index argument is ignored. The dropdown's selected position is sent as the new
    /// default, and nothing is sent when it already is the default.
    /// </summary>
    private void SetDefaultProfileToCurrentSelected(int index)
    {
        if(renroTorWheelbase.DefaultProfileIndex == dropDownDataHandler.GetDropDownSelectedIndex())
            return;

        renroTorWheelbase.CommunicationService.SetDefaultProfileWithAction(dropDownDataHandler.GetDropDownSelectedIndex());
    }

    /// <summary>
    /// Safety sliders write hardware settings, not profile settings. Values are clamped: hands-off
    /// level to 0–3 and the other two to 0–100, so 150 becomes 100. Any other enum value throws.
    /// </summary>
    private void SetSafetySetting(int rawValue, SafetySliderSetting setting)
    {
        if (renroTorWheelbase == null)
        {
            ErrorInformer.AddErrorMessage("No wheelbase found for multi setting slider. Can't set raw variable.");
            return;
        }
        
        switch (setting)
        {
            case SafetySliderSetting.HandsOffSensitivity:
                renroTorWheelbase.HandsOffDetectionLevel = Math.Clamp(rawValue, 0, 3);
                break;
            case SafetySliderSetting.AutomaticCenteringStrength:
                renroTorWheelbase[WheelbaseHardwareSettings.addr_desktop_spring_gain] = (uint)Math.Clamp(rawValue, 0, 100);
                break;
            case SafetySliderSetting.SafeMode:
                renroTorWheelbase[WheelbaseHardwareSettings.addr_standbys_settings] = (uint)Math.Clamp(rawValue, 0, 100);
                break; 
            default:
                throw new ArgumentOutOfRangeException("setting", setting, null);
        }
    }

    /// <summary>
    /// Ignores calls that repeat the last mode. Otherwise it swaps the normal and advanced panels,
    /// sets advancedModeHasChanged for ForceUpdateAllSliders, optionally marks the dropdown item
    /// edited, and queues a refresh.
    /// </summary>
    private void SetTorqueSliderMenuState(bool advancedStateOn, bool setDropdownAsEdited = true)
    {
        if (advancedStateOn == lastTorqueSliderMenuState)   
            return;
        
        lastTorqueSliderMenuState = advancedStateOn;
        advancedModeHasChanged = true;
        slidersNormalPanel.SetActive(!advancedStateOn);
        slidersAdvancedPanel.SetActive(advancedStateOn);
        if (setDropdownAsEdited)
            dropDownDataHandler.SetDropDownItemAsEdited();
        forceSliderUpdateOnGUI = true;
    }

    private void SetTorqueSliderMenuStateBasedOnCurrentProfile()
    {
        var currentProfile = GetCurrentWheelbaseProfile();
        toggleButtonAdvancedTorque.SetToggleState(!currentProfile.IsSimple);
        SetTorqueSliderMenuState(toggleButtonAdvancedTorque.GetToggleStateAsBool(), currentProfile.Dirty);
    }

    /// <summary>
    /// The dropdown's add button is enabled only while its last item index is below the maximum
    /// allowed index.
    /// </summary>
    private void CheckAddAllowedState()
    {
        if (dropDownDataHandler.GetMaxIndexAllowedInDropdown() <= dropDownDataHandler.GetDropDownMenuItemMaxIndex() )
        {
            dropDownDataHandler.SetDropDownAddButtonState(false);
        }
        else
        {
            dropDownDataHandler.SetDropDownAddButtonState(true);
        }
    }

    /// <summary>
    /// Derives the overall force slider's raw percent range and Newton-metre labels from motor
    /// current and torque constant. Example: 20000 mA and 1.25 Nm/A give 25 Nm; a 1 Nm minimum
    /// gives a raw minimum of 4.0 percent.
    /// </summary>
    private void SetOverallForceSliderRange()
    {
        var maxCurrentMilliAmps = renroTorWheelbase[WheelbaseHardwareSettings.addr_max_motor_current];
        var torqueConstant = renroTorWheelbase.GetTorqueConstant();
        float maxCurrent = 0f;
        float maxTorque = 0f;
        float maxSafeTorque = 0f;
        float slideMaxTorque = 0f;
        float sliderMinTorque = 0f;
        int rawMax = 100;
        int rawMaxSteps = 0;

        if (maxCurrentMilliAmps != 0)
        {
            maxCurrent = maxCurrentMilliAmps / 1000f;
            
            maxTorque = maxCurrent * torqueConstant;
        }
        else
        {
            // Without a reported motor current, the current is back-computed from the device's
            // maximum torque rating.
            ErrorInformer.AddMessage($"no max current found on wheelbase using fallback");
            maxTorque = renroTorWheelbase.MaxTorqueNm;
            maxCurrent = renroTorWheelbase.MaxTorqueNm / torqueConstant;
        }

        sliderMinTorque = (float) Math.Round((double) (renroTorWheelbase.MinTorqueNm / torqueConstant / maxCurrent * 100), 1);
        
        // While high torque is supported but off, the raw maximum is capped at MaxSafeTorqueNm. In
        // the example above, 8 Nm gives ceil(8 / 1.25 / 20 * 100) = 32 percent. Otherwise rawMax
        // stays 100.
        if (renroTorWheelbase.SupportedFeatures[WheelbaseFeatureType.HighTorqueMode] &&
            renroTorWheelbase[WheelbaseSimucubeStatusBits.HIGH_TORQUE_MODE_BIT].Status == false )
        {
            rawMax = (int) Math.Ceiling((maxSafeTorque = renroTorWheelbase.MaxSafeTorqueNm) / torqueConstant / maxCurrent * 100);
        }
        else
        {
            maxSafeTorque = maxTorque;
            maxTorque = RoundingUtil.RoundWithFactor(maxTorque, 0.5f);
        }

        slideMaxTorque = RoundingUtil.RoundWithFactor(maxSafeTorque, 0.5f);
        // One pip per half Nm, counting both ends: with slideMaxTorque at 8 and a 1 Nm minimum, (8
        // - 1) * 2 + 1 = 15 pips.
        rawMaxSteps = (int) ((slideMaxTorque - renroTorWheelbase.MinTorqueNm) * 2) + 1;

        foreach (var overallForceDataHandler in sliderDataHandlersOverallForce)
        {
            bool overallForceDataHandlerConfirmed = true;
            
            foreach (var dataHandlers in overallForceDataHandler.dataHandlers)
            {
                // Holders are expected to carry only addr_main_gain handlers. The first holder
                // containing any other setting ends the loop, leaving that holder and all later
                // ones unchanged.
                if (dataHandlers.backEndEnum != WheelbaseProfileSettings.addr_main_gain) 
                {
                    overallForceDataHandlerConfirmed = false;
                    break;
                }

                dataHandlers.rawRangeMaxCustom = rawMax;
                dataHandlers.rawRangeMinCustom = sliderMinTorque;
            }

            if (!overallForceDataHandlerConfirmed) break;

            overallForceDataHandler.slider.pipCount = rawMaxSteps;
            overallForceDataHandler.normalizedToHumanFriendlyMaxVal = slideMaxTorque;
            // The label minimum is the torque at the raw minimum percent: 25 Nm at 4 percent is 1
            // Nm, rounded with a factor of 0.5.
            overallForceDataHandler.normalizedToHumanFriendlyMinVal = RoundingUtil.RoundWithFactor((maxTorque * overallForceDataHandler.dataHandlers[0].rawRangeMinCustom) / 100, 0.5f);
        }
    }

    /// <summary>
    /// Sets the raw slew-rate range from the device limits, with the maximum replaced by the
    /// upgrade-list entry for this hardware type on upgraded devices (the last matching entry
    /// wins). Labels show raw divided by 1000, so 8000 reads as 8.
    /// </summary>
    private void SetSlewRateSliderRange()
    {
        var maxVal = (float)renroTorWheelbase.GetSlewRateMax();
        
        if (renroTorWheelbase.IsUpgraded())
        {
            foreach (var dictItem in DeviceUpgradeMediator.GetUpgradeList())
            {
                if (dictItem.Key == renroTorWheelbase.GetWheelbaseHardwareType(false))
                    maxVal = dictItem.Value;
            }
        }
        
        var normalizedMaxVal = maxVal / 1000f;

        var minVal = (float)renroTorWheelbase.GetSlewRateMin();
        var normalizedMinVal = minVal / 1000f;

        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfile)
        {
            //if one of the dataHandlers have the slew rate backend we assume it's the slew rate slider
            if (dataHandlerHolder.dataHandlers.All(x => x.backEndEnum != WheelbaseProfileSettings.addr_slew_rate_limit))
                continue;
            foreach (var dataHandlerMulti in dataHandlerHolder.dataHandlers)
            {
                dataHandlerMulti.rawRangeMinCustom = minVal;
                dataHandlerMulti.rawRangeMaxCustom = maxVal;
            }

            dataHandlerHolder.normalizedToHumanFriendlyMaxVal = normalizedMaxVal;
            dataHandlerHolder.normalizedToHumanFriendlyMinVal = normalizedMinVal;
        }
        
        // Simple holders get the same raw range but no label range, which would overwrite the
        // device maximum that InitializeMediator wrote as the Smoothing preset on each rebind.
        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfileSimple)
        {
            //if one of the dataHandlers have the slew rate backend we assume it's the slew rate slider
            if (dataHandlerHolder.holder.dataHandlers.All(x => x.backEndEnum != WheelbaseProfileSettings.addr_slew_rate_limit))
                continue;

            foreach (var dataHandlerMulti in dataHandlerHolder.holder.dataHandlers)
            {
                dataHandlerMulti.rawRangeMinCustom = minVal;
                dataHandlerMulti.rawRangeMaxCustom = maxVal;
            }
        }
    }

    /// <summary>
    /// Converts the slider's normalized position to a raw value. It writes the value and marks the
    /// dropdown item only for an editable profile whose stored value differs. It always returns the
    /// handler's updated display string.
    /// </summary>
    private string SliderChanged(SliderDataHandler<WheelbaseProfileSettings> dataHandler)
    {
        var rawValue = (int)NormalizationUtil.GetRawValueWithRangeEnum(dataHandler.GetSliderValueNormalized(), dataHandler.normalizationRange);
        
        if (renroTorWheelbase == null)
        {
            ErrorInformer.AddErrorMessage("Wheelbase Mediator Slider Changed event - Wheelbase is null");
            return dataHandler.SliderValueUpdated();
        }

        if (renroTorWheelbase.CurrentProfile >= wheelbaseDefaultProfilesCount)
        {
            if (renroTorWheelbase.Profiles[renroTorWheelbase.CurrentProfile].Settings[dataHandler.backEndEnum] != rawValue)
            {
                SetRawNumber(renroTorWheelbase.CurrentProfile, dataHandler.backEndEnum, rawValue);
                dropDownDataHandler.SetDropDownItemAsEdited();
            }
        }

        CheckSliderValueDirtyState();
        return dataHandler.SliderValueUpdated();
    }

    private void EnableSaveButtons()
    {
        buttonSaveChangesNew.interactable = true;
        infoWarningPresetUnsaved.SetActive(true);
        buttonReset.interactable = true;
    }

    private void SetRawNumber(int index, WheelbaseProfileSettings setting, int value) => renroTorWheelbase.SetProfileSetting(index, setting, value);

    /// <summary>
    /// Only a dirty profile queues a refresh: always when editable, and once for a read-only one
    /// right after a new selection, because newProfileSelection is cleared here.
    /// </summary>
    private void CheckSliderValueDirtyState()
    {
        if (renroTorWheelbase == null)
        {
            ErrorInformer.AddErrorMessage("Wheelbase Mediator dirty state check - Wheelbase is null");
            return;
        }
        
        int currentProfileIndex = renroTorWheelbase.CurrentProfile;

        if (!renroTorWheelbase.Profiles.TryGetValue(currentProfileIndex, out var currentProfile))
        {
            ErrorInformer.AddErrorWithTrace("Current wheelbase profile is out of range. Can't check slider dirty state");
            return;
        }

        if (currentProfile.Dirty)
        {
            if (renroTorWheelbase.CurrentProfile >= wheelbaseDefaultProfilesCount || newProfileSelection)
            {
                forceSliderUpdateOnGUI = true;
            }
            newProfileSelection = false;
        }
    }

    /// <summary>
    /// Writes every slider from the given profile without firing change events. Profile sliders,
    /// safety sliders (read from hardware settings), simple sliders, overall force and the
    /// slew-rate holders are updated in that order.
    /// </summary>
    private void ForceUpdateAllSliders(int profileIndex)
    {
        if (!renroTorWheelbase.Profiles.TryGetValue(profileIndex, out var currentProfile))
        {
            return;
        }

        foreach (var dataHandler in sliderDataHandlersProfile)
        {
            int value = currentProfile.Settings[dataHandler.backEndEnum];
            UpdateSliderValue(dataHandler, value);
        }

        foreach (var dataHandler in sliderDataHandlerSafetySettings)
        {
            float sliderValue;
            switch (dataHandler.dataHandlers[0].backEndEnum)
            {
                case SafetySliderSetting.HandsOffSensitivity:
                    sliderValue = NormalizationUtil.GetNormalizedValue(renroTorWheelbase.HandsOffDetectionLevel, 0, 3);
                    dataHandler.slider.SetSliderValue(sliderValue, false);
                    break;
                case SafetySliderSetting.AutomaticCenteringStrength:
                    sliderValue = NormalizationUtil.GetNormalizedValue(renroTorWheelbase[WheelbaseHardwareSettings.addr_desktop_spring_gain], 0, 100);
                    dataHandler.slider.SetSliderValue(sliderValue, false);
                    break;
                case SafetySliderSetting.SafeMode:
                    // The SafeMode slider's maximum comes from the handler's last preset rather
                    // than a fixed value.
                    int maxVal = dataHandler.dataHandlers[0].presets[dataHandler.dataHandlers[0].presets.Length - 1];
                    sliderValue = NormalizationUtil.GetNormalizedValue(renroTorWheelbase[WheelbaseHardwareSettings.addr_standbys_settings], 0, maxVal);
                    dataHandler.slider.SetSliderValue(sliderValue, false);
                    break; 
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfileSimple)
        {
            float sliderValue = NormalizationUtil.GetNormalizedValue(
                currentProfile.GetSimpleUISetting(dataHandlerHolder.identification), 
                dataHandlerHolder.normalizationRangeMin, 
                dataHandlerHolder.normalizationRangeMax);
            dataHandlerHolder.holder.slider.SetSliderValue(sliderValue, false);
        }

        // After a confirmed switch to simple mode, a pointer-up is simulated on each simple
        // slider. Their current values are then sent as if the user had released them, and both
        // flags are cleared.
        if (advancedModeHasChanged)
        {
            if (simpleModeSliderShouldBeApplied)
            {
                var simpleState = !toggleButtonAdvancedTorque.GetToggleStateAsBool();
                if (simpleState)
                {
                    foreach (var dataHandlerHolder in sliderDataHandlersMultiProfileSimple)
                    {
                        dataHandlerHolder.holder.slider.OnSliderValueChangedPointerUp();
                    }
                }

                advancedModeHasChanged = false;
                simpleModeSliderShouldBeApplied = false;
            }
        }
        
        foreach (var dataHandlerHolder in sliderDataHandlersOverallForce)
        {
            float rawMax = dataHandlerHolder.dataHandlers[0].rawRangeMaxCustom;
            float rawMin = dataHandlerHolder.dataHandlers[0].rawRangeMinCustom;

            float settingFromProfile = currentProfile.Settings[WheelbaseProfileSettings.addr_main_gain];
            
            // The stored main gain is clamped to rawMax and snapped to rawMin when within 0.5 of
            // it. With rawMax 32, a stored 60 shows as 32; with rawMin 4.3, a stored 4 becomes
            // 4.3, so the slider sits at its minimum.
            settingFromProfile = settingFromProfile > rawMax ? (int)rawMax : settingFromProfile;

            if (Mathf.Abs(settingFromProfile - rawMin) < 0.5f)
            {
                settingFromProfile = rawMin;
            }
            
            float sliderValue = NormalizationUtil.GetNormalizedValue(settingFromProfile, dataHandlerHolder.dataHandlers[0].rawRangeMinCustom, rawMax);
            dataHandlerHolder.slider.SetSliderValue(sliderValue, false, true);
        }

        foreach (var dataHandlerHolder in sliderDataHandlersMultiProfile)
        {
            // Every holder in this array is positioned from addr_slew_rate_limit, whatever its
            // handlers' settings are.
            float sliderValue = NormalizationUtil.GetNormalizedValue(currentProfile.Settings[WheelbaseProfileSettings.addr_slew_rate_limit], dataHandlerHolder.dataHandlers[0].rawRangeMinCustom, dataHandlerHolder.dataHandlers[0].rawRangeMaxCustom);
            dataHandlerHolder.slider.SetSliderValue(sliderValue, false, true);
        }
    }

    /// <summary>
    /// Writes the slider only when its current position maps to a different raw value, which avoids
    /// redundant updates.
    /// </summary>
    private void UpdateSliderValue<T>(SliderDataHandler<T> dataHandler, int value) where T : Enum
    {
        if (value != (int) NormalizationUtil.GetRawValueWithRangeEnum(dataHandler.GetSliderValueNormalized(), dataHandler.normalizationRange))
            dataHandler.SetSliderValue(value);
    }

    /// <summary>
    /// Restores each setting of the active profile from the baseline snapshot, clears Dirty and
    /// sends the profile without saving it. The dictionary indexer throws if the snapshot lacks
    /// this index or any enum setting.
    /// </summary>
    public void ResetCurrentProfile()
    {
        if (renroTorWheelbase == null)
        {
            ErrorInformer.AddErrorMessage("Couldn't find wheelbase when resetting a profile. Returning.");
            return;
        }

        var currentProfile = GetCurrentWheelbaseProfile();

        foreach (WheelbaseProfileSettings rawSetting in Enum.GetValues(typeof(WheelbaseProfileSettings)))
        {
            int rawCopied = currentProfilesCopy[renroTorWheelbase.CurrentProfile].Settings[rawSetting];
            currentProfile.SetSetting(rawSetting, rawCopied);
        }

        currentProfile.Dirty = false;

        renroTorWheelbase?.CommunicationService?.SendProfileWithAction(renroTorWheelbase.CurrentProfile, false);
        CheckSliderValueDirtyState();
    }

    /// <summary>
    /// Refused while another save or reset is in progress. waitForUnsavedSettingsTrue forces a save
    /// even when the unsaved bit is not yet set.
    /// </summary>
    public void SaveButtonPressed(bool waitForUnsavedSettingsTrue = false)
    {
        if (renroTorWheelbase == null)
        {
            ErrorInformer.AddErrorMessage("Save Button was pressed. But no wheelbase was found by mediator.");
            return;
        }

        if (currentlySaving)
        {
            ErrorInformer.AddErrorMessage("Save Button was pressed, but we are currently already saving. Returning.");
            return;
        }

        SaveToWheelbaseWithLocker(renroTorWheelbase, waitForUnsavedSettingsTrue);
    }

    /// <summary>
    /// Static so that other screens can save any wheelbase through this instance's coroutine.
    /// Nothing happens unless the unsaved bit is set or the caller forces the wait.
    /// </summary>
    public static void SaveToWheelbaseWithLocker(RenroTorWheelbase wheelbase, bool waitForUnsavedSettingsTrue = false, float timeoutTimeOverride = -1, string inputLockerText = null)
    {
        if (wheelbase[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status || waitForUnsavedSettingsTrue)
        {
            wheelbase.SaveSettings(waitForUnsavedSettingsTrue); //save button raised
            Instance.StartCoroutine(Instance.SaveConfirmedWait(wheelbase, waitForUnsavedSettingsTrue, timeoutTimeOverride, inputLockerText));
        }
    }

    /// <summary>
    /// Refuses while saving or when the dropdown is full (that case also shows the too-many-items
    /// dialog). Otherwise it asks for a name, prefilled with the current profile's name. Exceptions
    /// from spawning the dialog are reported rather than thrown.
    /// </summary>
    public void SaveAsButtonPressed()
    {
        if (renroTorWheelbase == null)
        {
            ErrorInformer.AddErrorMessage("SaveAs Button was pressed. But no wheelbase was found by mediator.");
            return;
        }

        if (currentlySaving)
        {
            ErrorInformer.AddErrorMessage("Save As Button was pressed, but we are currently already saving. Returning.");
            return;
        }

        if (dropDownDataHandler.GetMaxIndexAllowedInDropdown() <= dropDownDataHandler.GetDropDownMenuItemMaxIndex())
        {
            ErrorInformer.AddErrorMessage("Save As Button was pressed, but there are too many profiles. Popping a dialog and returning.");
            dropDownDataHandler.SpawnTooManyItemsDialog();
            return;
        }

        try
        {
            DialogBoxHandler.SpawnTextEnterDialog(
                newProfileNameDialogText.GetLocalizedString(),
                profileName =>
                {
                    SaveProfileAs(profileName);
                    CheckAddAllowedState();
                }, GetCurrentWheelbaseProfile().Name);
        }
        catch (Exception e)
        {
            ErrorInformer.AddException(e);
        }
    }

    /// <summary>
    /// Sends a renamed copy of the active profile as a new profile, keeping the live profile and
    /// its name unchanged, then resets the button state.
    /// </summary>
    public void SaveProfileAs(string profileName)
    {
        if (renroTorWheelbase == null)
        {
            ErrorInformer.AddErrorMessage("Couldn't find a wheelbase when trying to save profile as.");
            return;
        }

        CopyProfiles(renroTorWheelbase.Profiles, currentProfilesCopySave);

        currentProfilesCopySave[renroTorWheelbase.CurrentProfile].Name = profileName;
        renroTorWheelbase.CommunicationService.AddProfileWithAction(currentProfilesCopySave[renroTorWheelbase.CurrentProfile], true, true);

        StartCoroutine(SaveAsConfirmedWait());

        ResetButtonState();
    }

    /// <summary>
    /// Factory reset: remembers the active index, locks input and sets currentlySaving. Completion
    /// arrives as a FlashReload event, which runs ResetButtonConfirmedWait;
    /// CheckTimeoutForResetEvent only watches for the timeout.
    /// </summary>
    public void ResetButtonPressed()
    {
        if (renroTorWheelbase == null)
        {
            ErrorInformer.AddErrorMessage("Reset Button was pressed. But no wheelbase was found by mediator.");
            return;
        }
        
        _profileIndexBeforeReset = renroTorWheelbase.CurrentProfile;

        timeOutTimeCurrent = 0f;
        currentlySaving = true;//locks out user input via UI
        _receivedFlashReloadEvent = false;
        
        renroTorWheelbase.ResetSettings();
        
        InputLockerManager.EnableInputLocker();
        
        StartCoroutine(CheckTimeoutForResetEvent());
    }
    
    private IEnumerator CheckTimeoutForResetEvent()
    {
        while (!_receivedFlashReloadEvent)
        {
            if(CheckForTimeout())
                yield break;
            
            yield return new WaitForEndOfFrame();
        }
    }

    public void CenterCalibrationButtonPressed()
    {
        if (currentlySaving)
        {
            ErrorInformer.AddErrorMessage("Center calibration operation was called while saving. This should not be possible.");
            return;
        }

        if (renroTorWheelbase == null)
        {
            ErrorInformer.AddErrorMessage("Center calibration operation was called, but no wheelbase was found.");
            return;
        }

        renroTorWheelbase.CommunicationService.SendUsbCommandWithAction(WheelbaseUsbCommand.set_wheel_center_here);
    }

    /// <summary>
    /// Takes and releases the input lock within the same step; only the queued slider refresh
    /// outlasts it.
    /// </summary>
    private IEnumerator SaveAsConfirmedWait()
    {
        currentlySaving = true;
        InputLockerManager.EnableInputLocker();
        forceSliderUpdateOnGUI = true;

        currentlySaving = false;
        InputLockerManager.DisableInputLocker();
        yield break;
    }

    /// <summary>
    /// Two phases: when requested, wait for the unsaved bit to become set, then wait for it to
    /// clear. Each phase has its own timeout, which is the override when non-negative and
    /// timeOutTime otherwise.
    /// </summary>
    private IEnumerator SaveConfirmedWait(RenroTorWheelbase wheelbase, bool waitForUnsavedSettingsTrue = false, float timeoutTimeOverride = -1, string inputLockerText = null)
    {
        timeOutTimeCurrent = 0f;
        var timeStart = Time.time;
        var timeLastSaveAttempt = Time.time;
        float timeToTimeOut = timeoutTimeOverride < 0 ? timeOutTime : timeoutTimeOverride;
        float saveAttemptWaitTime = 2;

        // The polling coroutine refreshes only the bound device. For any other wheelbase this
        // method requests status itself, so its unsaved bit keeps changing.
        RequestStatusUpdateIfNotMediatorWheelbase(wheelbase);

        currentlySaving = true;
        InputLockerManager.EnableInputLocker();

        if (!string.IsNullOrEmpty(inputLockerText))
        {
            InputLockerManager.SetMessageTextString(inputLockerText);
            InputLockerManager.SetMessageTextEnable(true);
        }

        if (waitForUnsavedSettingsTrue)
        {
            ErrorInformer.AddMessage("Waiting for wheelbase unsaved bit to be true");

            while (!wheelbase[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status)
            {
                if (CheckTimeout(timeStart, timeToTimeOut))
                {
                    RequestStatusUpdateIfNotMediatorWheelbase(wheelbase);
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    ErrorInformer.AddMessage("Timeout while waiting for wheelbase unsaved bit to be true");
                    yield break;
                }
            }

            ErrorInformer.AddMessage($"Waiting for wheelbase unsaved bit to be true took: {timeOutTimeCurrent}");
        }

        timeStart = Time.time;

        ErrorInformer.AddMessage("Waiting for wheelbase unsaved bit to be false");

        while (wheelbase[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status)
        {
            // If no save command is queued, the save is re-sent at most every 2 seconds until the
            // bit clears.
            if (!wheelbase.SaveCommandInQueue && (Time.time - timeLastSaveAttempt) > saveAttemptWaitTime)
            {
                ErrorInformer.AddMessage("No save command in queue - adding command");
                timeLastSaveAttempt = Time.time;
                wheelbase.SaveSettings(false);
            }
            
            if (CheckTimeout(timeStart, timeToTimeOut))
            {
                RequestStatusUpdateIfNotMediatorWheelbase(wheelbase);
                yield return new WaitForEndOfFrame();
            }
            else
            {
                // On timeout CheckTimeout has already released the lock and cleared
                // currentlySaving, so the coroutine just ends.
                ErrorInformer.AddMessage("Timeout while waiting for wheelbase unsaved bit to be false");

                yield break;
            }
        }

        // Only the bound device's UI is rebuilt after a successful save.
        if (wheelbase == renroTorWheelbase)
        {
            RePopulateDropDownProfiles();
            ResetButtonState();
            forceSliderUpdateOnGUI = true;
        }

        currentlySaving = false;
        InputLockerManager.DisableInputLocker();
    }

    private void RequestStatusUpdateIfNotMediatorWheelbase(RenroTorWheelbase wheelbase)
    {
        if (wheelbase != renroTorWheelbase)
        {
            wheelbase.CommunicationService.RequestStatusUpdateWithAction();
        }
    }

    /// <summary>
    /// Returns true while time remains. Once elapsed time reaches the budget it shows a timeout
    /// dialog, releases the lock, clears currentlySaving, publishes to MainMenuMenu and returns
    /// false. Started at t=100 with 15 s, it returns false from t=115.
    /// </summary>
    private bool CheckTimeout(float timeStart, float timeToTimeOut)
    {
        timeOutTimeCurrent = Time.time - timeStart;
        if (timeOutTimeCurrent >= timeToTimeOut)
        {
            DialogBoxHandler.SpawnConfirmationDialog("Timed out", "Wheelbase response timed out.");
            InputLockerManager.DisableInputLocker();
            currentlySaving = false;
            UIBus.PublishControlValue(UIIdentifier.MainMenuMenu, true);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Waits for re-initialization after the reset, then rebuilds the UI and reactivates the
    /// pre-reset profile if the device still has it. It always releases the input lock at the end.
    /// </summary>
    private IEnumerator ResetButtonConfirmedWait()
    {
        while (renroTorWheelbase != null && renroTorWheelbase.initializingCurrently)
        {
            yield return new WaitForEndOfFrame();
            
            if (CheckForTimeout()) 
                yield break;
        }

        if (renroTorWheelbase == null)
        {
            InputLockerManager.DisableInputLocker();
        }

        CheckForWheelbaseAndSetUpUI(true);
        ResetButtonState();
        forceSliderUpdateOnGUI = true;

        currentlySaving = false;

        if (renroTorWheelbase != null && renroTorWheelbase.Profiles.ContainsKey(_profileIndexBeforeReset))
        {
            renroTorWheelbase.CommunicationService.SetActiveProfileWithAction(_profileIndexBeforeReset);
            yield return new WaitForEndOfFrame();
        }
        
        InputLockerManager.DisableInputLocker();
    }

    /// <summary>
    /// Returns true on timeout, unlike CheckTimeout. Elapsed time is accumulated from frame deltas,
    /// so at 60 fps about 900 calls pass before 15 s.
    /// </summary>
    private bool CheckForTimeout()
    {
        timeOutTimeCurrent += Time.deltaTime;
        if (timeOutTimeCurrent >= timeOutTime)
        {
            DialogBoxHandler.SpawnConfirmationDialog("Timed out", "Wheelbase response timed out.");
            InputLockerManager.DisableInputLocker();
            currentlySaving = false;
            UIBus.PublishControlValue(UIIdentifier.MainMenuMenu, true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Cleared at the start of each warning poll. The out parameter of UpdateWarningState has the
    /// same name, so assignments inside that method go to the parameter, not this field.
    /// </summary>
    bool warningFound;
    /// <summary>
    /// Returns the first UI entry whose identifier matches, unless its ignore list contains the
    /// device's current MotorFaultLocationID. It stamps that ID onto the entry as ErrorId. The same
    /// ID is used for all four warning sources.
    /// </summary>
    private bool UpdateWarningState<T>(
        List<WarningUIObject<T>> warningUIObjects, 
        T identifier,
        out WarningUIObject<T> warningFound) where T : Enum
    {
        foreach (var warningUIObject in warningUIObjects)
        {
            var deviceValue = renroTorWheelbase.MotorFaultLocationID;
                
            if (!EqualityComparer<T>.Default.Equals(warningUIObject.warningIdentifier, identifier))
                continue;

            if (warningUIObject.errorIdsToIgnore.Contains(deviceValue))
                continue;
            
            warningUIObject.ErrorId = deviceValue.ToString();
            warningFound = warningUIObject;
            return true;
        }

        warningFound = null;
        return false;
    }

    private void SubscribeToLEDColorActions()
    {
    }

    /// <summary>
    /// Handles imported presets only while the wheelbase menu is visible. The profile is marked
    /// dirty, then it either overwrites the active profile or is added, depending on
    /// _profileImportOverride.
    /// </summary>
    private void OnWheelbaseProfileAdded(object sender, WheelbaseProfileXML profileXML)
    {
        if (!WheelbaseUiActive)
            return;
        
        var profileFromXml = profileXML.ToWheelbaseProfile();
        profileFromXml.Dirty = true;
        
        if (_profileImportOverride)
            OverwriteCurrentProfileWithNew(profileFromXml);
        else
            AddProfileAsNew(profileFromXml);
        
    }

    /// <summary>
    /// Replaces the active slot in memory, sends it with the second flag true, and clears the
    /// override flag for the next import.
    /// </summary>
    private void OverwriteCurrentProfileWithNew(WheelbaseProfile profile)
    {
        var index = renroTorWheelbase.CurrentProfile;
        renroTorWheelbase.Profiles[index] = profile;
        renroTorWheelbase.CommunicationService.SendProfileWithAction(index, true);
        _profileImportOverride = false;
    }

    /// <summary>
    /// Refuses to add once the number of profiles below index 91 reaches the dropdown's maximum
    /// allowed index. Otherwise it sends the profile and marks the last dropdown item as edited.
    /// </summary>
    private void AddProfileAsNew(WheelbaseProfile profile)
    {
        //do not add profiles that would go over the dropdown supported menu items
        if (Instance.renroTorWheelbase.Profiles.Count(x => x.Value.ProfileIndexFw < 91) >= Instance.dropDownDataHandler.GetMaxIndexAllowedInDropdown())
        {
            ErrorInformer.AddErrorWithTrace("Tried to add more profiles than allowed.");
            return;
        }
        
        renroTorWheelbase.CommunicationService.AddProfileWithAction(profile, true, true);
        _profileImportOverride = false;
        CheckButtonAddProfileState();
        dropDownDataHandler.SetDropDownItemAsEdited(dropDownDataHandler.GetDropDownMenuItemMaxIndex());
    }

    /// <summary>
    /// Read-only profiles cannot be overwritten. The flag is set only after the user confirms,
    /// right before the import starts, so the profile-added handler then overwrites.
    /// </summary>
    private void OnButtonAddProfileAsOverride()
    {
        if (renroTorWheelbase.CurrentProfile < wheelbaseDefaultProfilesCount)
        {
            ErrorInformer.AddErrorWithTrace("Can't override read only profiles.");
            return;
        }
        
        DialogBoxHandler.SpawnUserAskDialog(Instance.fileBrowserImportTitleText.GetLocalizedString(), Instance.userDialogAskWarningText.GetLocalizedString(),
            () =>
            {
                _profileImportOverride = true;
                XMLImportExportService.ImportXML(SimDeviceType.Wheelbase, XmlImportExportType.Preset);
            }, Instance.userDialogAskAcceptText, Instance.userDialogAskCancelText);

    }

    private void OnButtonAddProfileAsNew()
    {
        _profileImportOverride = false;
        XMLImportExportService.ImportXML(SimDeviceType.Wheelbase, XmlImportExportType.Preset);
    }

    private void OnButtonExportProfile()
    {
        XMLImportExportService.ExportXml(new WheelbaseProfileXML(renroTorWheelbase.CurrentProfile, renroTorWheelbase), SimDeviceType.Wheelbase, true, XmlImportExportType.Preset);
    }

    /// <summary>
    /// On upgraded devices, the press is remembered in settings and the hint icon is hidden for
    /// good.
    /// </summary>
    private void OnButtonDownloadPresets()
    {
        WheelbasePresetDownloadService.DownloadWheelbasePresets(renroTorWheelbase.GetWheelbaseHardwareType(false));
        
        if (renroTorWheelbase.IsUpgraded())
        {
            SettingsManager.SetBoolSetting(RaceHubSettingsBool.DownloadPresetsAfterUpgradePressed, true);
            SetInfoIconDownloadPresetState(false);
        }
    }

    private void CheckButtonAddProfileState()
    {
        int maxProfilesCount = renroTorWheelbase.Profiles.Count(x => x.Value.ProfileIndexFw < 91);
    }

    /// <summary>
    /// The Xbox feature is enabled only when a CAN-capable wheelbase has an Xbox-capable CAN device
    /// connected. Xbox mode hides copy, preset download and the default-preset radio, and switches
    /// the dropdown's button states.
    /// </summary>
    private void SetXboxStateOnUI()
    {
        if (renroTorWheelbase.SupportedFeatures[WheelbaseFeatureType.CANSupport])
        {
            var xboxCanIsConnected = false;

            foreach (var device in renroTorWheelbase.ConnectedCanDevices)
            {
                if (device.SupportedPlatforms[PlatformType.Xbox])
                {
                    xboxCanIsConnected = true;
                    break;
                }
            }
            
            FeatureManagementService.SetFeatureState(RaceHubFeatureType.DeviceWheelbaseXboxSupport, xboxCanIsConnected);
        }
        else
        {
            FeatureManagementService.SetFeatureDisabled(RaceHubFeatureType.DeviceWheelbaseXboxSupport);
        }

        var activateStuffState = !_xboxMode;
        
        buttonCopy.gameObject.SetActive(activateStuffState);
        buttonDownloadPresets.gameObject.SetActive(activateStuffState);
        radioButtonDefaultPreset.SetRadioButtonsGameObjectState(activateStuffState);

        //quick save and reset should always be available, so I left those as active
        dropDownDataHandler.SetButtonStates(_xboxMode, _xboxMode, _xboxMode, false);
    }

    /// <summary>
    /// Once presets were downloaded after an upgrade, the stored setting keeps the icon hidden
    /// whatever the caller asks.
    /// </summary>
    private void SetInfoIconDownloadPresetState(bool state)
    {
        if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.DownloadPresetsAfterUpgradePressed))
            state = false;
        
        infoIconButtonPresetAfterUpgrade.SetActive(state);
    }

    public static DropDownDataHandler GetDropDown()
    {
        return Instance.dropDownDataHandler;
    }

    /// <summary>
    /// These helpers publish to the same WheelbaseMenu identifier with the extra argument 1; only
    /// the published value differs, being a string, a color or a sprite.
    /// </summary>
    private void SetLeftPanelTextOff()
    {
        UIBus.PublishControlValue(UIIdentifier.WheelbaseMenu, string.Empty, 1);
    }
    
    private void SetLeftPanelTextValue(string value)
    {
        UIBus.PublishControlValue(UIIdentifier.WheelbaseMenu, value, 1);
    }

    private void SetLeftPanelGlowColor(ColorStyleNames color)
    {
        UIBus.PublishControlValue(UIIdentifier.WheelbaseMenu, ColorStyleUtil.GetColorFromStyle(color), 1);
    }

    private void SetLeftPanelGlowSprite(Sprite sprite)
    {
        UIBus.PublishControlValue(UIIdentifier.WheelbaseMenu, sprite, 1);
    }

    [SerializeField] private Sprite _leftPanelGlowSprite;

    private void SetLeftPanelTooltipState(bool state)
    {
    }
}
