/*
 * Decides each frame which LED mode the app is in and switches idle-effect objects and LED render
 * cameras to match. Start wires up settings, profile and UI-panel callbacks and initialises the
 * four sub-panel mediators; Update then recomputes the current state from quit, sim, focus and the
 * desired state, which UI calls change. A change to the idle-effect setting arrives as an event
 * that only sets a flag, and the next Update acts on it. Idle brightness is held in a static
 * field, read from the current LED profile, and written back through the default profile when a
 * slider drag ends. Many static members reach the single instance through Instance, so they need
 * the singleton to exist.
 */
using System;
using System.Collections;
using MyBox;
using LEDHandling;
using ProfileManagement;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using Display.Profile;
using Mediators;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mediators.LedRendering {
    public class LedMediatorMaster : SingletonMonoBehaviour<LedMediatorMaster>, IMasterMediator {
        /// <summary>
        /// Static wrapper over the serialized field, so other code can read the state but only this
        /// class sets it.
        /// </summary>
        public static LedMediatorState MediatorStateCurrent {
            get { return Instance._mediatorStateCurrent; }
            private set { Instance._mediatorStateCurrent = value; }
        }
        [FormerlySerializedAs("ledCarAssistsMediator")] [SerializeField]
        LedMediatorCarAssists ledMediatorCarAssists;
        [SerializeField]
        LedMediatorBase ledMediatorBase;
        [SerializeField]
        LedMediatorBrightness ledMediatorBrightness;
        [SerializeField]
        LedMediatorIdleMode ledMediatorIdleMode;
        [SerializeField]
        bool useLEDRenderingInBuild;
        [SerializeField]
        bool useLEDRenderingInEditor;
        [SerializeField] DeviceIdleModeEffect deviceIdleModeEffect;
        [SerializeField] List<SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>> idleEffects;
        /// <summary>
        /// The state UI code asks for; CheckMediatorState may override it with quit, game or focus
        /// states.
        /// </summary>
        [SerializeField]
        LedMediatorState mediatorStateDesired = LedMediatorState.Idle;
        [SerializeField]
        LedMediatorState _mediatorStateCurrent;
        public static bool isRunning;
        /// <summary>
        /// Filled in Start in a fixed order; the enable, disable and settings calls all go through
        /// this list.
        /// </summary>
        readonly List<SubPanelMediatorBase> _subPanelMediators = new List<SubPanelMediatorBase>();

        /// <summary>
        /// Set by the settings event and cleared at the end of each Update, so a setting change is
        /// acted on once.
        /// </summary>
        bool deviceLedIdleModeChanged;
        bool deviceLedIdleRunning;
        
        [SerializeField]
        SliderHandler idleModeBrightnessSlider;
        
        public static bool RenderIdleMode { get; private set; }
        public static float IdleModeBrightness = 1f;

        [SerializeField] List<SimDeviceClass> deviceClassesLedAllowed;

        /// <summary>
        /// Starts true, so the cameras are only told on the first frame that differs from true.
        /// </summary>
        bool ledRenderAllowed = true;
        
        [SerializeField] List<CameraRendering.CameraRendererCameraIdentifier> ledRenderCameras;
        public bool hasSetColorOnQuit = false;

        [ReadOnly] [SerializeField] bool panelActivated;

        void Awake() {
            panelActivated = false;

        }

        void Start() {
            LEDEffectService.AddEffectUpdatedAction(ProfilesUpdated);
            deviceIdleModeEffect = SettingsManager.GetEnumSetting<DeviceIdleModeEffect>(RaceHubSettingsEnum.LedIdleMode);
            // A stored number outside the enum falls back to Random, and the fallback is saved
            // back.
            if (!Enum.IsDefined(typeof(DeviceIdleModeEffect), deviceIdleModeEffect)) {
                deviceIdleModeEffect = DeviceIdleModeEffect.Random;
                SettingsManager.SetEnumSetting(RaceHubSettingsEnum.LedIdleMode, deviceIdleModeEffect);
            }
            // The returned text is the slider label; the int cast truncates, so 0.375 shows as
            // "37%".
            idleModeBrightnessSlider.AddToSliderDelegate(value => {
                OnIdleModeBrightnessSliderDrag(value);
                return ((int)(value * 100f)).ToString() + "%";
            });
            idleModeBrightnessSlider.AddToSliderDelegateDragEnd(value => {
                OnIdleModeBrightnessSliderDragEnd(value);
                return ((int)(value * 100f)).ToString() + "%";
            });
            
            SettingsManager.RaceHubSettingChangedEvent += OnSettingChanged;
            // Turns every effect object off and clears the running flag, so the first Idle frame
            // in Update activates one fresh effect.
            DeactivateDeviceLedIdleMode();
            _subPanelMediators.Clear();
            _subPanelMediators.Add(ledMediatorBase);
            _subPanelMediators.Add(ledMediatorBrightness);
            _subPanelMediators.Add(ledMediatorCarAssists);
            _subPanelMediators.Add(ledMediatorIdleMode);
            foreach (var subPanelMediator in _subPanelMediators) {
                subPanelMediator.Init();
            }
            mediatorStateDesired = LedMediatorState.Idle;
            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);
            UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.LEDMenu),
                state => {
                    if (state.GetState<bool>()) {
                        OnPanelEnable();
                    }
                    else {
                        OnPanelDisable();
                    }
                });
        }

        void Update() {
            CheckMediatorAndLedRenderStates();
            // A changed effect while Idle is swapped in at once, since Activate first turns all
            // effects off; a change to Off tears effects down whatever the state.
            if (deviceLedIdleModeChanged && deviceIdleModeEffect != DeviceIdleModeEffect.Off && MediatorStateCurrent == LedMediatorState.Idle) {
                ActivateDeviceLedIdleMode();
            }
            else if (deviceLedIdleModeChanged && deviceIdleModeEffect == DeviceIdleModeEffect.Off) {
                DeactivateDeviceLedIdleMode();
            }
            deviceLedIdleModeChanged = false;
            // Cameras render in Game, or in Idle with an effect set; Idle with Off, IdleNoEffects,
            // Quitting and the focus states turn rendering off.
            var newRenderAllowedState = (MediatorStateCurrent == LedMediatorState.Idle && deviceIdleModeEffect != DeviceIdleModeEffect.Off ||
                                         MediatorStateCurrent == LedMediatorState.Game);
            // Only the change is pushed to the cameras, not the value every frame.
            if (newRenderAllowedState != ledRenderAllowed) {
                
                ledRenderAllowed = newRenderAllowedState;
                CameraRendering.CameraRenderer.SetRenderAllowedStateForCameras(ledRenderCameras, ledRenderAllowed);
            }
        }

        public void OnPanelEnable() {
            panelActivated = true;

            // While the LED menu is open no idle effect plays.
            ChangeDesiredMediatorState(LedMediatorState.IdleNoEffects);
            GetSavedSettings();

            // Stops at the first device with LEDs and leaves the button on; with no devices
            // connected the button keeps its previous state.
            foreach (var device in GlobalDeviceManager.ConnectedMelteNo) {
                if (device.Value.HasLeds()) {
                    ledMediatorIdleMode.idleMenuButton.SetInteractable(true);
                    break;
                }
                ledMediatorIdleMode.idleMenuButton.SetInteractable(false);
            }
        }

        public void OnPanelDisable() {
            panelActivated = false;
            ChangeDesiredMediatorState(LedMediatorState.Idle);
        }

        public void OnSubPanelEnable(GameObject subPanel) {
            foreach (var subPanelMediator in _subPanelMediators)
            {
                // Panels match by the GameObject they were given, and mediators without a panel
                // are skipped.
                if (subPanelMediator.subPanel != null && (subPanelMediator.subPanel).Equals(subPanel))
                {
                    subPanelMediator.OnSubPanelEnable();
                }
            }
        }

        public void OnSubPanelDisable(GameObject subPanel) {
            foreach (var subPanelMediator in _subPanelMediators)
            {
                if (subPanelMediator.subPanel != null && (subPanelMediator.subPanel).Equals(subPanel))
                {
                    subPanelMediator.OnSubPanelDisable();
                }
            }
        }

        void GetSavedSettings() {
            foreach (var subPanelMediator in _subPanelMediators)
            {
                subPanelMediator.GetSavedSettings();
            }
        }

        /// <summary>
        /// Registered as an effect-updated callback and called after a brightness drag ends: it
        /// captures the current setup as a profile with id "Default", stores it, makes index 0
        /// current and sets it as default.
        /// </summary>
        public static void ProfilesUpdated() {
            var profile = LEDEffectService.Instance.BuildProfileFromCurrentSetup();
            profile.id = "Default";
            ProfileManagerHandler.LED.UpdateOrAddProfile(profile, false);
            ProfileManagerHandler.LED.SetCurrentProfile(0);
            ProfileManagerHandler.LED.SetDefaultProfileToCurrent();
        }

        void OnProfileChange() {
            SetIdleModeBrightness();
            SetIdleModeBrightnessSlider();
        }
        
        /// <summary>
        /// Keeps the previous static brightness when the profile has no LED serializable or it
        /// reports null.
        /// </summary>
        void SetIdleModeBrightness()
        {
            DefaultLEDSerializables profileSerializable = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();
            if (profileSerializable is not null && !profileSerializable.IsNull())
            {
                IdleModeBrightness = profileSerializable.idleModeBrightness;
            }
        }

        /// <summary>
        /// Converts the raw brightness back into the slider's normalized range using the brightness
        /// mediator's raw limits; the slider is disabled while the idle effect is Off.
        /// </summary>
        void SetIdleModeBrightnessSlider()
        {
            float normalizedBrightnessValue = NormalizationUtil.GetNormalizedValue(IdleModeBrightness, ledMediatorBrightness.rawRangeMin, ledMediatorBrightness.rawRangeMax, false, false);
            idleModeBrightnessSlider.SetInteractable(deviceIdleModeEffect != DeviceIdleModeEffect.Off);
            idleModeBrightnessSlider.SetSliderValue(normalizedBrightnessValue, true, false);
        }

        /// <summary>
        /// Dragging only updates the live static value; saving waits for drag end.
        /// </summary>
        void OnIdleModeBrightnessSliderDrag(float brightness)
        {
            IdleModeBrightness = ledMediatorBrightness.CalculateBrightnessValue(brightness);
        }

        void OnIdleModeBrightnessSliderDragEnd(float brightness)
        {
            IdleModeBrightness = ledMediatorBrightness.CalculateBrightnessValue(brightness);
            ProfilesUpdated();
        }

        /// <summary>
        /// Runs first in Update so the state is current before the effect and camera checks.
        /// </summary>
        void CheckMediatorAndLedRenderStates() {
            CheckMediatorState();
            if (MediatorStateCurrent == LedMediatorState.Quitting && deviceLedIdleRunning) {
                DeactivateDeviceLedIdleMode();
            }
            else if (MediatorStateCurrent == LedMediatorState.Idle && !deviceLedIdleRunning)
            {
                ActivateDeviceLedIdleMode();
            }
            else if (MediatorStateCurrent == LedMediatorState.IdleNoEffects && deviceLedIdleRunning) {
                DeactivateDeviceLedIdleMode();
            }
            // isRunning is true only in play mode, and only if the flag for the current context
            // (editor or build) is set.
            if (useLEDRenderingInBuild && !Application.isEditor || Application.isEditor && useLEDRenderingInEditor) {
                if (Application.isPlaying) {
                    isRunning = true;
                    return;
                }
            }
            isRunning = false;
        }

        void ActivateDeviceLedIdleMode() {
            // Running effects are stopped before any idle effect object is turned on.
            LEDEffectService.StopEffects(SimDeviceType.None);
            DeactivateDeviceLedIdleMode();
            // Only the first entry whose key equals the setting is used; for Random a list entry
            // is picked by index instead. If no key matches, nothing is turned on, yet the running
            // flag is still set.
            foreach (var effect in idleEffects) {
                if (effect.Key == deviceIdleModeEffect) {
                    if (deviceIdleModeEffect == DeviceIdleModeEffect.Random) {
                        var index = UnityEngine.Random.Range(1, idleEffects.Count-1);
                        idleEffects[index].Value.gameObject.SetActive(true);
                        break;
                    }
                    effect.Value.gameObject.SetActive(true);
                    break;
                }
            }
            deviceLedIdleRunning = true;
        }

        void DeactivateDeviceLedIdleMode() {
            foreach (var effect in idleEffects) {
                effect.Value.gameObject.SetActive(false);
            }
            deviceLedIdleRunning = false;
        }

        /// <summary>
        /// Order sets priority: quitting beats a running sim, which beats lost focus. For example,
        /// a desired Idle with the effect Off and the window focused becomes IdleNoEffects.
        /// </summary>
        void CheckMediatorState() {
            if (ApplicationQuitManager.IsQuitting) {
                MediatorStateCurrent = LedMediatorState.Quitting;
            }
            else if (GlobalData.IsASimRunning) {
                MediatorStateCurrent = LedMediatorState.Game;
            }
            else if (!Application.isFocused) {
                MediatorStateCurrent = deviceIdleModeEffect == DeviceIdleModeEffect.Off ? LedMediatorState.NotInFocus : LedMediatorState.NotInFocusIdle;
            }
            else if (mediatorStateDesired == LedMediatorState.Idle && deviceIdleModeEffect == DeviceIdleModeEffect.Off) {
                MediatorStateCurrent = LedMediatorState.IdleNoEffects;
            }
            else {
                MediatorStateCurrent = mediatorStateDesired;
            }
            // Static flag other code can read; true only in Idle with an effect other than Off.
            RenderIdleMode = MediatorStateCurrent == LedMediatorState.Idle && deviceIdleModeEffect != DeviceIdleModeEffect.Off;
        }

        /// <summary>
        /// Once Quitting has been requested, every later request is ignored.
        /// </summary>
        public static void ChangeDesiredMediatorState(LedMediatorState newState) {
            if (Instance.mediatorStateDesired == LedMediatorState.Quitting) {
                return;
            }
            Instance.mediatorStateDesired = newState;
        }

        /// <summary>
        /// The int is cast to the enum as is, so UI values must match the enum's numbers.
        /// </summary>
        public void ChangeDesiredMediatorStateFromUI(int newState) {
            ChangeDesiredMediatorState((LedMediatorState)newState);
        }

        void OnSettingChanged(object sender, RaceHubSettingChangedEventArgs args) {
            // Other settings are ignored, and so is the same effect chosen again; only a real
            // change sets the flag for Update.
            if (!Equals(args.Setting, RaceHubSettingsEnum.LedIdleMode)) {
                return;
            }

            var changedSetting = (DeviceIdleModeEffect)args.Value;
            if (changedSetting == deviceIdleModeEffect)
            {
                return;
            }

            deviceIdleModeEffect = changedSetting;
            deviceLedIdleModeChanged = true;
        }

        /// <summary>
        /// Returns the serialized list itself, so callers see its live contents.
        /// </summary>
        public static List<SerializableKeyValuePair<DeviceIdleModeEffect, GameObjectAndName>> GetDeviceIdleEffects()
        {
            return Instance.idleEffects;
        }

        /// <summary>
        /// Scans the Inspector list; an empty list gives false for every class.
        /// </summary>
        public static bool CheckIfDeviceLEDEffectAllowed(SimDeviceClass simDeviceClass)
        {
            bool allowed = false;

            foreach (var allowedDevice in Instance.deviceClassesLedAllowed)
            {
                if (simDeviceClass == allowedDevice)
                {
                    allowed = true;
                    break;
                }
            }
            
            return allowed;
        }

        public static bool GetDeviceAnyAssistsState(SimDeviceType deviceType)
        {
            return Instance.ledMediatorCarAssists.GetDeviceAnyCarAssistsState(deviceType);
        }

        public static bool GetFlagDemoState()
        {
            return Instance.ledMediatorCarAssists.GetGreenFlagState();
        }

        public static void SetFlagDemoState(bool state) {
            Instance.ledMediatorCarAssists.SetGreenFlagState(state);
        }

        public static void PlaySteeringWheelFlagDemo() {
            Instance.ledMediatorCarAssists.PlaySteeringWheelGreenFlagDemo();
        }

        public static DeviceIdleModeEffect GetCurrentIdleEffect()
        {
            return Instance.deviceIdleModeEffect;
        }

        /// <summary>
        /// Must be started as a coroutine; the flag turns true only after two ends of frame, so
        /// anything polling it waits at least two rendered frames.
        /// </summary>
        public IEnumerator CO_waitForColorOnQuit()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            Instance.hasSetColorOnQuit = true;
        }
    }
}
