/*
 * Acts as the single coordinator between the first connected pedal device and the pedal menu UI.
 * Start launches GetActivePedal, which polls the device manager for up to a timeout, adopts the
 * first pedal in the list, subscribes to its events and starts the input-polling and clutch-check
 * coroutines. Device events only set fields or fill a queue, and Update later passes them to the
 * registered action lists. Sub-panel mediators get enable, disable and saved-settings calls
 * through this class. A save request writes the profile at once and starts a timed coroutine that
 * sends the save command to the device once a countdown runs out.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using AwesomeCharts;
using DebugScripts;
using MenuHandling.DialogBoxes;
using Mediators;
using Mediators.Pedals;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using RenroTorPedalClass = Race_Hub_Scripts.MelteNo.SimDeviceClass;
using RenroTorPedalManufacturer = Race_Hub_Scripts.MelteNo.SimDeviceManufacturer;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using ServicesAndManagers.ProfileManagers;
using Optimization;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;
using UI.ProductGraphics;

public partial class MediatorPedalsMaster : SingletonMonoBehaviour<MediatorPedalsMaster>, IMasterMediator
{
  /// <summary>
  /// Keys for the entries of contextMenuSetup, so that the firmware entry can be relabelled and
  /// enabled or disabled on its own.
  /// </summary>
  private enum PedalContextButtons
  {
    PedalContextImport,
    PedalContextExport,
    PedalContextFirmwareStatus
  }

  [SerializeField]
  private MediatorPedalMaps mediatorPedalMaps;

  [SerializeField]
  private MediatorPedalsCalibration mediatorPedalsCalibration;

  [SerializeField]
  private MediatorShowroom mediatorShowroom;

  [SerializeField]
  private LocalizedString fileBrowserImportTitleText;

  [SerializeField]
  private LocalizedString userDialogAskCancelText;

  [SerializeField]
  private LocalizedString userDialogAskAcceptText;

  [SerializeField]
  private LocalizedString userDialogAskWarningText;

  [SerializeField]
  private Text pedalTitle;

  [SerializeField]
  private ModelHandlerPedals PedalsModel;

  /// <summary>
  /// Seconds that GetActivePedal keeps polling for a pedal before it gives up without adopting one.
  /// </summary>
  private float getActivePedalTimeout = 5f;

  /// <summary>
  /// Stops two GetActivePedal runs from overlapping. It is cleared both on success and on timeout,
  /// so a later device change can try again.
  /// </summary>
  private bool alreadyGettingPedal;

  /// <summary>
  /// Run after every successful pedal acquisition, in the order they were added.
  /// </summary>
  private List<Action> newPedalsActions = new();

  private List<Action> onPanelEnableActions = new();

  private List<Action> onPanelDisableActions = new();

  private List<Action<PedalInputHolder[]>> _onInputHolderChangedActions = new();

  private List<Action<DevicePropertyEventArgs>> _onDeviceArgsChangedActions = new();

  /// <summary>
  /// Set by OnDeviceChangedEvent and consumed in Update, so acquisition restarts from the main loop
  /// rather than inside the event handler.
  /// </summary>
  private bool deviceChanged;

  /// <summary>
  /// Replaced wholesale by each analog-input event. Until the first one arrives it holds three null
  /// entries.
  /// </summary>
  private PedalInputHolder[] lastPedalInput = new PedalInputHolder[3];

  /// <summary>
  /// Holds every non-analog property event so that none is lost between frames. Update drains it in
  /// arrival order.
  /// </summary>
  private ConcurrentQueue<DevicePropertyEventArgs> lastDeviceEventArgs = new();

  /// <summary>
  /// True after a pedal is adopted. Any pedal device change resets it to false until acquisition
  /// succeeds again.
  /// </summary>
  public static bool pedalFound;
  public static RenroTorPedal CurrentPedal { get; private set; }

  [SerializeField]
  private float saveDelayDefaultSeconds = 60f;

  [SerializeField]
  private float autoCalPollIntervalSeconds = 1f;

  /// <summary>
  /// Remaining countdown before the device save. CO_SaveWithDelay lowers it while each new save
  /// request overwrites it, so later requests move the save further out.
  /// </summary>
  public float saveDelay = 1f;

  /// <summary>
  /// Set by OnPanelEnable and OnPanelDisable. GetPedalInput only polls the device while this is
  /// true.
  /// </summary>
  public static bool PedalUiActive { get; private set; }

  public static bool IsSaving { get; private set; }

  /// <summary>
  /// Set to true before a profile is applied. ApplyProfileToCurrentPedals then waits for other code
  /// to set it back to false.
  /// </summary>
  public static bool profileIsApplying { get; set; }

  private bool clutchConnectionCheckRunning;

  private List<SubPanelMediatorBase> subPanelMediators = new List<SubPanelMediatorBase>();
  private readonly WaitForEndOfFrame _waitForEndOfFrame = new WaitForEndOfFrame();
  /// <summary>
  /// Five ABS flags. Only index 0 is written here, from game data, and SetAbsState treats ABS as
  /// active when any of the five entries is true.
  /// </summary>
  private readonly List<bool> _gameAbsStates = ListUtil.CreatePopulatedList<bool>(5);
  private readonly WaitForSeconds _waitForSeconds = new WaitForSeconds(1f);

  /// <summary>
  /// Default means no hardware id has been chosen yet. It is reset on every pedal device change and
  /// filled again in GetActivePedal.
  /// </summary>
  public static RenroTorPedalHardwareId currentPedalsOverride = RenroTorPedalHardwareId.Default;

  /// <summary>
  /// Kept so that a new acquisition can stop the previous input loop before starting another.
  /// </summary>
  private Coroutine coroutinePedalInput;

  private Coroutine coroutinePedalClutchDetection;

  private bool pedalInputUpdated;

  private bool pedalEventArgsUpdated;

  private void Start()
  {
    // Unity runs a coroutine synchronously up to its first yield. If a pedal is already listed,
    // the whole acquisition, including newPedalsActions, therefore finishes here before the
    // sub-panel mediators below are added and initialised.
    StartCoroutine(GetActivePedal());
    GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
    PedalProfileManager.profileAddedEvent += OnProfileAddedEvent;

    subPanelMediators.Add(mediatorPedalsCalibration);
    subPanelMediators.Add(mediatorPedalMaps);
    subPanelMediators.Add(mediatorShowroom);
    foreach (SubPanelMediatorBase subPanelMediator in subPanelMediators)
    {
      subPanelMediator.Init();
    }

    // Show/Hide Pedal Showroom Button
    AddPanelEnableAction(UpdateShowroomState);

    // UI Updates
    AddInputHolderChangedAction(UpdatePedalTitle);

    // UIBusStuff 
    UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.PedalMenu), (state =>
    {
      // The pedal menu's visibility state maps directly onto the panel enable and disable paths.
      if (state.GetState<bool>())
      {
        OnPanelEnable();
      }
      else
      {
        OnPanelDisable();
      }
    }));

    // A change to the mechanical overrides can add or remove the " +" marker, so the title is
    // rebuilt.
    AddDeviceArgsChangedAction((args =>
    {
      if (args.property == DevicePropertyEventType.DeviceOverrides)
      {
        SetPedalTitle();
      }
    }));
    
    UIBus.SubscribeToUserInteraction(SetupInfoBox, UIIdentifier.PedalMenuExtrasTopPanelContextMenu, UIHandlerInteraction.All);
    UIBus.SubscribeToUserInteractionWithValue<int>(DropdownClicked, UIIdentifier.PedalMenuExtrasTopDropdownMenuItem);
  }

  private void Update()
  {
    // A pending device change restarts acquisition. If a run is still active, its guard makes the
    // new run return at once.
    if (deviceChanged)
    {
      OnDeviceChanged();
    }

    if (CurrentPedal != null)
    {
      // Only the latest reading reaches listeners. Readings that arrive between two frames
      // overwrite each other.
      if (pedalInputUpdated)
      {
        pedalInputUpdated = false;
        ActionUtil.RunActionListWithArguments(_onInputHolderChangedActions, lastPedalInput);
      }

      // ABS is checked every frame while a pedal is held, and a command is sent only when the
      // state differs.
      SetAbsState();
    }

    if (pedalEventArgsUpdated)
    {
      pedalEventArgsUpdated = false;

      // Clutch connection events also refresh the product graphic before the listeners see the
      // event.
      while (lastDeviceEventArgs.TryDequeue(out var args))
      {
        if (args.property == DevicePropertyEventType.ClutchConnection)
        {
          PanelProductGraphicsHandler.ActivateCurrentDevice(SimDeviceType.Pedal);
        }
        ActionUtil.RunActionListWithArguments(_onDeviceArgsChangedActions, args);
      }

      lastDeviceEventArgs.Clear();
    }
  }

  private void UpdatePedalTitle(PedalInputHolder[] devicePropertyEventArgs)
  {
  }

  private void SetPedalTitle()
  {
    // The title is the device's UI name, with " +" appended when overrides exist, so a name "N"
    // becomes "N +". It is written both to the Text field and to the UI bus.
    if (CurrentPedal != null)
    {
      var title = CurrentPedal.GetDeviceUiName();

      if (CurrentPedal.MechOverridesContainer.PedalHasOverrides())
      {
        title += " +";
      }

      pedalTitle.text = title;
      UIBus.PublishControlValue(UIIdentifier.PedalMenuTitle, title);
    }
  }

  public void OnPanelEnable()
  {
    // The flag is set before the null check, so input polling can start as soon as a pedal appears
    // while the menu is open.
    PedalUiActive = true;

    if (CurrentPedal == null) return;

    // Saved settings are reloaded into every sub-panel before the title and the registered enable
    // actions run.
    GetSavedSettings();

    SetPedalTitle();

    ActionUtil.RunActionList(onPanelEnableActions);
  }

  public void OnPanelDisable()
  {
    PedalUiActive = false;

    if (CurrentPedal == null) return;

    ActionUtil.RunActionList(onPanelDisableActions);
  }

  public void OnSubPanelEnable(GameObject subPanel)
  {
    // Sub-panels are matched by their GameObject, and every mediator whose panel matches is
    // notified.
    foreach (SubPanelMediatorBase subPanelMediator in subPanelMediators)
    {
      if (subPanelMediator.subPanel.Equals(subPanel))
      {
        subPanelMediator.OnSubPanelEnable();
      }
    }
  }

  public void OnSubPanelDisable(GameObject subPanel)
  {
    foreach (SubPanelMediatorBase subPanelMediator in subPanelMediators)
    {
      if (subPanelMediator.subPanel.Equals(subPanel))
      {
        subPanelMediator.OnSubPanelDisable();
      }
    }
  }

  // The showroom is only enabled for supported pedal layouts without a changed brake variant
  private void UpdateShowroomState()
  {
    if (CurrentPedal == null) return;

    var identifier = CurrentPedal.GetPedalIdentifier();
    var mechLayout = CurrentPedal.ActualMechLayout;

    // The showroom feature is enabled only when all four conditions hold together. Any single
    // mismatch disables it.
    if (identifier.DeviceClass == RenroTorPedalClass.Classic
        && identifier.DeviceManufacturer == RenroTorPedalManufacturer.RenroTorOfficial
        && !identifier.IsSingles
        && mechLayout.BrakeVariant == 0)
    {
      FeatureManagementService.SetFeatureEnabled(RaceHubFeatureType.DevicePedalsShowroom);
    }
    else
    {
      FeatureManagementService.SetFeatureDisabled(RaceHubFeatureType.DevicePedalsShowroom);
    }
  }

  [SerializeField]
  private TextMeshProUGUI infoMenuFirmwareVersionText;
  [SerializeField]
  private TextMeshProUGUI infoMenuFirmwareVersionTitleText;
  [SerializeField]
  private Button infoMenuFirmwareVersionButton;

  [SerializeField]
  private LocalizedString localizedStringPedals;
  [SerializeField]
  private LocalizedString localizedStringVersion;
  
  [SerializeField] private UIbuttonGroupHandlerButtonSetup<ButtonWrapper, PedalContextButtons>
    contextMenuSetup;
  [SerializeField] private ContextMenuWrapper contextMenuBoxPrefab;
  [SerializeField]
  private LocalizedString updateWithArgs;
  [SerializeField]
  private LocalizedString areUpToDateWithArgs;

  private void SetupInfoBox()
  {

    // The firmware entry is refreshed before the menu is built, so the menu shows the current
    // update state.
    SetFirmwareUpdateButtonState();

    // The returned delegate removes the menu again. CloseContextMenu relies on this call having
    // stored it.
    destroyContextMenuAction = UIDevUtil.SetupContextMenu(contextMenuBoxPrefab, "Pedal Info", contextMenuSetup);
  }

  public Coroutine saveCoroutine;

  private Action destroyContextMenuAction;
  
  private void CloseContextMenu()
  {
    destroyContextMenuAction();
  }
  

  private void OnProfileAddedEvent(object sender, RenroTorPedalProfileXML e)
  {
    if (CurrentPedal == null) return;

    // A profile added while a pedal is present is applied to that pedal at once.
    StartCoroutine(ApplyProfileToCurrentPedals(e));
  }

  private void GetSavedSettings()
  {
    foreach (SubPanelMediatorBase subPanelMediator in subPanelMediators)
    {
      subPanelMediator.GetSavedSettings();
    }
  }

  private IEnumerator ApplyProfileToCurrentPedals(RenroTorPedalProfileXML profileXML)
  {
    if (CurrentPedal == null) yield break;

    profileIsApplying = true;
    CurrentPedal.ApplyProfile(profileXML);

    // Waits, possibly across many frames, until the apply step clears profileIsApplying.
    yield return new WaitUntil(() => !profileIsApplying);

    // The default profile is synced from the pedal after the apply finishes, so the stored profile
    // matches the device state.
    PedalProfileManager.GetDefaultProfileForPedal(CurrentPedal).SetSettingsFromPedal(CurrentPedal);
    
    RTT3DCameraUtil.instance.HandleRender1Frame();
    // Re-entering the panel-enable path reloads sub-panel settings and the title to reflect the
    // new profile.
    OnPanelEnable();
  }

  private void SetFirmwareUpdateButtonState()
  {
    if (CurrentPedal == null)
    {
      return;
    }
    
    // When the firmware version is unknown, the entry is left as it is.
    if (CurrentPedal.FirmwareVersion != null)
    {
      // Outdated firmware or bootloader, or any debug build, switches the entry to the update text
      // with the pedals label and version as arguments, and makes it clickable.
      if (CurrentPedal.FirmwareVersion.UpdateState == UpdateState.OutDated || 
          CurrentPedal.BootloaderVersion.UpdateState == UpdateState.OutDated || 
          Debug.isDebugBuild)
      {
        contextMenuSetup.SetLocalisedString(PedalContextButtons.PedalContextFirmwareStatus, updateWithArgs);
        contextMenuSetup.SetButtonTextArgument(PedalContextButtons.PedalContextFirmwareStatus, localizedStringPedals.GetLocalizedString());
        contextMenuSetup.SetButtonTextWithIndex(PedalContextButtons.PedalContextFirmwareStatus, 1, localizedStringVersion.GetLocalizedString() + CurrentPedal.FirmwareVersion.PresentableString);
        contextMenuSetup.SetButtonIntactableState(PedalContextButtons.PedalContextFirmwareStatus, true);
      }
      else
      {
        // The up-to-date branch keeps the entry's current localized string, refreshes only its
        // arguments and disables the button.
        contextMenuSetup.SetButtonTextArgument(PedalContextButtons.PedalContextFirmwareStatus, localizedStringPedals.GetLocalizedString());
        contextMenuSetup.SetButtonTextWithIndex(PedalContextButtons.PedalContextFirmwareStatus, 1, localizedStringVersion.GetLocalizedString() + CurrentPedal.FirmwareVersion.PresentableString);
        contextMenuSetup.SetButtonIntactableState(PedalContextButtons.PedalContextFirmwareStatus, false);
      }
    }
  }



  public static void AddPanelEnableAction(Action action)
  {
    // These static helpers go through Instance, so the singleton must exist first. Duplicate
    // registrations are kept and run once each.
    Instance.onPanelEnableActions.Add(action);
  }

  public static void AddPanelDisableAction(Action action)
  {
    Instance.onPanelDisableActions.Add(action);
  }

  public static void AddInputHolderChangedAction(Action<PedalInputHolder[]> action)
  {
    Instance._onInputHolderChangedActions.Add(action);
  }

  public static void RemoveInputHolderChangedAction(Action<PedalInputHolder[]> action)
  {
    // Remove drops only the first matching registration, so an action added twice stays registered
    // once.
    if (Instance._onInputHolderChangedActions.Contains(action))
    {
      Instance._onInputHolderChangedActions.Remove(action);
    }
  }

  public static void AddDeviceArgsChangedAction(Action<DevicePropertyEventArgs> action)
  {
    Instance._onDeviceArgsChangedActions.Add(action);
  }

  public static void RemoveDeviceArgsChangedAction(Action<DevicePropertyEventArgs> action)
  {
    if (Instance._onDeviceArgsChangedActions.Contains(action))
    {
      Instance._onDeviceArgsChangedActions.Remove(action);
    }
  }

  private void UnsubscribeFromDevice()
  {
    if (CurrentPedal == null) return;
    CurrentPedal.UpdateStateChangedEvent -= PedalStateChangedEvent;
    CurrentPedal.PropertyChangedEvent -= OnPedalPropertyChangedEvent;
    // Other listeners are told the pedal is gone after its handlers are detached.
    GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentPedal, DeviceChangedEventType.Removed);
  }
  
  private IEnumerator GetActivePedal()
  {
    // The timeout is measured from the start of this call.
    var timeOutStart = Time.time;

    if (alreadyGettingPedal) yield break;

    alreadyGettingPedal = true;

    var pedals = GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>(false);

    //At this point, we know we've lost the pedals, but the coroutine isn't aware yet
    if (pedals.Count == 0 && CurrentPedal != null)
    {
      UnsubscribeFromDevice();
      GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentPedal, DeviceChangedEventType.Removed);
      CurrentPedal = null;
    }

    // Polls once per frame. For example, with a start at t=10 and a 5-second timeout, it gives up
    // once Time.time passes 15 and leaves CurrentPedal unchanged.
    while (pedals.Count == 0)
    {
      pedals = GlobalDeviceManager.GetAllDevicesOfType<RenroTorPedal>(false);

      if (Time.time - getActivePedalTimeout > timeOutStart)
      {
        alreadyGettingPedal = false;
        yield break;
      }

      yield return _waitForEndOfFrame;
    }

    // We have new pedals, discard the current pedals
    if (coroutinePedalInput != null)
    {
      // The previous input loop is stopped so that only one loop polls the adopted pedal.
      StopCoroutine(coroutinePedalInput);
    }

    // The old pedal is unsubscribed only when a different pedal replaces it.
    if (CurrentPedal != null && pedals[0] != CurrentPedal)
    {
      UnsubscribeFromDevice();
    }

    CurrentPedal = pedals[0];

    // Removing the handlers before adding them keeps each one attached once, even when the same
    // pedal is adopted again.
    CurrentPedal.PropertyChangedEvent -= OnPedalPropertyChangedEvent;
    CurrentPedal.UpdateStateChangedEvent -= PedalStateChangedEvent;
    CurrentPedal.PropertyChangedEvent += OnPedalPropertyChangedEvent;
    CurrentPedal.UpdateStateChangedEvent += PedalStateChangedEvent;

    SetFirmwareUpdateButtonState();

    SetPedalTitle();

    alreadyGettingPedal = false;

    pedalFound = true;

    // A hardware id derived from the overrides takes precedence. If none results, the pedal's
    // actual hardware id is used.
    if (ActivePedalsHaveOverrides())
    {
      currentPedalsOverride = DeviceUpgradeMediator.FindPedalHardwareIdFromOverride(CurrentPedal);
    }

    if (currentPedalsOverride == RenroTorPedalHardwareId.Default)
    {
      currentPedalsOverride = CurrentPedal.MechOverridesContainer.HwIdActual;
    }

    // The first auto-calibration poll follows about one second of active polling, because the
    // timer only drops while GetPedalInput actually polls.
    autoCalPollTimer = 1f;

    coroutinePedalInput = StartCoroutine(GetPedalInput());
    // The clutch check runs only on pedals that support runtime clutch detection, and never twice
    // at once.
    if (CurrentPedal.SupportedFeatures[PedalFeatureType.ClutchRuntimeDetection] && !clutchConnectionCheckRunning)
    {
      coroutinePedalClutchDetection = StartCoroutine(PeriodicClutchConnectionCheck());
    }

    SetFeaturesForNewPedal();

    // Listeners are told of the new pedal before the registered new-pedal actions run.
    GlobalDeviceManager.OnMediatorDeviceChangedEvent(CurrentPedal, DeviceChangedEventType.Added);

    ActionUtil.RunActionList(newPedalsActions);
    
    PanelProductGraphicsHandler.ActivateCurrentDevice(SimDeviceType.Pedal);

    // In debug mode, calibrations and deadzones are requested for every pin index, along with
    // hardware id, overrides, layout and peripheral state.
    if (DebugManager.IsDebugging)
    {
      // grab all cals, deadzones
      for (int i = 0; i < Enum.GetValues(typeof(PedalPin)).Length; i++)
      {
        CurrentPedal.analogService.GetCalibrationsAndDeadzonesWithAction(i);
      }

      CurrentPedal.PedalGeneralFunctionsService.GetHardwareIdWithAction();
      CurrentPedal.PedalGeneralFunctionsService.GetMechOverridesWithAction(true);
      CurrentPedal.PedalGeneralFunctionsService.GetMechLayoutWithAction(true);
      CurrentPedal.analogService.GetPeripheralConnectionState();
    }

    ErrorInformer.AddMessage("Found first pedal and overrides");
  }

  private void PedalStateChangedEvent(object sender, DeviceFirmwareUpdateStateChangedArgs e)
  {
    // The refresh is scheduled as a coroutine through CoroutineHandler rather than called inline.
    // The button update runs on the coroutine's first step.
    CoroutineHandler.StartCoroutineExternalWithAction(CO_SetFirmwareUpdateButtonState());
  }

  private IEnumerator CO_SetFirmwareUpdateButtonState()
  {
    SetFirmwareUpdateButtonState();
    yield return null;
  }

  private void SetFeaturesForNewPedal()
  {
    //Pedals disconnected/canceled
    if (CurrentPedal == null || !CurrentPedal.connected) return;

    // Auto-calibration mode is offered only when the pedal supports both calibration modes in
    // general and the automatic mode.
    FeatureManagementService.SetFeatureState(RaceHubFeatureType.PedalAutocalibrationMode, CurrentPedal.SupportedFeatures[PedalFeatureType.CalibrationModes] && CurrentPedal.SupportedFeatures[PedalFeatureType.CalibrationModeAutomatic]);
  }

  private float autoCalPollTimer;

  private IEnumerator GetPedalInput()
  {
    while (true)
    {
      // Outside debug mode, the automatic calibration interval below is measured only across
      // polling frames.
      if (ApplicationQuitManager.IsQuitting) yield break;

      //most cases, pedals switched without any warning
      if (CurrentPedal == null || !CurrentPedal.connected || !PedalUiActive || !GraphicsOptimization.currentFocus)
      {
        yield return _waitForEndOfFrame;
        continue;
      }

      // Analog inputs are requested once per frame only while a connected pedal exists, the panel
      // is visible and the application has focus. Otherwise the loop idles one frame at a time.
      CurrentPedal.analogService.GetAnalogInputsWithAction();
      autoCalPollTimer -= Time.deltaTime;
      
      // In debug mode, auto-calibration data is fetched every frame. Otherwise it is fetched once
      // per interval, so at 60 fps with a 1-second interval that is about every 60 active frames.
      if (DebugManager.IsDebugging && CurrentPedal.SupportedFeatures[PedalFeatureType.CalibrationModeAutomatic])
      {
        ((PedalAnalogServiceH503)CurrentPedal.analogService).GetAutoCalDataWithAction();
      }
      else if (CurrentPedal.SupportedFeatures[PedalFeatureType.CalibrationModeAutomatic] && autoCalPollTimer <= 0f)
      {
        ((PedalAnalogServiceH503)CurrentPedal.analogService).GetAutoCalDataWithAction();
        autoCalPollTimer = autoCalPollIntervalSeconds;
      }
      
      yield return _waitForEndOfFrame;
    }
  }


  private void SetAbsState()
  {
    //Make sure abs support before doing anything
    if (!CurrentPedal.SupportedFeatures[PedalFeatureType.AbsModule]) return;

    //Sim isn't running
    if (GlobalData.SimRunning == Sim_ID.None) return;

    // Only the game's ABS flag feeds index 0 each frame.
    _gameAbsStates[0] = GameDataMediator.GetGameDataBool(GameDataIdentifier.AbsActive);

    // Despite its name, this becomes true as soon as any flag is true, and it is the ABS state
    // sent to the pedal.
    bool allFalse = false;

    foreach (var absState in _gameAbsStates)
    {
      if (absState)
      {
        allFalse = true;
        break;
      }
    }

    // A command is sent only on a mismatch. For example, with game ABS active and AbsStateDesired
    // false, the State command is sent with byte 1.
    if (CurrentPedal.AbsStateDesired != allFalse)
    {
      CurrentPedal.PedalGeneralFunctionsService.SetAbsSettingWithAction(PedalAbsCommand.State, Convert.ToByte(allFalse));
    }
  }

  private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
  {
    // Events for other device types are ignored.
    if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.Pedal)
      return;
    
    pedalFound = false;
    // The override is reset so the next acquisition determines the hardware id afresh.
    currentPedalsOverride = RenroTorPedalHardwareId.Default;

    deviceChanged = true;
    // This publishes the name of whichever pedal is still current, before acquisition runs again.
    CoroutineHandler.StartCoroutineExternalWithAction(SetPedalTitleText());
  }

  private IEnumerator SetPedalTitleText()
  {
    if (CurrentPedal == null) yield break;
    
    UIBus.PublishControlValue(UIIdentifier.PedalMenuTitle, CurrentPedal.GetDeviceUiName());
    
    yield return null;
  }

  private void OnDeviceChanged()
  {
    // The flag is cleared before the restart, so an event arriving during acquisition schedules
    // another run.
    deviceChanged = false;
    StartCoroutine(GetActivePedal());
  }

  public static void AddNewPedalAction(Action action)
  {
    Instance.newPedalsActions.Add(action);
  }

  public static bool ActivePedalsHaveOverrides()
  {
    return PedalsHaveOverrides(CurrentPedal);
  }

  public static bool PedalsHaveOverrides(RenroTorPedal pedal)
  {
    // Without a pedal, this logs an error and reports no overrides.
    if (pedal != null)
    {
      return pedal.MechOverridesContainer.PedalHasOverrides();
    }
    else
    {
      ErrorInformer.AddErrorMessage("Can't check if pedal has overrides since it doesn't exist.");
      return false;
    }
  }

  public static bool ActivePedalIsSingles()
  {
    return PedalIsSingles(CurrentPedal);
  }

  public static bool PedalIsSingles(RenroTorPedal pedal)
  {
    // Expects a non-null pedal.
    return pedal.GetPedalIdentifier().IsSingles;
  }

  private IEnumerator PeriodicClutchConnectionCheck()
  {
    if (clutchConnectionCheckRunning) yield break;

    clutchConnectionCheckRunning = true;

    // Peripheral state is queried once per second until the pedal is lost or the app quits. The
    // flag is then cleared, so the next acquisition can start a new check.
    while (!ApplicationQuitManager.IsQuitting && CurrentPedal != null && CurrentPedal.connected)
    {
      CurrentPedal.analogService.GetPeripheralConnectionState();
      yield return _waitForSeconds;
    }

    clutchConnectionCheckRunning = false;
  }

  // Get the appropriate hardware ID for the current pedal
  public static RenroTorPedalHardwareId GetCurrentPedalHardwareId()
  {
    // An override id takes precedence. The fallback reads CurrentPedal, so that path needs a pedal
    // to be present.
    return currentPedalsOverride != RenroTorPedalHardwareId.Default
      ? currentPedalsOverride
      : CurrentPedal.MechOverridesContainer.HwIdActual;
  }

  private void OnPedalPropertyChangedEvent(object sender, DevicePropertyEventArgs args)
  {
    // Events from pedals other than the current one are dropped.
    if (sender != CurrentPedal)
      return;

    if (args.property == DevicePropertyEventType.AnalogInput)
    {
      // Analog readings only keep the latest array, while other events are queued. Both are
      // consumed in Update.
      lastPedalInput = (PedalInputHolder[])args.value;
      pedalInputUpdated = true;

      if (DebugManager.IsDebugging)
      {
        PedalDebugHandler.AddEvent(args);
      }
      return;
    }

    lastDeviceEventArgs.Enqueue(args);

    if (DebugManager.IsDebugging)
    {
      PedalDebugHandler.AddEvent(args);
    }

    pedalEventArgsUpdated = true;
  }
  public void OnButtonExportProfile()
  {
    // The exported profile is built from the current pedal's state.
    XMLImportExportService.ExportXml(new RenroTorPedalProfileXML(CurrentPedal), SimDeviceType.Pedal,
      true, XmlImportExportType.Profile);
  }

  public void OnButtonImportProfile()
  {
    var localizedString = fileBrowserImportTitleText.GetLocalizedString();

    // Ask user if they really want to do this
    DialogBoxHandler.SpawnUserAskDialog(localizedString,
      userDialogAskWarningText.GetLocalizedString(),
      () => { XMLImportExportService.ImportXML(SimDeviceType.Pedal, XmlImportExportType.Profile); },
      userDialogAskAcceptText,
      userDialogAskCancelText);
  }

  public static PedalCalibrationRangeInfo GetPedalPinRangeInfo(PedalPin pin)
  {
    // The range is calculated by the calibration mediator for the current pedal.
    return Instance.mediatorPedalsCalibration.GetPedalCalibrationRangeInfo(pin, CurrentPedal);
  }

  public List<LineEntry> GetLineChartEntries(PedalPin pedalPin)
  {
    return mediatorPedalMaps.GetLineChartEntries(pedalPin);
  }

  public void SetLineChartEntries(PedalPin pedalPin, List<LineEntry> entries)
  {
    mediatorPedalMaps.SetLineChartEntries(pedalPin, entries);
  }

  public static ushort[] GetPedalMapDataFromUiData(List<LineEntry> lineEntries, int pedalMapDataCount)
  {
    return Instance.mediatorPedalMaps.GetPedalMapDataFromUiData(lineEntries, pedalMapDataCount);
  }

  private void UpdateFirmwareOnPedals(RenroTorPedal pedals)
  {
    // With no pedal, no firmware update is started.
    if (pedals == null)
    {
      return;
    }

    SoftwareUpdateManager.UpdateDeviceFirmware(pedals);
  }

  private void UpdateFirmwareOnCurrentPedals()
  {
    UpdateFirmwareOnPedals(CurrentPedal);
  }

  // Settings Stuff
  public static void SaveSettingsToCurrentPedal(float delay = -1f)
  {
    // A negative delay selects the default from saveDelayDefaultSeconds. For example, a call with
    // 2 while 30 seconds remain resets the countdown to 2.
    Instance.saveDelay = delay >= 0 ? delay : Instance.saveDelayDefaultSeconds;
    // The default profile is written at once. Only the device save waits for the countdown.
    PedalProfileManager.SetSettingsToProfileAndSave(PedalProfileManager.GetGuidForDefaultProfile(CurrentPedal),
      CurrentPedal);
    // After every 'save delay' starts, saves the current settings
    if (!IsSaving)
    {
      // If a save is already running, only saveDelay changes and the running coroutine uses the
      // new value.
      Instance.saveCoroutine = Instance.StartCoroutine(Instance.CO_SaveWithDelay());
    }
  }

  public static void SaveSettingsToCurrentPedalAfterDummyCommand()
  {
    if (CurrentPedal == null || !CurrentPedal.connected)
      return;

    bool dummy = false;

    // The dummy command's callback fires after the commands queued before it, and only then does
    // the save start.
    CurrentPedal.analogService.AddDummyCommandToQueue(() => { dummy = true; });

    SaveSettingsToCurrentPedalWithPredicate(() => dummy);
  }

  public static void SaveSettingsToCurrentPedalWithPredicate(Func<bool> predicate)
  {
    Instance.StartCoroutine(Instance.CO_SaveSettingsToCurrentPedalWithPredicate(predicate));
  }

  private IEnumerator CO_SaveSettingsToCurrentPedalWithPredicate(Func<bool> predicate)
  {
    yield return new WaitUntil(predicate);
    // Runs with the default delay once the predicate holds.
    SaveSettingsToCurrentPedal();
  }

  public static bool GetPedalMapsToggleState()
  {
    return Instance.mediatorPedalMaps.GetPedalMapsToggleState();
  }

  // Timed save, resets after each :following the delay time:
  private IEnumerator CO_SaveWithDelay()
  {
    if (CurrentPedal == null) yield break;

    if (IsSaving) yield break;

    IsSaving = true;

    // A zero or negative delay is raised to one second.
    if (saveDelay <= 0f)
    {
      saveDelay = 1f;
    }

    // Delay
    while (saveDelay > 0f && CurrentPedal != null)
    {
      yield return new WaitForFixedUpdate();

      saveDelay -= Time.fixedDeltaTime;
    }

    if (CurrentPedal == null)
    {
      IsSaving = false;
      yield break;
    }

    // Save changes
    ErrorInformer.AddMessage("Saving Pedal Settings");

    CurrentPedal.PedalGeneralFunctionsService.SaveAllSettingsWithAction();

    // Gives the device half a real-time second after the save command before the follow-up
    // queries.
    yield return new WaitForSecondsRealtime(0.5f);

    var savingToPedals = true;

    // The firmware-version request acts as the check that the device is still answering after the
    // save.
    CurrentPedal.PedalGeneralFunctionsService.GetFirmwareVersionWithAction(1000);

    // This callback clears the flag once the device queue has reached this point.
    CurrentPedal.analogService.AddDummyCommandToQueue(() => { savingToPedals = false; });

    // Make sure the pedals firmware version is returned
    yield return new WaitWhile(() => savingToPedals);

    ErrorInformer.AddMessage("Pedal Settings Saved");

    // IsSaving is cleared only here or when the pedal is lost, so new save requests during the
    // confirmation wait start no second coroutine.
    IsSaving = false;
  }
}
