/*
 * Picks which display layout prefab is instantiated under the display's render parents, based on
 * whether a sim is running and connected, and stores the user's display choices (layout,
 * brightness, backlight, notification toggles) in the current display profile. Start wires the UI
 * controls, profile changes, device add/remove events and touch gestures to handlers. Each frame
 * Update runs a small state machine that is paused while the menu is open or an override is set.
 * SpawnCanvasLayout is the single spawn path: it swaps in the off layout when the backlight is
 * off, replaces existing children and puts external layouts into override. Notifications are
 * instantiated under overlay parents and tracked in lists used for lookup, priority and resume
 * decisions.
 */
using Optimization;
using ProfileManagement;
using Race_Hub_Scripts;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices.Display;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Display.Profile;
using Mediators.Display;
using MyBox;
using ServicesAndManagers;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// Class in charge of handling the whole logic of f1 display to RenroTor Display.
/// </summary>
public class MediatorDisplayLayout : SingletonMonoBehaviour<MediatorDisplayLayout>, Mediators.IMasterMediator
{
    /// <summary>
    /// Registered as the only sub-panel mediator in Start, so sub-panel enable/disable calls and
    /// saved-settings refreshes reach it.
    /// </summary>
    [SerializeField] private MediatorDisplaySettings mediatorDisplaySettings;
    
    [SerializeField] private DisplayLayoutSelector displayLayoutSelector;

    /// <summary>
    /// Parent for non-3D layout instances; DestroyExistingLayouts removes all its children before a
    /// new layout is spawned.
    /// </summary>
    [SerializeField] private Transform displayCanvasRender;

    /// <summary>
    /// Overlay parent for flag notifications, and for any notification type that has no overlay of
    /// its own.
    /// </summary>
    [SerializeField] private Transform displayCanvasRenderOverlay;
    
    /// <summary>
    /// Overlay parent used only for car assist notifications.
    /// </summary>
    [SerializeField] private Transform displayCanvasRenderOverlayCarAssists;
    
    /// <summary>
    /// Shared parent for demo notifications of every type; it is emptied before each new demo.
    /// </summary>
    [SerializeField] private Transform displayCanvasRenderOverlayDemo;

    /// <summary>
    /// Parent for layouts whose Renderer is CanvasLayout3D.
    /// </summary>
    [SerializeField] private Transform display3DRender;

    [SerializeField] private ToggleButtonHandler rotationalElementsToggle;

    [SerializeField] private ToggleButtonHandler flagNotificationToggle;
    
    [SerializeField] ToggleButtonHandler CarAssistNotificationToggle;
    
    [SerializeField] ToggleButtonHandler LapOverNotificationToggle;

    [SerializeField] private ToggleButtonHandler ScreenOnOffToggle;

    /// <summary>
    /// All sliders are kept at the same value; the first slider's value is the one compared against
    /// the device brightness in GetSavedSettings.
    /// </summary>
    [SerializeField] private List<SliderHandler> brightnessSliders;

    /// <summary>
    /// Enabled only while the backlight is off, so its non-interactable setting applies to the
    /// settings UI only in that state.
    /// </summary>
    [SerializeField] private CanvasGroup displaySettingsCanvasGroup;
    
    /// <summary>
    /// Receives sub-panel enable/disable calls and GetSavedSettings only when the sub-panel
    /// matches.
    /// </summary>
    private readonly List<Mediators.SubPanelMediatorBase> _subPanelMediators = new List<Mediators.SubPanelMediatorBase>();
    
    /// <summary>
    /// Spawned at startup, when a display is added, and whenever no sim is running and no external
    /// layout is selected.
    /// </summary>
    [SerializeField] private DisplayLayout displayLayoutIdle;

    /// <summary>
    /// Shown while a sim is running but not yet connected.
    /// </summary>
    [SerializeField] private DisplayLayout displayLayoutReady;

    /// <summary>
    /// Replaces any requested layout in SpawnCanvasLayout while the profile's backlight state is
    /// off.
    /// </summary>
    [SerializeField] private DisplayLayout displayLayoutOff;

    [SerializeField] private DisplayLayout displayLayoutSimhub;

    /// <summary>
    /// Selectable layouts; the dropdown index, profile layoutIndex and swipe navigation all index
    /// into this list.
    /// </summary>
    [SerializeField] private List<DisplayLayout> displayLayouts;

    /// <summary>
    /// Enabled only when the spawned layout is external, so these groups take effect only for
    /// external layouts.
    /// </summary>
    [SerializeField] private List<CanvasGroup> fadeOutCanvasGroups;

    [SerializeField] private Button displayInfoButton;

    [SerializeField] private TweenPlaylist playlistShiftLayoutDown;

    [SerializeField] private TweenPlaylist playlistShiftLayoutOriginal;

    /// <summary>
    /// Holds the instantiated copy, not the prefab from displayLayouts, which is why index lookups
    /// compare by LayoutName.
    /// </summary>
    [SerializeField] private DisplayLayout currentDisplayLayout;

    /// <summary>
    /// Non-demo notifications keyed by game data identifier; used for duplicate checks, priority
    /// comparisons, popping and stopping.
    /// </summary>
    [SerializeField] private List<SerializableKeyValuePair<GameDataIdentifier, DisplayLayoutNotificationHandler>> currentNotifications = new List<SerializableKeyValuePair<GameDataIdentifier, DisplayLayoutNotificationHandler>>();
    /// <summary>
    /// Handlers currently playing; filled and emptied through AddToCurrentlyActiveNotifications and
    /// RemoveFromCurrentlyActiveNotifications, without duplicates.
    /// </summary>
    private List<DisplayLayoutNotificationHandler> currentlyActiveNotifications = new List<DisplayLayoutNotificationHandler>();

    
    /// <summary>
    /// Every instantiated notification, demo ones included, paired with its data; used to reorder
    /// siblings by identifier.
    /// </summary>
    public List<SerializableKeyValuePair<DisplayNotificationData, GameObject>> listOfNotification;

    
    /// <summary>
    /// Maps a notification type to its prefab; every entry whose key matches a requested type is
    /// instantiated.
    /// </summary>
    [SerializeField] private List<SerializableKeyValuePair<DisplayNotificationType, DisplayLayoutNotificationHandler>> notificationTypes;

    /// <summary>
    /// Fractions of the display resolution used to size the touch area visuals.
    /// </summary>
    [SerializeField] private Vector2 touchAreaBack;
    [SerializeField] private Vector2 touchAreaForward;
    [SerializeField] private TouchAreaHandler touchAreaHandler;
    [SerializeField] private float timeForTouchAreaOverlay = 3f;
    
    /// <summary>
    /// Built in Start from the common data path; opened by the info button.
    /// </summary>
    private string displayInfoPath;

    //----------
    
    private DisplayLayoutMediatorState currentState;
    /// <summary>
    /// When true, Update leaves the current layout alone. SpawnCanvasLayout clears it on every
    /// spawn, and external layouts set it again.
    /// </summary>
    private bool overrideState = false;
    /// <summary>
    /// True while the display menu is open; Update skips the state machine so the editor preview is
    /// not replaced.
    /// </summary>
    private bool menuEnabled;

    //----------

    public static RenroTorDisplay display;
    /// <summary>
    /// Set false at the start of SpawnCanvasLayout and true at its end;
    /// CO_SetDisplayCameraRenderAllowedState waits on it and then resets it.
    /// </summary>
    private bool layoutSpawned;

    //----------

#region UNITY_EVENTS

    /// <summary>
    /// Handle initial setup.
    /// </summary>
    private void Start()
    {
        //------
        // Setup renderer. Make sure it's disabled at startup.

        CameraRendering.CameraRenderer.SetRenderAllowedStateForCamera(CameraRendering.CameraRendererCameraIdentifier.RTTDisplay, false);
        
        // The settings mediator is registered before the first spawn and before any callbacks, so
        // later sub-panel and saved-settings calls can reach it.
        _subPanelMediators.Add(mediatorDisplaySettings);
        // Spawned instantly with existing layouts destroyed, giving the display an idle layout
        // before any profile or device events arrive.
        SpawnCanvasLayout(displayLayoutIdle, true, true);

        displayLayoutSelector.AddLayoutNamesToDropdown();
        displayLayoutSelector.SetCurrentLayoutIndexToMediator();
        // Dropdown selections spawn and save the chosen layout; renderInstantly stays false, so
        // the display camera skips two frames while the new layout settles.
        displayLayoutSelector.AddSelectionAction((int index) => OnDisplayLayoutSelected(index, displayLayoutSelector.GetCurrentName()));

        rotationalElementsToggle.AddToToggleButtonDelegate(OnRotationalElementToggle);
        flagNotificationToggle.AddToToggleButtonDelegate(OnFlagNotificationToggle);
        CarAssistNotificationToggle.AddToToggleButtonDelegate(OnCarAssistNotificationToggle);
        LapOverNotificationToggle.AddToToggleButtonDelegate(OnLapOverNotificationToggle);

        // Add action to the display profile manager to define what happens when profiles are updated.
        ProfileManagerHandler.Display.AddProfileChangeAction(OnProfileUpdated);

        // Event which is called when a device is added to or removed from the application
        GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;

        // The display may not be connected yet at startup; in that case display stays null until a
        // display Added event calls ReactToNewDisplay.
        if (MediatorDisplayMaster.RenroTorDisplay != null)
        {
            display = MediatorDisplayMaster.RenroTorDisplay;
            MediatorDisplayMaster.SubscribeToTouchInput(OnTouchInput);
        }

        foreach (var sliderHandler in brightnessSliders)
        {
            // Dragging only pushes brightness to the device; the value is written to the profile
            // once, on drag end, through the save flag.
            sliderHandler.AddToSliderDelegate((value) => OnBrightnessChanged(value, false));
            sliderHandler.AddToSliderDelegateDragEnd((value) => OnBrightnessChanged(value, true));
        }

        GraphicsOptimization.AddFocusChangeAction(OnWindowFocusChange);

        mediatorDisplaySettings.Init();

        ScreenOnOffToggle.AddToToggleButtonDelegate(OnScreenToggle);

        // The saved backlight state sets both the toggle and the interactability of the settings,
        // so an off display starts with its settings locked.
        var newState = ProfileManagerHandler.Display.GetCurrentProfile().GetSerializablesSingle().displayBacklightState;
        ScreenOnOffToggle.SetButtonState(newState, true);
        SetInteractableOnDisplaySettings(newState);

        displayInfoPath = SoftwareUpdateService.GetCommonDataPath() + "Display_Layout_Info.pdf";
        displayInfoButton.onClick.AddListener(OnDisplayInfoButtonClick);
        
        MouseHoverOverUI.OnAnyMouseEnter += HandleMouseEnter;
        MouseHoverOverUI.OnAnyMouseExit += HandleMouseExit;

        SetTouchAreaVisualSizes();
        // Swipes step through the layout list unless the virtual button box is open. A left swipe
        // moves forward (+1) and a right swipe moves back (-1).
        MediatorDisplayTouch.SubscribeToTouchInput((gesture) =>
        {
            if (MediatorDisplayLayoutGen2.VirtualButtonBoxOpen) { return; }
            
            if (gesture.Key == DisplayLayoutTouchGesture.SwipeRight)
            {
                ChangeToNextDisplayLayout(false, displayLayoutSelector.GetCurrentIndex());
            }
            else if (gesture.Key == DisplayLayoutTouchGesture.SwipeLeft)
            {
                ChangeToNextDisplayLayout(true, displayLayoutSelector.GetCurrentIndex());
            }
        });

        // The display menu's UI state drives OnPanelEnable and OnPanelDisable, which start and
        // stop the editor state.
        UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.DisplayMenu), (state) =>
        {
            if (state.GetState<bool>())
            {
                OnPanelEnable();
            }
            else
            {
                OnPanelDisable();
            }
        });
    }

    /// <summary>
    /// Sizes the four touch area visuals from fractions of the display resolution; it does nothing
    /// until a display is known.
    /// </summary>
    private void SetTouchAreaVisualSizes()
    {
        if (display == null) { return; }
        
        // With an 800x480 display and touchAreaBack (0.2, 0.8), this area becomes 160 by 384.
        touchAreaHandler.touchAreaRight.rectTransform.sizeDelta = new Vector2(touchAreaBack.x * display.DisplayResolution.X, touchAreaBack.y * display.DisplayResolution.Y);
        // With touchAreaForward (0.8, 0.8) on the same display, the width is (1 - 0.8) * 800 = 160
        // and the height is 384.
        touchAreaHandler.touchAreaLeft.rectTransform.sizeDelta = new Vector2((1 - touchAreaForward.x) * display.DisplayResolution.X, touchAreaForward.y * display.DisplayResolution.Y);
        // The top fade fills the width left between the two touch areas: (1 - (0.2 + 0.2)) * 800 =
        // 480 wide, and 384 high.
        touchAreaHandler.backgroundFadeTop.rectTransform.sizeDelta = new Vector2((1 - (touchAreaBack.x + (1 - touchAreaForward.x))) * display.DisplayResolution.X, touchAreaBack.y * display.DisplayResolution.Y);
        // The bottom fade spans the full width and the rest of the height: (1 - 0.8) * 480 = 96.
        touchAreaHandler.backgroundFadeBottom.rectTransform.sizeDelta = new Vector2(display.DisplayResolution.X, (1 - touchAreaForward.y) * display.DisplayResolution.Y);
    }

    /// <summary>
    /// Update.
    /// </summary>
    private void Update()
    {
        // Runs the state machine every frame; it returns at once while the menu is open or an
        // override is set.
        CheckAndUpdateMediatorState();
    }

    #endregion

    /// <summary>
    /// Run when subpanel for display selection is enabled.
    /// </summary>
    public void OnPanelEnable()
    {
        // The EDITOR state makes OnProfileUpdated respawn the selected layout on later profile
        // changes, and the menu flag pauses the Update state machine.
        menuEnabled = true;
        currentState = DisplayLayoutMediatorState.EDITOR;
        
        // Get the settings from profiles, update UI accordingly.
        GetSavedSettings();
        // Refreshes the rotational toggle from whether a wheelbase is currently connected.
        UpdateRotationalToggleActiveState();
    }

    /// <summary>
    /// Leaves the editor and hands control back to the Update state machine.
    /// </summary>
    public void OnPanelDisable()
    {
        menuEnabled = false;
        currentState = DisplayLayoutMediatorState.IDLE;

        // If the current layout isn't an external layout remove the editor state.
        if (!currentDisplayLayout.externalLayout)
        {
            // Clearing the override also sets currentState to OVERRIDE. That state matches none of
            // the GAME, READY or IDLE checks, so the next Update spawns the layout that fits the
            // current sim state.
            SetMediatorOverrideState(false);
        }
    }
    
    public void OnSubPanelEnable(GameObject subPanel)
    {
        // Only mediators whose subPanel equals the given object are notified; mediators without a
        // subPanel are skipped.
        foreach (var mediator in _subPanelMediators)
        {
            if (mediator.subPanel == null) { continue; }
            if (mediator.subPanel.Equals(subPanel))
            {
                mediator.OnSubPanelEnable();
            }
        }
    }
    
    public void OnSubPanelDisable(GameObject subPanel)
    {
        foreach (var mediator in _subPanelMediators)
        {
            if (mediator.subPanel == null) { continue; }
            if (mediator.subPanel.Equals(subPanel))
            {
                mediator.OnSubPanelDisable();
            }
        }
    }

    /// <summary>
    /// Handle initial acquiring of stored settings.
    /// </summary>
    private void GetSavedSettings()
    {
        // Needs a connected display, because the device brightness is read below.
        if (display == null) { return; }
        
        // Forcing the spawn shows the saved layout even in IDLE or READY, so the editor previews
        // the chosen layout.
        OnProfileUpdated(true);
        
        // Get the brightness value and set it to the slider.
        float normalizedBrightness = NormalizationUtil.GetNormalizedValue(display.Brightness, 1f, 1000f, true);

        // Sliders are overwritten only when the backlight is on and the device value differs from
        // the first slider, which avoids a redundant update.
        if (display.BacklightState && !Mathf.Approximately(normalizedBrightness, brightnessSliders[0].SliderValue))
        {
            foreach (var sliderHandler in brightnessSliders)
            {
                sliderHandler.SetSliderValue(normalizedBrightness, true, false);
            }
        }

        foreach (var mediator in _subPanelMediators)
        {
            mediator.GetSavedSettings();
        }
    }

    /// <summary>
    /// Function which is called when the display profile manager has changed profile.
    /// </summary>
    private void OnProfileUpdated()
    {
        // Profile-change callbacks never force a spawn; only states that already show the selected
        // layout respawn it.
        OnProfileUpdated(false);
    }
    
     /// <summary>
    /// Function which is called when the display profile manager has changed profile.
    /// </summary>
    private void OnProfileUpdated(bool forceSpawn)
    {
        // Reapplies the whole current profile (layout choice, brightness, toggles) to the UI and,
        // when allowed, to the display.
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var serializables = profile.GetSerializablesSingle();
        
        // Either search by name or index, depending on the name of the saved layout.
        if (serializables.layoutName.IsNullOrEmpty())
        {
            SetCurrentLayout(serializables.layoutIndex);
        }
        else
        {
            SetCurrentLayoutWithString(serializables.layoutName);
        }
        
        foreach (var sliderHandler in brightnessSliders)
        {
            sliderHandler.SetSliderValue(serializables.displayBrightness, true, false);
        }
        
        // In IDLE and READY the display keeps its status layout, and only the selection is updated
        // unless forceSpawn is set.
        if (currentState == DisplayLayoutMediatorState.GAME ||
            currentState == DisplayLayoutMediatorState.OVERRIDE ||
            currentState == DisplayLayoutMediatorState.EDITOR ||
            forceSpawn)
        {
            // Spawns by the selector's index, which the selection calls above have just updated.
            SpawnCanvasLayout(Instance.displayLayouts[Instance.displayLayoutSelector.GetCurrentIndex()]);
        }

        rotationalElementsToggle.SetButtonState(serializables.rotationalElements, true);
        flagNotificationToggle.SetButtonState(serializables.flagNotifications, true);
        CarAssistNotificationToggle.SetButtonState(serializables.carAssistNotifications, true);
        LapOverNotificationToggle.SetButtonState(serializables.lapOverNotifications, true);
    }
    
    /// <summary>
    /// Saves the backlight state, then either brings the selected layout back with the saved
    /// brightness or switches to the off layout.
    /// </summary>
    private void OnScreenToggle(bool state)
    {
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var serializables = profile.GetSerializablesSingle();
        
        // The state is written before any spawn because SpawnCanvasLayout reads
        // displayBacklightState from the current profile and swaps in the off layout when it is
        // false.
        serializables.displayBacklightState = state;
        ProfileManagerHandler.Display.UpdateOrAddProfile(profile, false);
        SetInteractableOnDisplaySettings(state);

        if (state)
        {
            // Converts the saved normalized brightness back to the device's 1-1000 range before
            // turning the screen on.
            var rawBrightness = (ushort)NormalizationUtil.GetRawValue(serializables.displayBrightness, 1f, 1000f, true);
            display?.SetBrightness(rawBrightness);
                        
            SpawnCurrentlySelectedLayout();

            // Rendering is re-enabled after the spawn, because turning the screen off stops the
            // display camera.
            CameraRendering.CameraRenderer.SetRenderAllowedStateForCamera(CameraRendering.CameraRendererCameraIdentifier.RTTDisplay, true);
        }
        else
        {
            SetDisplayStateOff();
        }
        
        // The hardware backlight command is sent last, after the layout and render state have been
        // set.
        display?.DisplayCommunicationService.SetDisplayBacklightStateWithAction(state);
    }

    /// <summary>
    /// Clears all notifications, real and demo, then shows the off layout and stops the display
    /// camera once that layout exists.
    /// </summary>
    private void SetDisplayStateOff()
    {
        // Destroy notification and demo notification.
        DestroyAllNotifications();
        DestroyAllDemoNotifications();
        
        // Spawn the off layout and stop rendering once it has been spawned.
        SpawnCanvasLayout(displayLayoutOff, true, true);
        // The camera is stopped in a coroutine that waits for layoutSpawned, so rendering is
        // disabled only after the off layout is in place.
        CoroutineHandler.StartCoroutineExternalWithAction(CO_SetDisplayCameraRenderAllowedState(false));
    }

    /// <summary>
    /// Waits until a spawn has finished, resets the flag so a later wait needs a new spawn, then
    /// applies the camera's render permission.
    /// </summary>
    private IEnumerator CO_SetDisplayCameraRenderAllowedState(bool state)
    {
        yield return new WaitUntil(() => layoutSpawned);
        layoutSpawned = false;
        
        CameraRendering.CameraRenderer.SetRenderAllowedStateForCamera(CameraRendering.CameraRendererCameraIdentifier.RTTDisplay, state);
    }
    
    /// <summary>
    /// Pushes brightness to the device on every call, and stores it in the profile only when save
    /// is true (on drag end).
    /// </summary>
    private string OnBrightnessChanged(float value, bool save = true)
    {
        if (display != null)
        {
            // For example, a normalized value of 1 maps to the top of the 1-1000 raw range.
            var rawBrightness = (ushort)NormalizationUtil.GetRawValue(value, 1f, 1000f, true);
            display.DisplayCommunicationService.SetDisplayBrightnessWithAction(rawBrightness);
        }

        if (!save) { return string.Empty; }
        
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var serializables = profile.GetSerializablesSingle();

        // The stored value is clamped to at least 0.001, so the profile never holds zero
        // brightness; values above 1 are capped at 1.
        value = Mathf.Clamp(value, 0.001f, 1f);
    
        serializables.displayBrightness = value;
        profile.ReplaceSerializablesSingle(serializables);
        ProfileManagerHandler.Display.UpdateOrAddProfile(profile, false);

        // Always returns an empty string, whether or not the value was saved.
        return string.Empty;
    }

    /// <summary>
    /// Only saves the preference; GetRotationalModeEnabled reads the toggle state directly.
    /// </summary>
    private void OnRotationalElementToggle(bool state)
    {
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var serializables = profile.GetSerializablesSingle();
        
        serializables.rotationalElements = state;
        profile.ReplaceSerializablesSingle(serializables);
        ProfileManagerHandler.Display.UpdateOrAddProfile(profile, false);
    }

    /// <summary>
    /// After saving, a demo of the first flag notification is shown so the user sees the effect of
    /// the toggle.
    /// </summary>
    private void OnFlagNotificationToggle(bool state)
    {
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var serializables = profile.GetSerializablesSingle();
        
        serializables.flagNotifications = state;
        profile.ReplaceSerializablesSingle(serializables);
        ProfileManagerHandler.Display.UpdateOrAddProfile(profile, false);

        SpawnNotificationDemoOfType(DisplayNotificationType.FLAG);
    }
    
    /// <summary>
    /// Same pattern as the flag toggle, with a car assist demo.
    /// </summary>
    private void OnCarAssistNotificationToggle(bool state)
    {
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var serializables = profile.GetSerializablesSingle();
        
        serializables.carAssistNotifications = state;
        profile.ReplaceSerializablesSingle(serializables);
        ProfileManagerHandler.Display.UpdateOrAddProfile(profile, false);

        SpawnNotificationDemoOfType(DisplayNotificationType.CARASSIST);
    }
    
    /// <summary>
    /// Saves only; no demo exists for this type.
    /// </summary>
    private void OnLapOverNotificationToggle(bool state)
    {
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var serializables = profile.GetSerializablesSingle();
        
        serializables.lapOverNotifications = state;
        profile.ReplaceSerializablesSingle(serializables);
        ProfileManagerHandler.Display.UpdateOrAddProfile(profile, false);
    }

    private void OnDisplayInfoButtonClick()
    {
        Application.OpenURL(displayInfoPath);
    }

    /// <summary>
    /// Function to spawn notification demo of specified type.
    /// </summary>
    /// <param name="type"> Type of notification to spawn. </param>
    private void SpawnNotificationDemoOfType(DisplayNotificationType type)
    {
        // Get the first notification of the specified type.
        var notificationData = DisplayNotificationHandler.GetFirstNotificationOfType(type);
        
        foreach (Transform childTransform in displayCanvasRenderOverlayDemo)
        {
            Destroy(childTransform.gameObject);
        }

        // Demos appear only when a notification of the type exists and no sim is running, so they
        // never cover live notifications.
        if (notificationData != default && !GlobalData.IsASimRunning)
        {
            // A demo still goes through SpawnDisplayNotification, so a toggle that is now off or a
            // backlight that is off suppresses it.
            SpawnDisplayNotification(notificationData, notificationData.type, true);
        }
    }

    /// <summary>
    /// Function which is called when a device is added/removed from the application changed.
    /// </summary>
    /// <param name="sender"> Not currently used. </param>
    /// <param name="deviceChangedEventArgs"> Returned enum RenroTorDeviceChangedEventType, including, added/removed/changed. </param>
    private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
    {
        // Check if the device is a valid RenroTor wheelbase and react to the changes made to device manager.
        if (deviceChangedEventArgs.deviceIdentifier.DeviceType == SimDeviceType.Wheelbase)
        {
            switch (deviceChangedEventArgs.eventType)
            {
                case DeviceChangedEventType.Added:
                    SetRotationalToggleActiveState(true);
                    break;
                case DeviceChangedEventType.Removed:
                    SetRotationalToggleActiveState(false);
                    break;
            }
        }

        // Apart from the wheelbase handling above, only display devices affect layouts.
        if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.Display)
        {
            return;
        }

        switch (deviceChangedEventArgs.eventType)
        {
            case DeviceChangedEventType.Added:
                // Loads the saved settings before ReactToNewDisplay spawns the idle layout and
                // subscribes to touch.
                GetSavedSettings();
                ReactToNewDisplay();
                break;
            case DeviceChangedEventType.Removed:
            // Any event other than Added is handled as a removal: rendering stops, layouts are
            // destroyed and touch input is unsubscribed.
            default:

                CameraRendering.CameraRenderer.SetRenderAllowedStateForCamera(CameraRendering.CameraRendererCameraIdentifier.RTTDisplay, false);

                DestroyExistingLayouts();

                MediatorDisplayMaster.UnsubscribeFromTouchInput(OnTouchInput);

                // Moves currentState to OVERRIDE without freezing, so Update re-evaluates and
                // respawns when a display returns.
                SetMediatorOverrideState(false);

                if (display != null)
                {
                    // Clears the static display only when the removed device is the one in use, so
                    // removing another display keeps the current one.
                    if (deviceChangedEventArgs.deviceId == display?.GetDeviceHashId())
                    {
                        display = null;
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Called when a new display is added to the application. Resets the state and updates it.
    /// </summary>
    private void ReactToNewDisplay()
    {
        // Turns rendering back on, resets the state to IDLE and shows the idle layout.
        CameraRendering.CameraRenderer.SetRenderAllowedStateForCamera(CameraRendering.CameraRendererCameraIdentifier.RTTDisplay, true);

        display = MediatorDisplayMaster.RenroTorDisplay;
        currentState = DisplayLayoutMediatorState.IDLE;

        // reset intro play state for problems with custom layouts
        WheelDisplayVideoHandler.ResetIntroPlayState();
        
        // Not rendered instantly, so the display camera skips two frames while the first layout
        // settles.
        SpawnCanvasLayout(displayLayoutIdle, true, false);

        // Reads the hardware backlight state; if the screen is off, notifications are cleared and
        // the off layout replaces the idle one.
        if (!MediatorDisplayMaster.RenroTorDisplay.BacklightState)
        {
            SetDisplayStateOff();
        }

        // Touch area sizes depend on the new display's resolution, so they are recalculated here.
        SetTouchAreaVisualSizes();
        MediatorDisplayMaster.SubscribeToTouchInput(OnTouchInput);
    }

    /// <summary>
    /// Called when a touch input has been registered on RenroTor display.
    /// </summary>
    /// <param name="touchInput"> The touch input that was registered. </param>
    private void OnTouchInput(TouchInput touchInput)
    {
    }

    /// <summary>
    /// Function which updates the toggle GUI state
    /// </summary>
    private void UpdateRotationalToggleActiveState()
    {
        // The toggle's state follows whether a wheelbase is currently connected.
        SetRotationalToggleActiveState(WheelbaseDataMediator.GetCurrentRenroTorWheelbase() != null);
    }

    /// <summary>
    /// direction true steps forward (+1) and false steps back (-1), wrapping at both ends; nothing
    /// happens in IDLE, so swipes work only once a layout is shown.
    /// </summary>
    private void ChangeToNextDisplayLayout(bool direction, int currentIndex)
    {
        if (currentState == DisplayLayoutMediatorState.IDLE) { return; }
        
        // Get the next layout index, wrapping around at both ends.
        var index = currentIndex + (direction ? 1 : -1);

        // With 4 layouts, stepping forward from index 3 gives 4, which wraps to 0; stepping back
        // from 0 gives -1, which wraps to 3.
        if (index >= displayLayouts.Count)
        {
            index = 0;
        }
        if (index < 0)
        {
            index = displayLayouts.Count - 1;
        }
        
        // Make sure it's not a SimHub layout. Call this function again with increment in the same direction if it is.
        if (displayLayouts[index].LayoutName.ToLower().Contains("simhub"))
        {
            ChangeToNextDisplayLayout(direction, index);
            return;
        }

        // Selecting through the selector runs its selection action, which spawns and saves the
        // layout.
        displayLayoutSelector.SelectLayoutWithIndex(index);

        // A running overlay coroutine is stopped first, so fast swipes restart the one-second
        // display and an older timer cannot hide the newer name early.
        if (selectedLayoutOverlayCoroutine != null)
        {
            StopCoroutine(selectedLayoutOverlayCoroutine);
        }
        
        selectedLayoutOverlayCoroutine = StartCoroutine(ShowSelectedLayoutOverlay(displayLayouts[index].LayoutName));
    }

    [SerializeField] private TextMeshProUGUI selectedLayoutOverlayText;
    [SerializeField] private GameObject selectedLayoutOverlay;

    private Coroutine selectedLayoutOverlayCoroutine;
    /// <summary>
    /// Shows the chosen layout's name over the display for one second.
    /// </summary>
    private IEnumerator ShowSelectedLayoutOverlay(string layoutName)
    {
        selectedLayoutOverlayText.text = layoutName;
        selectedLayoutOverlay.SetActive(true);
        
        yield return new WaitForSeconds(1);
        
        selectedLayoutOverlay.SetActive(false);
    }

    /// <summary>
    /// Focus changes while the menu is open make the display camera skip two frames; with the menu
    /// closed nothing happens.
    /// </summary>
    private void OnWindowFocusChange(bool focus)
    {
        if (!menuEnabled) { return; }
        
        CameraRendering.CameraRenderer.SkipFrameForCamera(CameraRendering.CameraRendererCameraIdentifier.RTTDisplay, 2);
    }
    
        /// <summary>
    /// Update Mediator logic so it updates the render logic if needed (idle + race etc).
    /// </summary>
    private void CheckAndUpdateMediatorState()
    {
        // Runs once per frame: it returns while an override or the menu is active, and otherwise
        // moves between GAME, READY and IDLE, spawning only when the state changes.
        if (overrideState) { return; }
        
        // If menu is enabled, don't run this code.
        if (menuEnabled)
        {
            return;
        }

        // If the user requests an external layout, always spawn it.
        if (displayLayouts[displayLayoutSelector.GetCurrentIndex()].externalLayout)
        {
            SpawnIdleOrExternalLayout();
        }
        
        // Running and connected means GAME. The state check means the selected layout is spawned
        // once when the state is entered, not every frame.
        if (GlobalData.IsASimRunning && GlobalData.ConnectionInfo == ConnectionState.Connected && currentState != DisplayLayoutMediatorState.GAME)
        {
            currentState = DisplayLayoutMediatorState.GAME;
            SpawnCurrentlySelectedLayout();
            return;
        }

        // Running but not connected shows the ready layout once, when READY is entered.
        if (GlobalData.IsASimRunning && GlobalData.ConnectionInfo != ConnectionState.Connected && currentState != DisplayLayoutMediatorState.READY)
        {
            currentState = DisplayLayoutMediatorState.READY;
            SpawnCanvasLayout(displayLayoutReady, true, true);
            return;
        }
        
        // When no sim is running, IDLE is entered once, showing either the idle layout or the
        // selected external one.
        if (!GlobalData.IsASimRunning && currentState != DisplayLayoutMediatorState.IDLE)
        {
            currentState = DisplayLayoutMediatorState.IDLE;
            SpawnIdleOrExternalLayout();
        }
    }

    /// <summary>
    /// Prefers the selected external layout, which freezes the state machine through the override.
    /// Otherwise it shows the idle layout and resets the state to IDLE with no override.
    /// </summary>
    private void SpawnIdleOrExternalLayout()
    {
        var currentLayout = displayLayouts[displayLayoutSelector.GetCurrentIndex()];

        // If external layout is chosen spawn it.
        if (currentLayout.externalLayout)
        {
            SpawnCanvasLayout(currentLayout, true);

            // Set mediator into "override" state as to tell other functions to not spawn different layouts.
            SetMediatorOverrideState(true);
            return;
        }
        
        // Spawn regular idle render layout.
        SpawnCanvasLayout(displayLayoutIdle, true, true);

        currentState = DisplayLayoutMediatorState.IDLE;
        overrideState = false;
    }

    /// <summary>
    /// Clears the override after the given delay. currentState stays OVERRIDE, so the next Update
    /// re-evaluates and spawns the matching layout.
    /// </summary>
    IEnumerator HandleMediatorOverrideState(float overrideTime)
    {
        yield return new WaitForSeconds(overrideTime);

        overrideState = false;
    }

    private static void SettingsChanged()
    {
        DisplayLayoutService.Instance.BuildProfileFromCurrentSetup();
    }

    #region PUBLIC_API

    /// <summary>
    /// Set the state of the mediator to override the render state and freeze it in its current state.
    /// </summary>
    /// <param name="state"> The state for the override. </param>
    /// <param name="overrideTime"> The time for the override, this specified how long until normal state continues if value is greater than 0. </param>
    public static void SetMediatorOverrideState(bool state, float overrideTime = -1)
    {
        // currentState becomes OVERRIDE even when state is false; that mismatch is what makes
        // Update respawn once it runs again.
        Instance.overrideState = state;
        Instance.currentState = DisplayLayoutMediatorState.OVERRIDE;
        
        // A zero or negative time, the default, keeps the override until something clears it, such
        // as the next SpawnCanvasLayout.
        if (overrideTime > 0)
        {
            CoroutineHandler.StartCoroutineExternalWithAction(Instance.HandleMediatorOverrideState(overrideTime));
        }
    }

    /// <summary>
    /// Spawns the layout currently stored inside the layout selector.
    /// </summary>
    public static void SpawnCurrentlySelectedLayout()
    {
        // Rendered instantly, unlike dropdown selections, so no frames are skipped.
        OnDisplayLayoutSelected(Instance.displayLayoutSelector.GetCurrentIndex(),
            Instance.displayLayoutSelector.GetCurrentName(),
            true);
    }
    
    /// <summary>
    /// Called when a layout is selected. Sets up displays, and renders name.
    /// </summary>
    /// <param name="index"> The index selected in the dropdown menu. </param>
    /// <param name="name"> Name of the selected index. </param>
    /// <param name="renderInstantly">Whether the layout should be rendered instantly or at the end of the frame</param>
    public static void OnDisplayLayoutSelected(int index, string name, bool renderInstantly = false)
    {
        // The layout is spawned before its index and name are saved, so the profile always records
        // the layout that was last shown.
        SpawnCanvasLayout(Instance.displayLayouts[index], true, renderInstantly);

        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var serializables = profile.GetSerializablesSingle();
        serializables.layoutIndex = index;
        serializables.layoutName = name;
        profile.ReplaceSerializablesSingle(serializables);
        
        ProfileManagerHandler.Display.UpdateOrAddProfile(profile,true);
    }

    /// <summary>
    /// Spawns the correct canvas layout, based on the prefab sent in the DisplayLayout Structure.
    /// </summary>
    /// <param name="layout"> The layout that should be instantiated. </param>
    public static DisplayLayout SpawnCanvasLayout(DisplayLayout layout, bool destroyExisting = true, bool renderInstantly = false)
    {
        // Marks the spawn as in progress; coroutines waiting on layoutSpawned resume only after
        // the instance below exists.
        Instance.layoutSpawned = false;

        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var serializables = profile.GetSerializablesSingle();

        // While the saved backlight is off, every spawn request becomes the off layout, whatever
        // layout was passed in.
        if (!serializables.displayBacklightState)
        {
            layout = Instance.displayLayoutOff;
        }

        // A deferred render skips two frames on the display camera so a half-built layout is not
        // shown.
        if (!renderInstantly)
        {
            CameraRendering.CameraRenderer.SkipFrameForCamera(CameraRendering.CameraRendererCameraIdentifier.RTTDisplay, 2);
        }

        // Every spawn clears the override; an external layout sets it again below.
        Instance.overrideState = false;
        
        if (destroyExisting)
        {
            // Children are destroyed only when destroyExisting is true; otherwise the new layout
            // is added beside the old ones.
            Instance.DestroyExistingLayouts();
        }

        DisplayLayout newLayout;

        // Make sure to spawn in the correct render spot to match SimHubs RTT behaviour
        if (layout.Renderer == DisplayLayoutRenderer.CanvasLayout3D)
        {
            // 3D layouts need their own render parent, separate from the canvas parent.
            newLayout = Instantiate(layout, Instance.display3DRender);
        }
        else
        {
            newLayout = Instantiate(layout, Instance.displayCanvasRender);
        }
        
        foreach (var canvasGroup in Instance.fadeOutCanvasGroups)
        {
            // Fade groups are enabled only for external layouts.
            canvasGroup.enabled = newLayout.externalLayout;
        }

        // The rotational toggle's canvas group is changed only while a wheelbase is connected.
        if (WheelbaseDataMediator.GetCurrentRenroTorWheelbase() != null)
        {
            Instance.rotationalElementsToggle.canvasGroup.enabled = newLayout.externalLayout;
        }

        if (newLayout.externalLayout)
        {
            // External layouts freeze the state machine, so Update does not replace them.
            SetMediatorOverrideState(true);
        }

        Instance.currentDisplayLayout = newLayout;

        Instance.layoutSpawned = true;

        return newLayout;
    }

    /// <summary>
    /// Return list of display layout names by projecting the names of the layouts.
    /// </summary>
    /// <returns> List of layout names. </returns>
    public static List<string> GetLayoutNames()
    {
        // The order matches displayLayouts, so a position in this list is a layout index.
        var listOfLayoutNames = new List<string>();
        
        foreach (var displayLayout in Instance.displayLayouts)
        {
            listOfLayoutNames.Add(displayLayout.LayoutName);
        }

        return listOfLayoutNames;
    }

    public static List<LocalizedString> GetLayoutTooltipTexts()
    {
        var listOfLayoutNames = new List<LocalizedString>();

        foreach (var displayLayout in Instance.displayLayouts)
        {
            listOfLayoutNames.Add(displayLayout.TooltipText);
        }

        return listOfLayoutNames;
    }

    /// <summary>
    /// One flag per layout, in displayLayouts order, taken from each layout's GetEditableState.
    /// </summary>
    public static List<bool> GetLayoutNamesEditableState()
    {
        var layoutEditableState = new List<bool>();

        foreach (var displayLayout in Instance.displayLayouts)
        {
            layoutEditableState.Add(displayLayout.GetEditableState());
        }

        return layoutEditableState;
    }

    /// <summary>
    /// Retrieve the active layouts index from the enum object.
    /// </summary>
    /// <returns> The index of the currently active layout. </returns>
    public static int GetCurrentLayoutIndex()
    {
        // Matches by LayoutName because currentDisplayLayout is an instantiated copy and never the
        // prefab itself.
        for (int i = 0; i < Instance.displayLayouts.Count; i++)
        {
            if (Instance.currentDisplayLayout != null && Instance.currentDisplayLayout.LayoutName == Instance.displayLayouts[i].LayoutName)
            {
                return i;
            }
        }

        // Also reached when the shown layout is the idle, ready or off layout, since those are not
        // in displayLayouts; -1 is returned after reporting the error.
        ErrorInformer.AddErrorMessage("Active layout couldn't be found, are you sure you've instantiated one?");
        return -1;
    }

    /// <summary>
    /// Removes every layout instance from both the canvas and the 3D render parents.
    /// </summary>
    private void DestroyExistingLayouts()
    {
        foreach (Transform childTransform in displayCanvasRender)
        {
            Destroy(childTransform.gameObject);
        }
            
        foreach (Transform childTransform in display3DRender)
        {
            Destroy(childTransform.gameObject);
        }
    }

    /// <summary>
    /// Sets the current layout. Currently only called from style manager.
    /// </summary>
    /// <param name="index"></param>
    public static void SetCurrentLayout(int index)
    {
        Instance.displayLayoutSelector.SelectLayoutWithIndex(index, true);
    }
    
    /// <summary>
    /// Sets the current layout based on the layout name. Currently only called from style manager.
    /// </summary>
    /// <param name="layoutName"></param>
    public static void SetCurrentLayoutWithString(string layoutName)
    {
        Instance.displayLayoutSelector.SelectLayoutWithString(layoutName, true);
    }

    /// <summary>
    /// Destroys all the active notifications.
    /// </summary>
    public static void DestroyAllNotifications()
    {
        // The non-demo flag and car assist overlays are cleared here; demo notifications are
        // cleared separately.
        var flagObject = GetOverlayParent(DisplayNotificationType.FLAG, false);
        var carAssistObject = GetOverlayParent(DisplayNotificationType.CARASSIST, false);

        // Clear flag notification children
        foreach (Transform childTransform in flagObject.transform)
        {
            Destroy(childTransform.gameObject);
        }
        
        // Clear car assist children
        foreach (Transform childTransform in carAssistObject.transform)
        {
            Destroy(childTransform.gameObject);
        }

        // Clear active handlers
        Instance.listOfNotification.Clear();
        Instance.currentNotifications.Clear();
    }
    
    /// <summary>
    /// Destroys all the active demo notifications.
    /// </summary>
    public static void DestroyAllDemoNotifications()
    {
        // Flag and car assist both resolve to the shared demo overlay, so the second loop usually
        // finds it already being emptied.
        var flagDemoObject = GetOverlayParent(DisplayNotificationType.FLAG, true);
        var carAssistDemoObject = GetOverlayParent(DisplayNotificationType.CARASSIST, true);
        
        // Clear flag notification demo children
        foreach (Transform childTransform in flagDemoObject.transform)
        {
            Destroy(childTransform.gameObject);
        }
        
        // Clear car assist notification demo children
        foreach (Transform childTransform in carAssistDemoObject.transform)
        {
            Destroy(childTransform.gameObject);
        }
    }
    
    /// <summary>
    /// Function which returns the overlay transform parent which moight be needed from the layout handler object.
    /// </summary>
    /// <param name="type"></param>
    /// <param name="demo"></param>
    /// <returns></returns>
    private static Transform GetOverlayParent(DisplayNotificationType type, bool demo)
    {
        // Demos of every type share one overlay; otherwise car assist has its own overlay and
        // every other type uses the flag overlay.
        if (demo)
        {
            return Instance.displayCanvasRenderOverlayDemo;
        }

        switch (type)
        {
            case DisplayNotificationType.FLAG:
            {
                return Instance.displayCanvasRenderOverlay;
            }

            case DisplayNotificationType.CARASSIST:
            {
                return Instance.displayCanvasRenderOverlayCarAssists;
            }
            default:
                return Instance.displayCanvasRenderOverlay;
        }
    }

    /// <summary>
    /// Shows a notification unless the backlight is off, its type's toggle is off, or a
    /// notification with the same identifier and type is already tracked.
    /// </summary>
    public static void SpawnDisplayNotification(DisplayNotificationData notificationData,
        DisplayNotificationType notificationType, bool demo = false)
    {
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var serializables = profile.GetSerializablesSingle();

        if (!serializables.displayBacklightState)
        {
            return;
        }

        // Demo notifications are never added to currentNotifications, so this duplicate check does
        // not stop repeated demos.
        if (!IsNotificationTypeAllowed(notificationData.type) || NotificationExists(notificationData.identifier, notificationData.type))
        {
            return;
        }

        DoesHigherPriorityNotificationOfTypeExist(notificationData);

        // The parent comes from the data's type, while the prefab is chosen by the
        // notificationType argument.
        var parent = GetOverlayParent(notificationData.type, demo);

        // Spawn notification
        foreach (var notification in Instance.notificationTypes)
        {
            if (notification.Key == notificationType)
            {
                SpawnNotification(notification.Value, notificationData, parent, demo);
            }
        }
    }

    /// <summary>
    /// Instantiates the prefab and, for demos, starts its demo playback.
    /// </summary>
    private static void SpawnNotification(DisplayLayoutNotificationHandler notificationObject,
        DisplayNotificationData notificationData,
        Transform parent, bool demo = false)
    {
        // Create shortcuts.
        var notification = InstantiateNotification(notificationObject, notificationData, parent, demo);

        if (notification == null)
        {
            ErrorInformer.AddErrorMessage("DisplayLayoutNotificationHandler instantiation failed. Make sure it's built correctly in the editor.");
        }
        
        if (demo)
        {
            notification.PlayDemo();
        }
    }

    /// <summary>
    /// Clones the prefab under the parent, records it, fills its text, colour, sprites and priority
    /// from the data, and renames it for the scene hierarchy.
    /// </summary>
    private static DisplayLayoutNotificationHandler InstantiateNotification(DisplayLayoutNotificationHandler notificationObject,
        DisplayNotificationData notificationData, 
        Transform parent, bool demo)
    {
        if (notificationObject == null)
        {
            ErrorInformer.AddErrorMessage(
                "Attempted to instantiate DisplayLayoutNotificationHandler, but handler was null.");
            return null;
        }
        
        if (notificationObject == null)
        {
            ErrorInformer.AddErrorMessage(
                "Attempted to instantiate DisplayLayoutNotificationHandler, but DisplayNotificationData was null.");
            return null;
        }
        
        if (notificationObject == null)
        {
            ErrorInformer.AddErrorMessage(
                "Attempted to instantiate DisplayLayoutNotificationHandler, but parent was null.");
            return null;
        }

        var notificationName = notificationData.GetDataName();
        var prefabName = "Display Notification " + notificationName;
        var notification = Instantiate(notificationObject, parent);

        // Add the notification game objects to the data structure
        var dataStructureItem = new SerializableKeyValuePair<DisplayNotificationData, GameObject>
        {
            Key = notificationData,
            Value = notification.gameObject
        };
        // Demo instances are recorded here too, so SetNotificationAsLastChild can reorder them.
        Instance.listOfNotification.Add(dataStructureItem);

        // Update all the fields that are to be used.
        notification.SetNotificationText(notificationName, "");
        notification.SetColor(notificationData.GetColor());
        notification.SetSprite(notificationData.sprite);
        notification.SetNonTintedSprite(notificationData.spriteNonTint);
        // The label is the identifier's human-friendly name and the value is its current game data
        // string.
        notification.SetText(GameDataMediator.GetGameDataIdentifierHumanFriendlyNameAsString(notificationData.identifier),
            GameDataMediator.GetGameDataString(notificationData.identifier));
        notification.priority = notificationData.priority;
        var notificationIdentifierKVP = new SerializableKeyValuePair<GameDataIdentifier, DisplayLayoutNotificationHandler>(notificationData.identifier, notification);

        // Only real notifications are tracked by identifier; demos stay out of the duplicate and
        // priority logic.
        if (!demo)
        {
            Instance.currentNotifications.Add(notificationIdentifierKVP);
        }

        // Rename the game object, so it's easy to see in the scene which one is which.
        notification.gameObject.name = prefabName;
        
        return notification;
    }

    /// <summary>
    /// True when a tracked notification of the same type has a strictly higher priority and has not
    /// reached its END state. For example, a tracked priority 3 beats new data of priority 2, but
    /// not new data of priority 3.
    /// </summary>
    public static bool DoesHigherPriorityNotificationOfTypeExist(DisplayNotificationData notificationData)
    {
        foreach (var currentNotification in Instance.currentNotifications)
        {
            if (currentNotification.Value.priority > notificationData.priority &&
                currentNotification.Value.type == notificationData.type &&
                currentNotification.Value.currentState != LayoutNotificationStates.END)
            {
                return true;
            }
        }

        return false;
    }
    
    private static bool IsNotificationTypeAllowed(DisplayNotificationType type)
    {
        // Only FLAG and CARASSIST depend on toggles; every other type is always allowed.
        switch (type)
        {
            case DisplayNotificationType.FLAG:
                return GetFlagNotificationsEnabled();
            
            case DisplayNotificationType.CARASSIST:
                return GetCarAssistNotificationsEnabled();
        }

        return true;
    }
    
    /// <summary>
    /// Function to the pop a permanent notification.
    /// </summary>
    /// <param name="displayNotificationData"> The data to fetch.. </param> 
    public static void PopPermanentNotification(DisplayNotificationData displayNotificationData)
    {
        // Every tracked entry with the identifier is updated and restarted from START, with an
        // optional localized override text.
        foreach (var notification in Instance.currentNotifications)
            if (notification.Key == displayNotificationData.identifier)
            {
                if (displayNotificationData.overrideNotificationDataTextString)
                {
                    notification.Value.SetNotificationText(
                        displayNotificationData.overrideDataTextString.GetLocalizedString(),
                        GameDataMediator.GetGameDataString(displayNotificationData.identifier));
                }
                else
                {
                    notification.Value.SetNotificationText(displayNotificationData.identifier);
                }

                notification.Value.Play(LayoutNotificationStates.START, true);
            }
    }

    /// <summary>
    /// Function to stop the display notification.
    /// </summary>
    /// <param name="identifier"> The identifier of the notification to stop. </param>
    public static void StopDisplayNotification(GameDataIdentifier identifier)
    {
        // Ends the flag notifications with this identifier and resumes the strongest remaining
        // active flag notification if it is of lower priority.
        var keysToRemove = new List<SerializableKeyValuePair<GameDataIdentifier, DisplayLayoutNotificationHandler>>();
        DisplayLayoutNotificationHandler highestPriorityNotification = null;
        // Stays 0 when nothing matches; if several entries match, the priority of the last one is
        // kept.
        int finishedNotificationPriority = 0;

        foreach (var notification in Instance.currentNotifications)
        {
            if (notification.Value.type == DisplayNotificationType.FLAG)
            {
                if (notification.Key == identifier)
                {
                    finishedNotificationPriority = notification.Value.priority;
                    keysToRemove.Add(notification);
                    notification.Value.Play(LayoutNotificationStates.END, false);
                }
                else
                {
                    // Among other flag notifications, only those in currentlyActiveNotifications
                    // count when choosing the highest priority.
                    if (highestPriorityNotification == null ||
                        highestPriorityNotification.priority < notification.Value.priority)
                    {
                        if (Instance.currentlyActiveNotifications.Contains(notification.Value))
                        {
                            highestPriorityNotification = notification.Value;
                        }
                    }
                }
            }
        }

        // Example: stopping priority 5 while active ones have priorities 2 and 3 resumes the 3. If
        // an active 7 exists it is chosen instead and, since 7 is not below 5, nothing resumes.
        if (highestPriorityNotification != null && highestPriorityNotification.priority < finishedNotificationPriority)
        {
            highestPriorityNotification.PlayResumeState();
        }
        
        // The layout shift is reversed only when no notifications are tracked at all.
        if (Instance.currentNotifications.Count == 0)
        {
            Instance.playlistShiftLayoutDown.Stop();
            Instance.playlistShiftLayoutOriginal.Play();
        }
    }

    /// <summary>
    /// Function to show a permanent notification. Currently does nothing.
    /// </summary>
    /// <param name="identifier"> The identifier in the game. </param> 
    public static void ShowPermanentNotification(GameDataIdentifier identifier)
    {
        return;
    }

    /// <summary>
    /// Function to show if the notification already exists.
    /// </summary>
    /// <param name="identifier"> The identifier in the game. </param> 
    public static bool NotificationExists(GameDataIdentifier identifier, DisplayNotificationType type)
    {
        // Matches on both identifier and type, through GetNotificationIfExists.
        return GetNotificationIfExists(identifier, type) != null;
    }

    /// <summary>
    /// Function to get the notification if it is existent.
    /// </summary>
    /// <param name="identifier"> The identifier of the notification to check. </param> 
    /// <param name="type"> The type of the notification to check. </param> 
    public static DisplayLayoutNotificationHandler GetNotificationIfExists(GameDataIdentifier identifier, DisplayNotificationType type)
    {
        // Returns the first tracked entry matching both identifier and type, or null.
        foreach (var notification in Instance.currentNotifications)
        {
            if (identifier != notification.Key || type != notification.Value.type) continue;
            return notification.Value;
        }

        return null;
    }
    
    /// <summary>
    /// Maps a setting category to the display text of the profile's chosen unit; SPEED uses the
    /// distance unit.
    /// </summary>
    public static string GetCurrentStringForUnit(DisplayDefaultSettings settingUnit)
    {
        var profile = ProfileManagerHandler.Display.GetCurrentProfile();
        var serializables = profile.GetSerializablesSingle();

        switch (settingUnit)
        {
            case DisplayDefaultSettings.SPEED:
                return Instance.mediatorDisplaySettings.GetCurrentDistanceUnitString(serializables.DistanceUnit);
            
            case DisplayDefaultSettings.FUEL:
                return Instance.mediatorDisplaySettings.GetCurrentFuelUnitString(serializables.FuelUnit);
            
            case DisplayDefaultSettings.PRESSURE:
                return Instance.mediatorDisplaySettings.GetCurrentPressureUnitString(serializables.PressureUnit);
            
            case DisplayDefaultSettings.TEMPERATURE:
                return Instance.mediatorDisplaySettings.GetCurrentTemperatureUnitString(serializables.TemperatureUnit);
            
            case DisplayDefaultSettings.TIME:
                return Instance.mediatorDisplaySettings.GetCurrentTimeUnitString(serializables.TimeUnit);
        }
        // Categories without a case return an empty string.
        return string.Empty;
    }

    /// <summary>
    /// These getters read the UI toggles directly rather than the profile; OnProfileUpdated keeps
    /// the two in step.
    /// </summary>
    public static bool GetRotationalModeEnabled()
    {
        return Instance.rotationalElementsToggle.GetButtonState();
    }
    
    public static bool GetFlagNotificationsEnabled()
    {
        return Instance.flagNotificationToggle.GetButtonState();
    }
    
    public static bool GetCarAssistNotificationsEnabled()
    {
        return Instance.CarAssistNotificationToggle.GetButtonState();
    }
    
    public static bool GetLapOverNotificationsEnabled()
    {
        return Instance.LapOverNotificationToggle.GetButtonState();
    }
    
    /// <summary>
    /// Merges the identifiers used by all layouts, keeping the first occurrence of each in layout
    /// order.
    /// </summary>
    public static List<GameDataIdentifier> GetAllUsedGameDataIdentifiersInLayouts()
    {
        var returnList = new List<List<GameDataIdentifier>>();

        foreach (var displayLayout in Instance.displayLayouts)
        {
            returnList.Add(displayLayout.GetAllUsedIdentifiers());
        }

        var filteredReturnList = new List<GameDataIdentifier>();

        foreach (var innerList in returnList)
        {
            foreach (var item in innerList)
            {
                if (!filteredReturnList.Contains(item))
                {
                    filteredReturnList.Add(item);
                }
            }
        }

        return filteredReturnList;
    }

    /// <summary>
    /// Find the notification object matching the data identifier and set it as the last element in the children.
    /// </summary>
    /// <param name="data"> The class of the specific row to be changed. </param>
    public static void SetNotificationAsLastChild(DisplayNotificationData data)
    {
        // Nothing to reorder when no notification has been recorded.
        if (Instance.listOfNotification.IsNullOrEmpty()) { return; }
        
        // Only the first recorded notification with the identifier is moved; making it the last
        // sibling draws it above the others under the same parent.
        var gameObjectToReorder = Instance.listOfNotification.FirstOrDefault(x => x.Key.identifier == data.identifier)?.Value;
        
        if (gameObjectToReorder != null)
        {
            gameObjectToReorder.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Enables or disables the layout selector, settings group and brightness sliders together,
    /// following the backlight state.
    /// </summary>
    private void SetInteractableOnDisplaySettings(bool state)
    {
        displayLayoutSelector.SetInteractable(state);

        // The canvas group is active only when state is false, so it blocks interaction only while
        // the backlight is off.
        displaySettingsCanvasGroup.enabled = !state;
        displaySettingsCanvasGroup.interactable = state;

        foreach (var sliderHandler in brightnessSliders)
        {
            sliderHandler.SetInteractable(state);
        }
    }
    
    /// <summary>
    /// The touch area overlay is visible only while the mouse is over a UI element that raises
    /// these events.
    /// </summary>
    private void HandleMouseEnter()
    {
        touchAreaButtonOnClick(true);
    }

    private void HandleMouseExit()
    {
        touchAreaButtonOnClick(false);
    }
    

    public void touchAreaButtonOnClick(bool state)
    {
        touchAreaHandler.gameObject.SetActive(state);
    }

    /// <summary>
    /// The toggle receives the inverse of the wheelbase presence: true when a wheelbase is added,
    /// false when it is removed.
    /// </summary>
    private void SetRotationalToggleActiveState(bool state)
    {
        rotationalElementsToggle.SetToggleActiveState(!state);
    }
    
        
    private int lastTouchID = int.MinValue;

    /// <summary>
    /// Keeps each handler at most once, so Contains checks in StopDisplayNotification stay
    /// accurate.
    /// </summary>
    public static void AddToCurrentlyActiveNotifications(DisplayLayoutNotificationHandler handler)
    {
        if (!Instance.currentlyActiveNotifications.Contains(handler))
        {
            Instance.currentlyActiveNotifications.Add(handler);
        }
    }

    public static void RemoveFromCurrentlyActiveNotifications(DisplayLayoutNotificationHandler handler)
    {
        Instance.currentlyActiveNotifications.Remove(handler);
    }

    /// <summary>
    /// Only the first tracked entry with the identifier is checked; it counts as playing when its
    /// handler is in the active list.
    /// </summary>
    public static bool IsNotificationWithIdentifierPlaying(GameDataIdentifier identifier)
    {
        foreach (var notification in Instance.currentNotifications)
        {
            if (notification.Key == identifier)
            {
                return Instance.currentlyActiveNotifications.Contains(notification.Value);
            }
        }

        return false;
    }

    #endregion

}
