/*
 * Ties the steering wheel screen to whichever wheel device is connected, and passes UI lifecycle
 * events on to the button configuration and shift light sub-panel mediators. Device, input and
 * error-code events only set flags or store values. Update later acts on those flags by
 * reselecting the wheel, running registered input callbacks and refreshing warning state. Other
 * code registers Action lists that run when a new wheel is adopted and when the panel is enabled
 * or disabled. Coroutines save settings after a queued no-op command completes, poll wheel status
 * once per frame and apply an added profile. The shared saveRoutineRunning flag blocks overlapping
 * saves and pauses polling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using Optimization;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using MenuHandling.DialogBoxes;
using MenuHandling;
using Mediators;
using Mediators.Handlers;
using Mediators.SteeringWheel;
using ServicesAndManagers;

using TMPro;

using UnityEngine; 
using UnityEngine.UI;
using UnityEngine.Localization;

//	This is the parent script for all "Steering Wheel" scenes. It manages references, updates, communication, and SubPanelMediators.

using System.Linq;


[Serializable]
public partial class MediatorSteeringWheelMaster : SingletonMonoBehaviour<MediatorSteeringWheelMaster>, IMasterMediator, ISerializationCallbackReceiver
{
    /// <summary>
    /// Set true by ApplyProfileToCurrentSteeringWheel, which then waits until code elsewhere clears
    /// it. It is static so that code can clear it without holding the instance.
    /// </summary>
    public static bool profileIsApplying { get; set; } = false;

    /// <summary>
    /// Awake forces this off outside the editor and non-debug builds. While it is on, Update calls
    /// CheckAndUpdateWarningState every frame instead of only after error codes arrive.
    /// </summary>
    [SerializeField] bool testMode = false; 

    /// <summary>
    /// The adopted wheel. It stays null when no wheel is connected or the first wheel's firmware is
    /// missing or unsupported, and most methods return early on null.
    /// </summary>
    [SerializeField] RenroTorSteeringWheel renroTorSteeringWheel;

    [SerializeField] private MediatorSteeringWheelButtonConfiguration mediatorButtonConfiguration;
    [SerializeField] private MediatorSteeringWheelShiftLights mediatorShiftLights;

    [SerializeField] Text panelMenuText;
    [SerializeField] TextMeshProUGUI panelMenuFirmwareVersionText;
    [SerializeField] TextMeshProUGUI panelMenuFirmwareVersionTitleText;
    [SerializeField] Button panelMenuFirmwareVersionButton;
    [SerializeField] private GameObject FlagLightsMenuButton;

    [SerializeField] LocalizedString fileBrowserImportTitleText;
    [SerializeField] LocalizedString userDialogAskCancelText;
    [SerializeField] LocalizedString userDialogAskAcceptText;
    [SerializeField] LocalizedString userDialogAskWarningText;
    [SerializeField] LocalizedString firmwareUpdateOkButtonText;
    [SerializeField] LocalizedString firmwareUpdateCancelButtonText;
    [SerializeField] LocalizedString firmwareUpdateTitle;
    [SerializeField] LocalizedString firmwareUpdateDialogText;
    [SerializeField] LocalizedString updateWithArgs;
    [SerializeField] LocalizedString isUpToDateWithArgs;
    [SerializeField] LocalizedString localizedStringSteeringWheel;
    [SerializeField] LocalizedString localizedStringVersion;

    [SerializeField] private LocalizedString UserDialogWheelLegacyTitle;
    [SerializeField] private LocalizedString UserDialogWheelLegacyText;
    [SerializeField] ToggleButtonHandler wheelButtonModeToggle;

    /// <summary>
    /// Run in registration order each time SetRenroTorSportsSteeringWheel adopts a wheel, after the
    /// Added notification has been sent.
    /// </summary>
    List<Action> newSteeringWheelActions = new List<Action>();

    /// <summary>
    /// Run by OnPanelEnable after the sub-panels have loaded saved settings, while readyToSave is
    /// still false.
    /// </summary>
    List<Action> OnPanelEnableActions = new List<Action>();
    List<Action> OnPanelDisableActions = new List<Action>();

    /// <summary>
    /// Invoked from Update with the latest _hioDevice, so callbacks run in the frame loop rather
    /// than inside the device event.
    /// </summary>
    List<Action<HIO_Device>> onHIODeviceInputChangedActions = new List<Action<HIO_Device>>();

    float brightnessLow = 0.3f;
    float brightnessHigh = 1.0f;

    [SerializeField]
    List<Color> Pitlimiter1Pattern;

    [SerializeField]
    List<Color> Pitlimiter2Pattern;

    /// <summary>
    /// Static copies filled in OnAfterDeserialize, so the static GetPitLimiterDefaultColor can read
    /// the inspector patterns without an instance.
    /// </summary>
    static List<Color> _pitlimiter1Pattern;
    static List<Color> _pitlimiter2Pattern;

    /// <summary>
    /// Set by OnDeviceChangedEvent and consumed by the next Update, which does the actual wheel
    /// lookup.
    /// </summary>
    bool wheelChangeDetected = false;

    HIO_Device _hioDevice;

    [SerializeField]
    List<WarningUIObject<WheelErrorCodes>> warningErrorCodes;

    [SerializeField]
    GameObject infoBoxWarningArea;

    [SerializeField]
    UIbuttonGroupHandlerButtonSetup<ButtonWrapper, SteeringWheelContextButtons> contextMenuSetup;

    [SerializeField]
    ContextMenuWrapper contextMenuBoxPrefab;

    List<WheelErrorCodes> _errorCodes = new List<WheelErrorCodes>();

    bool errorCodesAdded = false;

    private List<SubPanelMediatorBase> subPanelMediators = new List<SubPanelMediatorBase>();

    /// <summary>
    /// True during SaveRoutine and during profile application. It makes StartSaveRoutine ignore
    /// requests and makes GetStatusEveryFrame skip polling.
    /// </summary>
    bool saveRoutineRunning = false;

    Coroutine statusUpdateRoutine;

    /// <summary>
    /// Prevents a second polling coroutine from starting. OnPanelDisable resets it by hand because
    /// a stopped coroutine never reaches its own reset.
    /// </summary>
    bool statusUpdateRoutineRunning = false;
    bool stopStatusUpdateRoutine = false;

    /// <summary>
    /// Kept false while settings are loaded into the UI, so setting changes made during loading do
    /// not start a save.
    /// </summary>
    bool readyToSave = false;

    bool hioDeviceInputChanged;

    bool wheelUiActive;
    public bool SaveRoutineRunning => saveRoutineRunning;
    /// <summary>
    /// Reads through Instance, so it requires the singleton to exist.
    /// </summary>
    public static bool WheelUiActive => Instance.wheelUiActive;
    System.Action destroyContextMenuAction = null;

    const string deviceNameArg = "steering wheel";

    /// <summary>
    /// Entries of the info context menu; only the firmware status entry's text and interactable
    /// state are changed here.
    /// </summary>
    private enum SteeringWheelContextButtons
    {
        SteeringWheelContextImport,
        SteeringWheelContextExport,
        SteeringWheelContextFirmwareStatus,
    }

    #region Component_Functions

    /// <summary>
    /// Subscribes to device changes before the first wheel lookup, then registers the context menu
    /// and dropdown handlers on the UI bus.
    /// </summary>
    private void Awake()
    {
        SingletonInstanceCheck(false);
        readyToSave = false;
        GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
        SetRenroTorSportsSteeringWheel();
        SubscribeToButtonModeToggleActions();

        if (!Application.isEditor && !Debug.isDebugBuild)
        { testMode = false; }
        

        UIBus.SubscribeToUserInteraction(SetupInfoBox, UIIdentifier.SteeringWheelExtraMenuContextMenu, UIHandlerInteraction.All, UIHandlerType.All);

        UIBus.SubscribeToUserInteractionWithValue<int>(DropdownClicked, UIIdentifier.SteeringWheelExtraMenuDropdownMenuItem, UIHandlerInteraction.All, UIHandlerType.All);
    }

    /// <summary>
    /// The sub-mediators are initialised before they join subPanelMediators. The SteeringWheelMenu
    /// bool state then drives OnPanelEnable when true and OnPanelDisable when false.
    /// </summary>
    void Start()
    {
        mediatorButtonConfiguration.Init();
        mediatorShiftLights.Init();

        SteeringWheelProfileManager.profileAddedEvent += OnProfileAddedEvent;

        SettingsManager.RaceHubSettingChangedEvent += OnSettingsChanged;

        subPanelMediators.Add(mediatorButtonConfiguration);
        subPanelMediators.Add(mediatorShiftLights);

        UIBus.SubscribeToDataStateChange(new(UIIdentifier.SteeringWheelMenu), state => { if (state.GetState<bool>()) { OnPanelEnable(); } else { OnPanelDisable(); } });
    }

    void Update()
    {
        if (wheelChangeDetected)
        {
            wheelChangeDetected = false;
            SetRenroTorSportsSteeringWheel();
            // A wheel change means the UI now reflects the device, so saving is allowed again.
            readyToSave = true;
        }

        if (hioDeviceInputChanged)
        {
            hioDeviceInputChanged = false;

            foreach (var action in onHIODeviceInputChangedActions)
            {
                action.Invoke(_hioDevice);
            }
        }

        // In test mode this runs every frame. Otherwise it runs once per batch of error codes and
        // then clears the flag.
        if(errorCodesAdded || testMode)
        {
            CheckAndUpdateWarningState();
            errorCodesAdded = false;
        }
    }

    void FixedUpdate()
    {

    }

    /// <summary>
    /// Unity may call OnGUI several times per frame, and the button configuration refreshes on each
    /// call while a wheel is present.
    /// </summary>
    void OnGUI()
    {
        if (renroTorSteeringWheel != null)
            mediatorButtonConfiguration.OnRefresh();
    }
    #endregion

    #region Flag light functions
    public void OnBeforeSerialize()
    {

    }

    /// <summary>
    /// Copies the serialized lists into the statics; with several deserialized instances, the last
    /// one copied wins.
    /// </summary>
    public void OnAfterDeserialize()
    {
        _pitlimiter1Pattern = Pitlimiter1Pattern;
        _pitlimiter2Pattern = Pitlimiter2Pattern;
    }

    #endregion

    /// <summary>
    /// Clears the stop flag first so an already-running loop keeps going. A new coroutine starts
    /// only when none is running.
    /// </summary>
    public static void GetStatusEveryFrameCoroutine()
    {
        SetStopStatusUpdateState(false);
        if (!Instance.statusUpdateRoutineRunning)
            Instance.statusUpdateRoutine = Instance.StartCoroutine(Instance.GetStatusEveryFrame());
    }

    public static void SetStopStatusUpdateState(bool status)
    {
        Instance.stopStatusUpdateRoutine = status;
    }

    /// <summary>
    /// The order matters: readyToSave goes false, sub-panels load saved settings, registered enable
    /// actions run, then saving is re-enabled.
    /// </summary>
    public void OnPanelEnable()
    {
        if (renroTorSteeringWheel == null) { return; }

        readyToSave = false;
        wheelUiActive = true;

        GetSavedSettings();

        ActionUtil.RunActionList(OnPanelEnableActions); //runs all the stuff that has been added from the subPanels, with action

        readyToSave = true;
    }

    /// <summary>
    /// wheelUiActive is cleared before the null check, so it is accurate even with no wheel. this
    /// != null uses Unity's destroyed-object check before StopCoroutine.
    /// </summary>
    public void OnPanelDisable()
    {
        wheelUiActive = false;

        if (renroTorSteeringWheel == null) { return; }

        ActionUtil.RunActionList(OnPanelDisableActions);

        if (statusUpdateRoutine != null && this != null)
        {
            StopCoroutine(statusUpdateRoutine);
            statusUpdateRoutineRunning = false;
        }

    }

    /// <summary>
    /// Forwards to every registered sub-mediator whose subPanel equals the argument, so more than
    /// one may receive the call.
    /// </summary>
    public void OnSubPanelEnable(GameObject subPanel)
    {
        foreach (var wheelMediator in subPanelMediators)
        {
            if (wheelMediator.subPanel.Equals(subPanel))
            {
                wheelMediator.OnSubPanelEnable();
            }
        }
    }

    public void OnSubPanelDisable(GameObject subPanel)
    {
        foreach (var wheelMediator in subPanelMediators)
        {
            if (wheelMediator.subPanel.Equals(subPanel))
            {
                wheelMediator.OnSubPanelDisable();
            }
        }
    }

    void OnProfileAddedEvent(object sender, RenroTorSteeringWheelProfileXML e)
    {
        if (renroTorSteeringWheel == null) { return; }

        // Applying runs as a coroutine because it waits for profileIsApplying to be cleared.
        StartCoroutine(ApplyProfileToCurrentSteeringWheel(e));
    }

    /// <summary>
    /// Only steering wheel device types set the flag; the work is deferred to Update.
    /// </summary>
    void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs e)
    {
        if (e.deviceIdentifier.DeviceType == SimDeviceType.SteeringWheel)
        {
            wheelChangeDetected = true;
        }
    }

    void OnSettingsChanged(object sender, RaceHubSettingChangedEventArgs args)
    {
    }

    void SetupInfoBox()
    {
        // Refreshed first so the firmware entry shows the current version when the menu is built.
        // The returned action is kept for CloseContextMenu.
        SetFirmwareUpdateButtonState();
        destroyContextMenuAction = UIDevUtil.SetupContextMenu(contextMenuBoxPrefab, "Steering Wheel Info", contextMenuSetup);
    }

    void CloseContextMenu()
    {
        // Expects SetupInfoBox to have run, since destroyContextMenuAction starts null.
        destroyContextMenuAction();
    }



    void GetSavedSettings() 
    {
        foreach (var subPanelMediator in subPanelMediators)
        {
            subPanelMediator.GetSavedSettings();
        }
    }

    #region Packet Processing

    /// <summary>
    /// Replaces the stored list reference rather than appending, and leaves processing to Update.
    /// </summary>
    void OnErrorCodesAddedEvent(object obj, List<WheelErrorCodes> errorCodes)
    {
        _errorCodes = errorCodes;
        errorCodesAdded = true;
    }

    public void CheckAndUpdateWarningState()
    {
    }

    #endregion

    #region Steering Wheel Functions

    /// <summary>
    /// Keeps the current wheel if it is still listed. Otherwise it releases the current wheel and
    /// adopts the first listed one. Trace: current A unplugged with B connected gives a list of
    /// [B], so containsWheel is false, A is unsubscribed and set to null, and B is adopted. With no
    /// current wheel, Contains(null) is false, so UnsubscribeFromAndRemoveDevice returns at once
    /// and index 0 is adopted.
    /// </summary>
    void SetRenroTorSportsSteeringWheel()
    {

        var steeringWheelDevices = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();

        bool containsWheel = steeringWheelDevices.Contains(renroTorSteeringWheel);

        // The current is no longer exist
        if (steeringWheelDevices.Count == 0 && renroTorSteeringWheel != null || !containsWheel)
        {
            UnsubscribeFromAndRemoveDevice();
            renroTorSteeringWheel = null;
        }

        // No new device detected
        if (steeringWheelDevices.Count == 0 || containsWheel) { return; }

        renroTorSteeringWheel = steeringWheelDevices[0];

        // A wheel with missing or unsupported firmware is dropped before any subscription, so no
        // Added notification or new-wheel actions run for it.
        if (renroTorSteeringWheel.FirmwareVersion == null
            || renroTorSteeringWheel.FirmwareVersion.UpdateState == UpdateState.UnsupportedTooNew
            || renroTorSteeringWheel.FirmwareVersion.UpdateState == UpdateState.UnsupportedTooOld)
        {
            renroTorSteeringWheel = null;
            return;
        }

        // Register to input change
        renroTorSteeringWheel.HioDeviceInputChangedEvent += OnHioDeviceInputChanged;
        renroTorSteeringWheel.ErrorCodesAddedEvent += OnErrorCodesAddedEvent;

        // Seeded from the device so GetHioDevice has a value before the first input event.
        _hioDevice = renroTorSteeringWheel.HIODevice;

        panelMenuText.text = renroTorSteeringWheel.GetDeviceUiName();
        UIBus.PublishControlValue(UIIdentifier.SteeringWheelMenuTitle, renroTorSteeringWheel.GetDeviceUiName());

        SetFirmwareUpdateButtonState();

        // The toggle mirrors the descriptor: OneGamepad shows off and ThreeGamepads shows on. Any
        // other type leaves the toggle as it was.
        if (renroTorSteeringWheel.HidDescriptorType == SteeringWheelDescriptorType.OneGamepad)
        {
            wheelButtonModeToggle.SetButtonState(false, true);
        }
        else if (renroTorSteeringWheel.HidDescriptorType == SteeringWheelDescriptorType.ThreeGamepads)
        {
            wheelButtonModeToggle.SetButtonState(true, true);
        }

        GlobalDeviceManager.OnMediatorDeviceChangedEvent(renroTorSteeringWheel, DeviceChangedEventType.Added);

        ActionUtil.RunActionList(newSteeringWheelActions);

        if (renroTorSteeringWheel == null)
        {
            ErrorInformer.AddErrorMessage("No RenroTor Steering Wheel found. Steering Wheel UI will not work properly");
            return;
        }

    }

    /// <summary>
    /// Static forwarder into the button configuration sub-mediator; requires the singleton.
    /// </summary>
    public static void SetButtonBrightness(float value)
    {
        Instance.mediatorButtonConfiguration.SetSliderBrightness(value);
    }

    public static void SetShiftLightBrightness(float value)
    {
        Instance.mediatorShiftLights.SetSliderBrightness(value);
    }

    //calculates and return the value between range lower bound and upper bound
    public float CalculateBrightness(float sliderValue)
    {
        // With the fields as set, the bounds passed are 0.3 and 1.0.
        return NormalizationUtil.GetRawValue(sliderValue, brightnessLow, brightnessHigh);
    }

    #endregion

    #region Update Steering Wheel Firmware

    /// <summary>
    /// The firmware entry becomes an enabled "update" button when the firmware or bootloader is
    /// OutDated, and always in debug builds. Otherwise it only shows the version and is disabled.
    /// Nothing changes when there is no wheel or no firmware version.
    /// </summary>
    void SetFirmwareUpdateButtonState()
    {
        if (renroTorSteeringWheel?.FirmwareVersion != null)
        {
            if (renroTorSteeringWheel.FirmwareVersion.UpdateState == UpdateState.OutDated || renroTorSteeringWheel.BootloaderVersion.UpdateState == UpdateState.OutDated || Debug.isDebugBuild)
            {
                contextMenuSetup.SetLocalisedString(SteeringWheelContextButtons.SteeringWheelContextFirmwareStatus, updateWithArgs);
                contextMenuSetup.SetButtonTextArgument(SteeringWheelContextButtons.SteeringWheelContextFirmwareStatus, localizedStringSteeringWheel.GetLocalizedString(), 0);
                contextMenuSetup.SetButtonTextWithIndex(SteeringWheelContextButtons.SteeringWheelContextFirmwareStatus, 1, (localizedStringVersion.GetLocalizedString() + renroTorSteeringWheel.FirmwareVersion.PresentableString));
                contextMenuSetup.SetButtonIntactableState(SteeringWheelContextButtons.SteeringWheelContextFirmwareStatus, true);
                return;
            }

            contextMenuSetup.SetButtonTextArgument(SteeringWheelContextButtons.SteeringWheelContextFirmwareStatus, localizedStringSteeringWheel.GetLocalizedString(), 0);
            contextMenuSetup.SetButtonTextWithIndex(SteeringWheelContextButtons.SteeringWheelContextFirmwareStatus, 1, (localizedStringVersion.GetLocalizedString() + renroTorSteeringWheel.FirmwareVersion.PresentableString));
            contextMenuSetup.SetButtonIntactableState(SteeringWheelContextButtons.SteeringWheelContextFirmwareStatus, false);
        }
    }

    #endregion

    #region Subscribe and UnSubscribe from functions
    /// <summary>
    /// Detaches both event handlers from the wheel, then reports it as Removed to
    /// GlobalDeviceManager.
    /// </summary>
    void UnsubscribeFromAndRemoveDevice()
    {
        if (renroTorSteeringWheel == null) { return; }

        // Unsubscribe from function to prevent exceptions
        renroTorSteeringWheel.HioDeviceInputChangedEvent -= OnHioDeviceInputChanged;
        renroTorSteeringWheel.ErrorCodesAddedEvent -= OnErrorCodesAddedEvent;

        GlobalDeviceManager.OnMediatorDeviceChangedEvent(renroTorSteeringWheel, DeviceChangedEventType.Removed);
    }

    /// <summary>
    /// Only stores the latest device state and raises a flag; callbacks run later in Update.
    /// </summary>
    void OnHioDeviceInputChanged(object sender, HIO_Device e)
    {
        _hioDevice = e;
        hioDeviceInputChanged = true;
    }
    #endregion

    public static RenroTorSteeringWheel GetCurrentRenroTorSteeringWheel()
    {
        return Instance.renroTorSteeringWheel;
    }

    public HIO_Device GetHioDevice()
    {
        return _hioDevice;
    }

    /// <summary>
    /// Black or clear colours keep their RGB and only get alpha set to sliderValue. Other colours
    /// keep hue and saturation, and their HSV value is scaled by sliderValue before
    /// NormalizationUtil maps it against brightnessMinFactor and 1. For example, pure red with
    /// slider 0.5 passes v = 0.5 into GetRawValue. Alpha always ends up as sliderValue.
    /// </summary>
    public static Color ApplyBrightnessFactorToColor(Color color, float sliderValue, float brightnessMinFactor)
    {
        if (color == Color.clear || (color.r == 0) && (color.g == 0) && (color.b == 0))
        {
            color.a = sliderValue;
            return color;
        }

        Color.RGBToHSV(color, out float h, out float s, out float v);
        v = NormalizationUtil.GetRawValue(v * sliderValue, brightnessMinFactor, 1f);
        Color finalColor = Color.HSVToRGB(h, s, v);
        finalColor.a = sliderValue;
        return finalColor;
    }

    #region Update Methods
    void UpdateFirmwareOnCurrentSteeringWheel()
    {
        UpdateFirmwareOnSteeringWheel(renroTorSteeringWheel);
    }

    /// <summary>
    /// A null wheel is ignored; the firmware update itself is handed to SoftwareUpdateManager.
    /// </summary>
    void UpdateFirmwareOnSteeringWheel(RenroTorSteeringWheel steeringWheel)
    {
        if (steeringWheel == null) { return; }

        SoftwareUpdateManager.UpdateDeviceFirmware(steeringWheel);
    }
    #endregion

    #region Action Functions

    public void AddNewSteeringWheelAction(Action action)
    {
        newSteeringWheelActions.Add(action);
    }

    public void AddPanelEnableAction(Action action)
    {
        OnPanelEnableActions.Add(action);
    }

    public void AddPanelDisableAction(Action action)
    {
        OnPanelDisableActions.Add(action);
    }

    public void AddHIODeviceInputChangedAction(Action<HIO_Device> action)
    {
        onHIODeviceInputChangedActions.Add(action);
    }

    /// <summary>
    /// Remove deletes only the first matching delegate, so an action added twice needs two
    /// removals.
    /// </summary>
    public void RemoveHIODeviceInputChangedAction(Action<HIO_Device> action)
    {
        if (onHIODeviceInputChangedActions.Contains(action))
            onHIODeviceInputChangedActions.Remove(action);
    }

    #endregion

    #region Import and Export in XML files

    // Is used from the inspector
    public void ImportSettings()
    {
        // The import runs only if the user accepts the warning dialog. The Instance fields are
        // used even though this is an instance method.
        DialogBoxHandler.SpawnUserAskDialog(Instance.fileBrowserImportTitleText.GetLocalizedString(),
                                        Instance.userDialogAskWarningText.GetLocalizedString(),
                                        () => {
                                            XMLImportExportService.ImportXML(SimDeviceType.SteeringWheel, XmlImportExportType.Profile);
                                        }, 
                                        Instance.userDialogAskAcceptText, 
                                        Instance.userDialogAskCancelText);
    }

    public void ExportCurrentSettings()
    {
        if (renroTorSteeringWheel == null) { return; }

        // Builds a profile XML snapshot from the current wheel; without a wheel nothing is
        // exported.
        XMLImportExportService.ExportXml(new RenroTorSteeringWheelProfileXML(renroTorSteeringWheel), SimDeviceType.SteeringWheel, true);
    }

    #endregion

    #region Event Functions

    /// <summary>
    /// Requests are dropped, not queued, while a save or profile application runs or before
    /// readyToSave is set.
    /// </summary>
    public void StartSaveRoutine(Guid profileGuid)
    {
        if (saveRoutineRunning || !readyToSave) { return; }

        StartCoroutine(SaveRoutine(profileGuid));
    }

    #region Coroutine
    /// <summary>
    /// After half a second, a no-op command is queued whose callback sets dummy. The wait ends when
    /// that callback has run or the communication service is gone. Settings are then stored into
    /// the wheel's default profile GUID, not profileGuid.
    /// </summary>
    IEnumerator SaveRoutine(Guid profileGuid)
    {
        if (renroTorSteeringWheel == null) { yield break; }

        saveRoutineRunning = true;

        yield return new WaitForSeconds(.5f);
        bool dummy = false;

        //  Used for safety that all settings are in the firmware ready to be saved
        renroTorSteeringWheel?.CommunicationService?.AddDummyCommandToQueue(() =>
        {
            dummy = true;
        });
        yield return new WaitUntil(() => dummy || renroTorSteeringWheel?.CommunicationService == null);

        // If the wheel or its service disappeared before the callback ran, nothing is saved, but
        // the running flag is still cleared.
        if (renroTorSteeringWheel == null || !dummy) { saveRoutineRunning = false; yield break; }

        SteeringWheelProfileManager.SetSettingsToProfileAndSave(SteeringWheelProfileManager.GetGuidForDefaultProfile(renroTorSteeringWheel), renroTorSteeringWheel);

        saveRoutineRunning = false;
    }

    /// <summary>
    /// Sends one status request per frame while the wheel is connected and not of the Initium
    /// device class. It keeps looping without polling while a save runs or the app is unfocused,
    /// and leaves the loop on the stop flag.
    /// </summary>
    IEnumerator GetStatusEveryFrame()
    {
        if (renroTorSteeringWheel == null) { yield break; }
        statusUpdateRoutineRunning = true;

        while (renroTorSteeringWheel != null && renroTorSteeringWheel.connected && renroTorSteeringWheel.GetDeviceIdentifier().DeviceClass != SimDeviceClass.Initium)
        {
            if (stopStatusUpdateRoutine) { break; }

            if(saveRoutineRunning || !Application.isFocused)
            {
                yield return new WaitForEndOfFrame();
            }
            else
            { 
                renroTorSteeringWheel.CommunicationService.GetStatusPacketWithAction(); 
                yield return new WaitForEndOfFrame(); 
            }
        }
        statusUpdateRoutineRunning = false;
    }

    /// <summary>
    /// Marks a save as running so polling pauses and no save starts mid-apply. Once
    /// profileIsApplying is cleared, it renders one frame, reloads the UI through OnPanelEnable,
    /// and then requests a save for the wheel's current profile.
    /// </summary>
    IEnumerator ApplyProfileToCurrentSteeringWheel(RenroTorSteeringWheelProfileXML profileXML)
    {
        if (renroTorSteeringWheel == null) { yield break; }

        saveRoutineRunning = true;
        profileIsApplying = true;

        renroTorSteeringWheel.ApplyProfile(profileXML, true);
        yield return new WaitUntil(() => !profileIsApplying);

        saveRoutineRunning = false;
        RTT3DCameraUtil.instance.HandleRender1Frame();
        OnPanelEnable();
        StartSaveRoutine(renroTorSteeringWheel.currentProfileGuid);
    }
    #endregion

    #region Toggle Button Functions
    /// <summary>
    /// A click first reverts the toggle to its previous state, then asks for confirmation. Only on
    /// accept is the new descriptor type sent and the toggle set to the requested state, so a
    /// cancel leaves the old state showing.
    /// </summary>
    void SubscribeToButtonModeToggleActions()
    {
        wheelButtonModeToggle.AddToToggleButtonDelegate((state) => { 
            wheelButtonModeToggle.SetButtonState(!state, true); 
            DialogBoxHandler.SpawnUserAskDialog(UserDialogWheelLegacyTitle,
                                                UserDialogWheelLegacyText,
                                                    userDialogAskAcceptText,
                                                    userDialogAskCancelText,
                                                    () =>
                                                    {
                                                        if (state)
                                                        {
                                                            OnSetHidDescType(SteeringWheelDescriptorType.ThreeGamepads);
                                                        }
                                                        else
                                                        {
                                                            OnSetHidDescType(SteeringWheelDescriptorType.OneGamepad);
                                                        }
                                                        wheelButtonModeToggle.SetButtonState(state, true);
                                                    });
        });
    }

    public void OnSetHidDescType(SteeringWheelDescriptorType type)
    {
        // Does nothing when no wheel is adopted.
        renroTorSteeringWheel?.CommunicationService.SetHidDescriptorTypeWithAction(type);
    }
    #endregion

    #endregion
    #region Get Methods for flag lights and shiftlights

    /// <summary>
    /// Returns black for both patterns until the statics are filled. An out-of-range index falls
    /// back to entry 0, so with three entries, index 5 returns the first colours. The second
    /// pattern is read at the same index as the first.
    /// </summary>
    public static (Color pattern1, Color pattern2) GetPitLimiterDefaultColor(int index)
    {
        if (_pitlimiter1Pattern == null) { return (Color.black, Color.black); }

        if (index < 0 || index >= _pitlimiter1Pattern.Count) { return (_pitlimiter1Pattern[0], _pitlimiter2Pattern[0]); }

        return (_pitlimiter1Pattern[index], _pitlimiter2Pattern[index]);
    }

    /// <summary>
    /// Static accessor that requires the singleton to exist.
    /// </summary>
    public static MediatorSteeringWheelShiftLights GetShiftLightsMediator()
    {
        return Instance.mediatorShiftLights;
    }

    #endregion
}
