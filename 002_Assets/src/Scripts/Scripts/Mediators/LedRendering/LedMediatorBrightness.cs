/*
 * Binds one brightness slider per LED zone (wheelbase, pedals, steering wheel buttons, shift
 * lights, flag lights, shifter, handbrake and idle mode) to the LED mediators and the LED profile.
 * Each slider tick runs the registered brightness actions with the zone and false, and each drag
 * release runs them with true. UpdateBrightness, registered in Init, turns the slider's normalized
 * value into a raw brightness, writes it to that zone's mediator and switches the LED master to a
 * state that shows the change; only on release does it call ProfilesUpdated. Profile changes copy
 * stored brightness back into the sliders, and device changes show or hide each zone's row by
 * connection and LED support. Enabling the panel saves the flag demo state and forces it on, and
 * disabling restores it and stops running demo coroutines, so Init must run first to wire all of
 * these subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Display.Profile;
using Mediators.Handbrake;
using Mediators.LedRendering;
using Mediators.Shifter;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using UnityEngine;

namespace Mediators.LedRendering
{
    /// <summary>
    /// Sub-panel mediator for LED brightness; all of its behaviour is wired in Init and driven by
    /// slider, profile, device and panel-visibility callbacks.
    /// </summary>
    [Serializable]
    public class LedMediatorBrightness : SubPanelMediatorBase
    {
        /// <summary>
        /// One entry per brightness zone, pairing the zone with the UI row that holds its slider.
        /// Most lookups use First, so a zone that is read or updated but has no entry here throws
        /// InvalidOperationException. If a zone has two entries, lookups see only the first, while
        /// Init still hooks the sliders of both.
        /// </summary>
        [SerializeField] private List<Race_Hub_Scripts.MelteNo.XML.SerializableKeyValuePair<BrightnessZone, SettingExplainerHandler>> settingExplainerHandlers;
        /// <summary>
        /// Title used for the button-brightness row when the current wheel reports zero absolute
        /// encoders.
        /// </summary>
        [SerializeField] private UnityEngine.Localization.LocalizedString InitiumWheelButtonTitle;
        /// <summary>
        /// Title used for the button-brightness row when the current wheel has one or more absolute
        /// encoders.
        /// </summary>
        [SerializeField] private UnityEngine.Localization.LocalizedString WheelButtonTitle;

        /// <summary>
        /// Raw brightness range that the 0..1 slider value is mapped onto, both when reading
        /// sliders and when loading profile values into them. The minimum is 0.1 by default.
        /// </summary>
        public float rawRangeMin = 0.1f;
        /// <summary>
        /// Upper end of the raw range. It matches the 1f that SetSliderValue uses when a profile
        /// has no brightness entry for a device.
        /// </summary>
        public float rawRangeMax = 1f;

        /// <summary>
        /// Listeners run on every slider change, in the order they were added. Init adds
        /// UpdateBrightness first.
        /// </summary>
        private List<Action<BrightnessZone, bool>> brightnessUpdatedActions = new List<Action<BrightnessZone, bool>>();

        /// <summary>
        /// Flag demo state captured when the panel is enabled and restored when it is disabled. It
        /// stays false until the first enable.
        /// </summary>
        private bool greenFlagState;
        
        /// <summary>
        /// Handle of the running shift light demo timer. ShiftlightDemoTimer resets it to null when
        /// it completes, so a non-null value means the demo was still running.
        /// </summary>
        private Coroutine shiftlightDemo;
        /// <summary>
        /// Handle of the idle mode demo timer. Nothing resets it when the timer finishes, so it
        /// stays non-null after the first demo.
        /// </summary>
        private Coroutine idleModeDemo;

        /// <summary>
        /// Registers both slider delegates for every row, adds UpdateBrightness as a brightness
        /// listener, and subscribes to profile changes, device changes and the panel's visibility
        /// state.
        /// </summary>
        public override void Init()
        {
            // Per-tick delegate: it notifies listeners with isOnEnd false, so brightness is
            // applied live without saving the profile. Each lambda captures its own loop entry, so
            // it reports the zone of its own slider.
            foreach (var handler in settingExplainerHandlers)
            {
                handler.Value.sliderObject.GetComponent<SliderHandler>().AddToSliderDelegate((value) =>
                {
                    ActionUtil.RunActionListWithArguments(brightnessUpdatedActions, handler.Key, false);
                    // The returned string is the slider label. The cast truncates instead of
                    // rounding, so a value of 0.456 shows as "45%" and 0.999 as "99%".
                    return ((int)(value * 100)).ToString() + "%";
                });
            }

            // Drag-end delegate: it notifies with isOnEnd true, which is the only path that
            // reaches ProfilesUpdated in the update methods.
            foreach (var handler in settingExplainerHandlers)
            {
                handler.Value.sliderObject.GetComponent<SliderHandler>().AddToSliderDelegateDragEnd((value) =>
                {
                    ActionUtil.RunActionListWithArguments(brightnessUpdatedActions, handler.Key, true);
                    return ((int)(value * 100)).ToString() + "%";
                });
            }

            // Added here, so it runs before any listener added later through
            // AddOnBrightnessUpdatedAction.
            AddOnBrightnessUpdatedAction(UpdateBrightness);
            // A profile change reloads every slider from the newly current LED profile.
            ProfileManagement.ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);
            // A device change only refreshes row visibility and the button title; slider values
            // are not reloaded.
            Race_Hub_Scripts.MelteNo.Manager.GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChangedEvent;

            // The visibility state of the brightness menu drives OnSubPanelEnable (true) and
            // OnSubPanelDisable (false).
            UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.LEDMenuBrightness),
                (state) =>
                {
                    if (state.GetState<bool>())
                    {
                        OnSubPanelEnable();
                    }
                    else
                    {
                        OnSubPanelDisable();
                    }
                });
        }

        /// <summary>
        /// Undoes what OnSubPanelEnable changed and halts demo timers that are still pending.
        /// </summary>
        public override void OnSubPanelDisable()
        {
            // Restores the flag demo state saved on enable. If disable runs before any enable,
            // this sets it to false.
            LedMediatorMaster.SetFlagDemoState(greenFlagState);

            // The auto RPM is stopped only while the timer is still tracked. shiftlightDemo is
            // left non-null here, so the next enable restarts the demo.
            if (shiftlightDemo != null)
            {
                CoroutineHandler.StopCoroutineExternal(shiftlightDemo);
                MediatorSteeringWheelMaster.GetShiftLightsMediator().StopAutoRpm();
            }

            // Only the timer is stopped. The LED state is left as it is, and the next enable
            // resets it to IdleNoEffects.
            if (idleModeDemo != null)
            {
                CoroutineHandler.StopCoroutineExternal(idleModeDemo);
            }
        }

        /// <summary>
        /// Prepares the LEDs for editing: it saves and forces the flag demo state and returns to an
        /// idle state with no effects.
        /// </summary>
        public override void OnSubPanelEnable()
        {
            // The current state must be read before it is forced to true, or OnSubPanelDisable
            // would restore true.
            greenFlagState = LedMediatorMaster.GetFlagDemoState();
            LedMediatorMaster.SetFlagDemoState(true);
            // Baseline state. The update methods then switch to Game, Menu or Idle to show the
            // zone being edited.
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.IdleNoEffects);

            // Non-null only when a shift light demo was cut short by a disable, so the demo
            // resumes. Passing false keeps the profile from being saved.
            if (shiftlightDemo != null)
            {
                UpdateBrightnessSteeringwheelShiftLights(false);
            }
        }

        public override void GetSavedSettings()
        {
        }

        /// <summary>
        /// Recomputes the visibility of every device row and the wheel button title after the
        /// connected hardware changes.
        /// </summary>
        private void OnDeviceChangedEvent(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            SetWheelbaseBrightnessState();
            SetPedalsBrightnessState();
            SetSteeringWheelButtonsBrightnessState();
            SetSteeringWheelShiftLightsBrightnessState();
            SetSteeringWheelFlagLightsBrightnessState();
            SetWheelButtonBrightnessTitle();
            SetHandbrakeBrightnessState();
            SetShifterBrightnessState();
        }

        /// <summary>
        /// Picks the button row title from the current wheel's hardware and leaves it unchanged
        /// when the row or the wheel is missing.
        /// </summary>
        private void SetWheelButtonBrightnessTitle()
        {
            SettingExplainerHandler settingExplainerHandler = settingExplainerHandlers.FirstOrDefault(x => x.Key == BrightnessZone.STEERINGWHEEL_BUTTONS).Value;
            RenroTorSteeringWheel renroTorSteeringWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
            if (settingExplainerHandler == null || renroTorSteeringWheel == null) {
                return;
            }

            // A wheel with zero absolute encoders gets InitiumWheelButtonTitle, and any other
            // count gets WheelButtonTitle.
            if (renroTorSteeringWheel.HIODevice.AbsoluteEncoders.Count == 0)
            {
                settingExplainerHandler.SetTitle(InitiumWheelButtonTitle);
            }
            else
            {
                settingExplainerHandler.SetTitle(WheelButtonTitle);
            }
        }

        /// <summary>
        /// The row is shown only when a wheelbase exists, is connected and has LEDs. The &amp;&amp;
        /// order stops the null wheelbase from being dereferenced.
        /// </summary>
        private void SetWheelbaseBrightnessState()
        {
            var isActive = WheelbaseDataMediator.GetCurrentRenroTorWheelbase() != null &&
                           WheelbaseDataMediator.GetCurrentRenroTorWheelbase().connected &&
                           WheelbaseDataMediator.GetCurrentRenroTorWheelbase().HasLEDs();
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.WHEELBASE).Value.gameObject
                .SetActive(isActive);
        }

        private void SetPedalsBrightnessState()
        {
            // Same rule for the pedals: the row is hidden when none are present, they are
            // disconnected, or they have no LEDs.
            var isActive = MediatorPedalsMaster.CurrentPedal != null && MediatorPedalsMaster.CurrentPedal.connected && MediatorPedalsMaster.CurrentPedal.HasLEDs();
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.PEDALS).Value.gameObject
                .SetActive(isActive);
        }
        
        private void SetHandbrakeBrightnessState()
        {
            // Same rule for the handbrake, using its HasLeds check.
            bool isActive = MediatorHandbrakeMaster.CurrentHandbrake != null && MediatorHandbrakeMaster.CurrentHandbrake.connected && MediatorHandbrakeMaster.CurrentHandbrake.HasLeds();
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.HANDBRAKE).Value.gameObject
                .SetActive(isActive);
        }
        
        private void SetShifterBrightnessState()
        {
            // Same rule for the shifter, using its HasLeds check.
            var isActive = MediatorShifterMaster.CurrentShifter != null && MediatorShifterMaster.CurrentShifter.connected && MediatorShifterMaster.CurrentShifter.HasLeds();
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.SHIFTER).Value.gameObject
                .SetActive(isActive);
        }

        private void SetSteeringWheelButtonsBrightnessState()
        {
            // The button row depends on the wheel reporting button LEDs, which is independent of
            // the title chosen in SetWheelButtonBrightnessTitle.
            var isActive = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() != null &&
                           MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel().connected &&
                           MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel().HasButtonLeds();
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.STEERINGWHEEL_BUTTONS).Value.gameObject
                .SetActive(isActive);
        }

        private void SetSteeringWheelShiftLightsBrightnessState()
        {
            // The shift light row depends on the current wheel being connected and reporting shift
            // light LEDs.
            var isActive = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() != null &&
                           MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel().connected &&
                           MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel().HasShiftLightLeds();
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.STEERINGWHEEL_SHIFTLIGHTS).Value.gameObject
                .SetActive(isActive);
        }

        private void SetSteeringWheelFlagLightsBrightnessState()
        {
            // The flag light row depends on the current wheel being connected and reporting flag
            // light LEDs.
            var isActive = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() != null &&
                           MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel().connected &&
                           MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel().HasFlagLightsLeds();
            settingExplainerHandlers.First(x => x.Key == BrightnessZone.STEERINGWHEEL_FLAGLIGHTS).Value.gameObject
                .SetActive(isActive);
        }

        /// <summary>
        /// Reloads the slider of every configured zone, whether or not its row is currently
        /// visible.
        /// </summary>
        private void OnProfileChange()
        {
            foreach (var keyValuePair in settingExplainerHandlers)
            {
                SetSliderValue(keyValuePair.Key);
            }
        }
        
        /// <summary>
        /// Loads one zone's slider from the profile. For device zones nothing happens when no
        /// device of that kind is current, so the slider keeps its old value. Idle mode has no
        /// device check, and a zone missing from the switch is ignored.
        /// </summary>
        private void SetSliderValue(BrightnessZone zone)
        {
            switch (zone)
            {
                case BrightnessZone.WHEELBASE:
                    if (WheelbaseDataMediator.GetCurrentRenroTorWheelbase() != null)
                    {
                        SetSliderValueWheelbase();
                    }
                    break;
                case BrightnessZone.PEDALS:
                    if (MediatorPedalsMaster.CurrentPedal != null)
                    {
                        SetSliderValuePedals();
                    }
                    break;
                case BrightnessZone.STEERINGWHEEL_BUTTONS:
                    if (MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() != null)
                    {
                        SetSliderValueSteeringwheelButtons();
                    }
                    break;
                case BrightnessZone.STEERINGWHEEL_SHIFTLIGHTS:
                    if (MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() != null)
                    {
                        SetSliderValueSteeringwheelShiftLights();
                    }
                    break;
                case BrightnessZone.STEERINGWHEEL_FLAGLIGHTS:
                    if (MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel() != null)
                    {
                        SetSliderValueSteeringwheelFlagLights();
                    }
                    break;
                case BrightnessZone.SHIFTER:
                    if (MediatorShifterMaster.CurrentShifter != null)
                    {
                        SetSliderValueShifter();
                    }
                    break;
                case BrightnessZone.HANDBRAKE:
                    if (MediatorHandbrakeMaster.CurrentHandbrake != null)
                    {
                        SetSliderValueHandbrake();
                    }
                    break;
                case BrightnessZone.IDLE_MODE:
                    SetSliderValueIdleMode();
                    break;
            }
        }

        private void SetSliderValueIdleMode()
        {
            // Reads the idle mode brightness from the profile, or falls back to the master's
            // current value when the profile has no LED settings.
            SliderHandler sliderHandler = settingExplainerHandlers.First(x => x.Key == BrightnessZone.IDLE_MODE).Value.sliderObject
                .GetComponent<SliderHandler>();

            DefaultLEDSerializables settings = ProfileManagement.ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();

            float idleModeBrightnessProfile = LedMediatorMaster.IdleModeBrightness;
            if (settings != null && !settings.IsNull())
            {
                idleModeBrightnessProfile = settings.idleModeBrightness;
            }

            // The raw brightness is normalized against rawRangeMin..rawRangeMax to become a slider
            // position, the reverse of CalculateBrightnessValue.
            float brightnessAsSliderValue = NormalizationUtil.GetNormalizedValue(idleModeBrightnessProfile, rawRangeMin, rawRangeMax, false, false);
            sliderHandler.SetSliderValue(brightnessAsSliderValue, true);

            var enumSetting = SettingsManager.GetEnumSetting<DeviceIdleModeEffect>(RaceHubSettingsEnum.LedIdleMode);
            // The slider can only be used while an idle effect is selected; with
            // DeviceIdleModeEffect.NONE it is greyed out.
            sliderHandler.SetInteractable(enumSetting != DeviceIdleModeEffect.NONE);
        }

        
        /// <summary>
        /// Loads the flag light slider from the profile, or from the steering wheel mediator's
        /// current value when the profile has no settings. Unlike the shift light and button
        /// loaders, it does not push the value anywhere else.
        /// </summary>
        private void SetSliderValueSteeringwheelFlagLights()
        {
            SliderHandler sliderHandler = settingExplainerHandlers.First(x => x.Key == BrightnessZone.STEERINGWHEEL_FLAGLIGHTS).Value.sliderObject
                .GetComponent<SliderHandler>();
            DefaultLEDSerializables settings = ProfileManagement.ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();
            float steeringwheelBrightnessZoneFlagProfile = LedMediatorSteeringWheel.brightnessFlagLeds;
            if (settings != null && !settings.IsNull())
            {
                steeringwheelBrightnessZoneFlagProfile = settings.steeringwheelBrightnessZoneFlag;
            }

            float brightnessAsSliderValue = NormalizationUtil.GetNormalizedValue(steeringwheelBrightnessZoneFlagProfile, rawRangeMin, rawRangeMax, false, false);
            sliderHandler.SetSliderValue(brightnessAsSliderValue, true);
        }
        
        /// <summary>
        /// Loads the shift light slider, then passes the normalized slider value (not the raw one)
        /// to MediatorSteeringWheelMaster.SetShiftLightBrightness.
        /// </summary>
        private void SetSliderValueSteeringwheelShiftLights()
        {
            SliderHandler sliderHandler = settingExplainerHandlers.First(x => x.Key == BrightnessZone.STEERINGWHEEL_SHIFTLIGHTS).Value.sliderObject
                .GetComponent<SliderHandler>();
            DefaultLEDSerializables settings = ProfileManagement.ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();
            float steeringwheelBrightnessZoneRevProfile = LedMediatorSteeringWheel.brightnessRpmLeds;
            if (settings != null && !settings.IsNull())
            {
                steeringwheelBrightnessZoneRevProfile = settings.steeringwheelBrightnessZoneRev;
            }

            float brightnessAsSliderValue = NormalizationUtil.GetNormalizedValue(steeringwheelBrightnessZoneRevProfile, rawRangeMin, rawRangeMax, false, false);
            sliderHandler.SetSliderValue(brightnessAsSliderValue, true);
            MediatorSteeringWheelMaster.SetShiftLightBrightness(brightnessAsSliderValue);
        }
        
        /// <summary>
        /// Loads the button slider, then passes the normalized value to
        /// MediatorSteeringWheelMaster.SetButtonBrightness.
        /// </summary>
        private void SetSliderValueSteeringwheelButtons()
        {
            SliderHandler sliderHandler = settingExplainerHandlers.First(x => x.Key == BrightnessZone.STEERINGWHEEL_BUTTONS).Value.sliderObject
                .GetComponent<SliderHandler>();
            DefaultLEDSerializables settings = ProfileManagement.ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();
            float steeringwheelBrightnessZoneButtonsProfile = LedMediatorSteeringWheel.brightnessButtonLeds;
            if (settings != null && !settings.IsNull())
            {
                steeringwheelBrightnessZoneButtonsProfile = settings.steeringwheelBrightnessZoneButtons;
            }

            float brightnessAsSliderValue = NormalizationUtil.GetNormalizedValue(steeringwheelBrightnessZoneButtonsProfile, rawRangeMin, rawRangeMax, false, false);
            sliderHandler.SetSliderValue(brightnessAsSliderValue, true);
            MediatorSteeringWheelMaster.SetButtonBrightness(brightnessAsSliderValue);
        }
        
        /// <summary>
        /// The wheelbase, pedal, handbrake and shifter loaders share one routine. Each passes its
        /// zone, its device type key in the profile, and its mediator's current brightness as the
        /// fallback.
        /// </summary>
        private void SetSliderValueWheelbase()
        {
            SetSliderValue(BrightnessZone.WHEELBASE, SimDeviceType.Wheelbase, LedMediatorWheelbase.BrightnessLeds);
        }

        private void SetSliderValuePedals()
        {
            SetSliderValue(BrightnessZone.PEDALS, SimDeviceType.Pedal, LedMediatorPedals.BrightnessLeds);
        }
        
        private void SetSliderValueHandbrake()
        {
            SetSliderValue(BrightnessZone.HANDBRAKE, SimDeviceType.Handbrake, LedMediatorHandbrake.BrightnessLeds);
        }
        
        private void SetSliderValueShifter()
        {
            SetSliderValue(BrightnessZone.SHIFTER, SimDeviceType.GearShifter, LedMediatorShifter.BrightnessLeds);
        }

        /// <summary>
        /// Shared loader for devices stored per SimDeviceType. It sets both the slider position and
        /// whether the slider can be used.
        /// </summary>
        private void SetSliderValue(BrightnessZone brightnessZone, SimDeviceType deviceType, float mediatorBrightness)
        {
            SliderHandler sliderHandler = settingExplainerHandlers.First(x => x.Key == brightnessZone).Value.sliderObject
                .GetComponent<SliderHandler>();
            DefaultLEDSerializables settings = ProfileManagement.ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();
            // The mediator's value is used only when the profile has no LED settings. When the
            // profile exists but has no entry for this device type, the lookup yields null and the
            // 1f below applies instead.
            float? brightnessProfile = mediatorBrightness;
            if (settings != null && !settings.IsNull())
            {
                brightnessProfile = settings.deviceDefaultBrightness
                    .FirstOrDefault(x => x.Key == deviceType)?.Value;
            }

            // Example: a profile with no Pedal entry gives 1f, which is the default rawRangeMax,
            // so the slider sits at the top of the range.
            brightnessProfile ??= 1f;

            float brightnessAsSliderValue = NormalizationUtil.GetNormalizedValue((float)brightnessProfile, rawRangeMin, rawRangeMax, false, false);
            sliderHandler.SetSliderValue(brightnessAsSliderValue, true);

            // A missing toggle entry, like missing settings, counts as LEDs on.
            bool? toggleOnProfile = true;
            if (settings != null)
            {
                toggleOnProfile = settings.deviceDefaultLedToggle
                    .FirstOrDefault(x => x.Key == deviceType)?.Value;
            }

            toggleOnProfile ??= true;

            // Assists that are active for this device type also keep the slider usable.
            bool toggleOn = LedMediatorMaster.GetDeviceAnyAssistsState(deviceType);

            // The slider is disabled only when the profile toggle is off and no assist is active.
            // For example, toggle false with no assists makes it non-interactable.
            sliderHandler.SetInteractable((bool)toggleOnProfile || toggleOn);
        }


        /// <summary>
        /// Brightness listener added in Init. It routes a slider change to the matching zone's
        /// update method, where isOnEnd true (drag release) also saves the profiles.
        /// </summary>
        public void UpdateBrightness(BrightnessZone zone, bool isOnEnd)
        {
            switch (zone)
            {
                case BrightnessZone.WHEELBASE:
                    UpdateBrightnessWheelbase(isOnEnd);
                    break;
                case BrightnessZone.PEDALS:
                    UpdateBrightnessPedals(isOnEnd);
                    break;
                case BrightnessZone.STEERINGWHEEL_BUTTONS:
                    UpdateBrightnessSteeringwheelButtons(isOnEnd);
                    break;
                case BrightnessZone.STEERINGWHEEL_SHIFTLIGHTS:
                    UpdateBrightnessSteeringwheelShiftLights(isOnEnd);
                    break;
                case BrightnessZone.STEERINGWHEEL_FLAGLIGHTS:
                    UpdateBrightnessSteeringwheelFlagLights(isOnEnd);
                    break;
                case BrightnessZone.SHIFTER:
                    UpdateBrightnessShifter(isOnEnd);
                    break;
                case BrightnessZone.HANDBRAKE:
                    UpdateBrightnessHandbrake(isOnEnd);
                    break;
                case BrightnessZone.IDLE_MODE:
                    UpdateBrightnessIdleMode(isOnEnd);
                    break;
            }
        }

        /// <summary>
        /// Applies the idle brightness and shows the idle effect for a while. Every tick restarts
        /// the timer, so the demo ends 5 seconds after the last change.
        /// </summary>
        private void UpdateBrightnessIdleMode(bool isOnEnd)
        {
            SliderHandler sliderHandler = settingExplainerHandlers.First(x => x.Key == BrightnessZone.IDLE_MODE).Value.sliderObject
                .GetComponent<SliderHandler>();
            LedMediatorMaster.IdleModeBrightness = CalculateBrightnessValue(sliderHandler.sliderValue);
            // Switching to Idle makes the idle effect visible at the new brightness.
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Idle);

            if (idleModeDemo != null)
            {
                CoroutineHandler.StopCoroutineExternal(idleModeDemo);
            }

            // The coroutine handle only arrives through this callback, which is why it is stored
            // here and not taken from a return value.
            Action<Coroutine> coroutineCallback = (coroutine) => { idleModeDemo = coroutine; };
            CoroutineHandler.StartCoroutineExternalWithAction(IdleModeDemoTimer(), coroutineCallback);

            // Profiles are updated only when the drag is released, not on every tick.
            if (isOnEnd)
            {
                LedMediatorMaster.ProfilesUpdated();
            }
        }
        
        /// <summary>
        /// Ends the idle demo by returning to the no-effects baseline after 5 seconds.
        /// </summary>
        IEnumerator IdleModeDemoTimer()
        {
            yield return new WaitForSeconds(5f);
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.IdleNoEffects);
        }

        /// <summary>
        /// Applies the flag light brightness, switches to Game state and plays the flag demo on
        /// every tick so the change can be seen.
        /// </summary>
        private void UpdateBrightnessSteeringwheelFlagLights(bool isOnEnd)
        {
            SliderHandler sliderHandler = settingExplainerHandlers.First(x => x.Key == BrightnessZone.STEERINGWHEEL_FLAGLIGHTS).Value.sliderObject
                .GetComponent<SliderHandler>();
            LedMediatorSteeringWheel.brightnessFlagLeds = CalculateBrightnessValue(sliderHandler.sliderValue);
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
            LedMediatorMaster.PlaySteeringWheelFlagDemo();

            if (isOnEnd)
            {
                LedMediatorMaster.ProfilesUpdated();
            }
        }
        
        /// <summary>
        /// Applies the shift light brightness and runs an automatic RPM sweep in Menu state. The
        /// sweep stops 5 seconds after the last change.
        /// </summary>
        private void UpdateBrightnessSteeringwheelShiftLights(bool isOnEnd)
        {
            SliderHandler sliderHandler = settingExplainerHandlers.First(x => x.Key == BrightnessZone.STEERINGWHEEL_SHIFTLIGHTS).Value.sliderObject
                .GetComponent<SliderHandler>();
            LedMediatorSteeringWheel.brightnessRpmLeds = CalculateBrightnessValue(sliderHandler.sliderValue);
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Menu);

            MediatorSteeringWheelMaster.GetShiftLightsMediator().StartAutoRpm();

            // Any pending timer is stopped first, so only one timer controls when the sweep stops.
            if (shiftlightDemo != null)
            {
                CoroutineHandler.StopCoroutineExternal(shiftlightDemo);
            }

            Action<Coroutine> coroutineCallback = (coroutine) => { shiftlightDemo = coroutine; };
            CoroutineHandler.StartCoroutineExternalWithAction(ShiftlightDemoTimer(), coroutineCallback);

            if (isOnEnd)
            {
                LedMediatorMaster.ProfilesUpdated();
            }
        }

        /// <summary>
        /// Stops the sweep after 5 seconds and clears the handle, so disable and enable treat the
        /// demo as finished.
        /// </summary>
        IEnumerator ShiftlightDemoTimer()
        {
            yield return new WaitForSeconds(5f);
            MediatorSteeringWheelMaster.GetShiftLightsMediator().StopAutoRpm();
            shiftlightDemo = null;
        }
        
        /// <summary>
        /// Applies the button brightness in Game state. Unlike the shift and flag lights, no demo
        /// is started.
        /// </summary>
        private void UpdateBrightnessSteeringwheelButtons(bool isOnEnd)
        {
            SliderHandler sliderHandler = settingExplainerHandlers.First(x => x.Key == BrightnessZone.STEERINGWHEEL_BUTTONS).Value.sliderObject
                .GetComponent<SliderHandler>();
            LedMediatorSteeringWheel.brightnessButtonLeds = CalculateBrightnessValue(sliderHandler.sliderValue);
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);

            if (isOnEnd)
            {
                LedMediatorMaster.ProfilesUpdated();
            }
        }

        /// <summary>
        /// Writes the raw wheelbase brightness and switches to Game state so it shows.
        /// </summary>
        public void UpdateBrightnessWheelbase(bool isOnEnd)
        {
            SliderHandler sliderHandler = settingExplainerHandlers.First(x => x.Key == BrightnessZone.WHEELBASE).Value.sliderObject
                .GetComponent<SliderHandler>();
            LedMediatorWheelbase.BrightnessLeds = CalculateBrightnessValue(sliderHandler.sliderValue);
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);

            if (isOnEnd)
            {
                LedMediatorMaster.ProfilesUpdated();
            }
        }
        
        /// <summary>
        /// Writes the raw pedal brightness and switches to Game state.
        /// </summary>
        public void UpdateBrightnessPedals(bool isOnEnd)
        {
            SliderHandler sliderHandler = settingExplainerHandlers.First(x => x.Key == BrightnessZone.PEDALS).Value.sliderObject
                .GetComponent<SliderHandler>();
            LedMediatorPedals.BrightnessLeds = CalculateBrightnessValue(sliderHandler.sliderValue);
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);

            if (isOnEnd)
            {
                LedMediatorMaster.ProfilesUpdated();
            }
        }
        
        /// <summary>
        /// Writes the raw handbrake brightness, then sends the existing base colour again after the
        /// brightness change.
        /// </summary>
        public void UpdateBrightnessHandbrake(bool isOnEnd)
        {
            SliderHandler sliderHandler = settingExplainerHandlers.First(x => x.Key == BrightnessZone.HANDBRAKE).Value.sliderObject
                .GetComponent<SliderHandler>();
            LedMediatorHandbrake.BrightnessLeds = CalculateBrightnessValue(sliderHandler.sliderValue);
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
            LedMediatorHandbrake.SetBaseColor(LedMediatorHandbrake.BaseColor);

            if (isOnEnd)
            {
                LedMediatorMaster.ProfilesUpdated();
            }
        }
        
        /// <summary>
        /// Writes the raw shifter brightness, then sends the existing base colour again, in the
        /// same way as the handbrake.
        /// </summary>
        public void UpdateBrightnessShifter(bool isOnEnd)
        {
            SliderHandler sliderHandler = settingExplainerHandlers.First(x => x.Key == BrightnessZone.SHIFTER).Value.sliderObject
                .GetComponent<SliderHandler>();
            LedMediatorShifter.BrightnessLeds = CalculateBrightnessValue(sliderHandler.sliderValue);
            LedMediatorMaster.ChangeDesiredMediatorState(LedMediatorState.Game);
            LedMediatorShifter.SetBaseColor(LedMediatorShifter.BaseColor);

            if (isOnEnd)
            {
                LedMediatorMaster.ProfilesUpdated();
            }
        }

        /// <summary>
        /// Maps a 0..1 slider value onto rawRangeMin..rawRangeMax. The loaders use
        /// GetNormalizedValue with the same range, so changing either bound affects both
        /// directions.
        /// </summary>
        public float CalculateBrightnessValue(float normalizedSliderValue)
        {
            return NormalizationUtil.GetRawValue(normalizedSliderValue, rawRangeMin, rawRangeMax, false);
        }

        /// <summary>
        /// Action subscribe to know when brightness is updated
        /// </summary>
        /// <param name="action">bool = was changed on end</param>
        public void AddOnBrightnessUpdatedAction(Action<BrightnessZone, bool> action)
        {
            // No duplicate check is made, so an action added twice runs twice on each change.
            brightnessUpdatedActions.Add(action);
        }
    }
}
