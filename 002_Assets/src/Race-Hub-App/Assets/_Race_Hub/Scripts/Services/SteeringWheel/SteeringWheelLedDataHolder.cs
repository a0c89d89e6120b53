using System;
using System.Collections.Generic;
using System.Linq;
using DeviceProgramming;
using JetBrains.Annotations;
using Mediators.LedRendering;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.TemporaryObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.XML.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using UnityEngine;

namespace Race_Hub_Scripts.Services.SteeringWheel
{
    /// <summary>
    /// Holds the wheel's LED, button, switch and encoder data and picks how the RPM LEDs are
    /// driven. It subscribes to a static event, so Dispose must be called or GlobalData keeps this
    /// object alive.
    /// </summary>
    public class SteeringWheelLedDataHolder: IDisposable
    {
        public SteeringWheelLedDataHolder(RenroTorSteeringWheel steeringWheel)
        {
            //Different objects contain the different types of leds and buttons
            HIO_Device hioDevice = steeringWheel.HIODevice;
            // These lists belong to the HIO device, so changes made here show up wherever that
            // device is read.
            ledsRpm = hioDevice.LEDsRPM;
            ledsFlag = hioDevice.LEDsFlag;
            buttons = hioDevice.Buttons;
            rockerSwitches = hioDevice.RockerSwitches;
            absoluteEncoders = hioDevice.AbsoluteEncoders;

            ledsRpmAuto = new List<HIO_RPMLED>();
            // ledsRpmAuto gets a new HIO_RPMLED for each entry. Its count always equals ledsRpm,
            // and the index loops below rely on that.
            foreach (var hioRpmLed in ledsRpm)
            {
                ledsRpmAuto.Add(new HIO_RPMLED(hioRpmLed));
            }

            GlobalData.SimRunningChangedEvent += OnSimRunningChangedEvent;
        }

        #region Sim control properties

        private bool simPitLimiterLast;

        public bool pitLimiterEnabled;

        #endregion

        #region OSP color settingss

        public float OSPAudioVolume;
        public Color ActiveOSPColor;

        #endregion


        #region Profile setting

        private bool _profileOverridesSimControl;
        public bool ProfileOverridesSimControl
        {
            get => _profileOverridesSimControl;
            set
            {
                // An unchanged value returns early, so the mode is not recomputed and
                // RpmModeChangedEvent does not fire again.
                if (value == _profileOverridesSimControl)
                {
                    return;
                }

                _profileOverridesSimControl = value;
                SetRpmControlModeBasedOnRunningSim();
            }
        }


        private Mediators.SteeringWheel.ShiftLightDropdownSettings _shiftLightDropdownSetting;

        public Mediators.SteeringWheel.ShiftLightDropdownSettings ShiftLightDropdownSetting
        {
            get => _shiftLightDropdownSetting;
            set
            {
                if (value == _shiftLightDropdownSetting)
                {
                    return;
                }

                _shiftLightDropdownSetting = value;
                // The mode and the auto LED values are recomputed before the event is raised, so
                // listeners read values that already use the new ruleset.
                SetRpmControlModeBasedOnRunningSim();
                OnShiftLightDropdownSettingChangedEvent();
            }
        }
        
        public RpmLedControlMode RpmLedControlMode => _rpmLedControlMode;

        public bool FlashAtOsp { get; set; }
        public bool SmoothTransitionMode { get; private set; }
        
        private static readonly Color whiteHalf = new Color(0.5f, 0.5f, 0.5f);
        private static readonly Color whiteLow = new Color(0.2f, 0.2f, 0.2f);
        private static readonly Color greenLow = new Color(0f,0.2f,0f);
        
        public static readonly Color assOrange = new Color(1,0.482352948f,0);
        /// <summary>
        /// Each channel is half of assOrange: 0.5, about 0.241 and 0.
        /// </summary>
        private static readonly Color assOrangeHalf = new Color(assOrange.r*0.5f, assOrange.g*0.5f, assOrange.b*0.5f);

        #endregion

        #region Sim control

        public OSPModeType OspMode { get; private set; }
        
        private RpmLedControlMode _rpmLedControlMode;
        private ConnectionState _connectionState;
        private bool connectionStateChanged = false;

        private bool debugLedStateOverride = false;
        private DateTime debugLedStateOverrideTime;
        #endregion

        #region Private data lists

        /// <summary>
        /// Reference to the leds data list command position elements
        /// </summary>        
        [NotNull] private readonly List<HIO_RPMLED> ledsRpm;
        /// <summary>
        /// Copy of the above leds. These are used to enable/disable simple auto control of the wheel leds
        /// </summary>
        [NotNull] private readonly List<HIO_RPMLED> ledsRpmAuto;
        /// <summary>
        /// We dont have any manual controls for flag leds. These are automatically set by the rule module
        /// </summary>
        [NotNull] private readonly List<HIO_FlagLED> ledsFlag;
        /// <summary>
        /// Reference to the former button groups and their LEDs
        /// </summary>
        [NotNull] private readonly List<HIO_Button> buttons;
        /// <summary>
        /// Reference to the rocker switches and their LEDS
        /// </summary>
        [NotNull] private readonly List<HIO_RockerSwitch> rockerSwitches;
        /// <summary>
        /// Reference to the absolute decoders. Each digit has it's own group with LEDs
        /// </summary>
        [NotNull] private readonly List<HIO_AbsoluteEncoder> absoluteEncoders;
        
        #endregion
        
        #region Events

        public event EventHandler RpmModeChangedEvent;
        public event EventHandler SmoothTransitionModeChangedEvent;
        public event EventHandler ShiftLightDropdownSettingChangedEvent;
        public event EventHandler<OSPModeType> OSPModeChangedEvent;

        private void OnSimRunningChangedEvent(object sender, Sim_ID simID)
        {
            //Only act when a sim is selected
            //Sim ID is not necessarily updated on a sim disconnect to show the last known sim
            if (simID == Sim_ID.None)
            {
                return; 
            }
            
            SetRpmControlModeBasedOnRunningSim();
        }
        
        public float GetMaxBlinkValueForCurrentControlMode()
        {
            // Only profile override reads the user's LEDs; every other mode reads the auto copies.
            // Max throws if the list is empty.
            if (_rpmLedControlMode == RpmLedControlMode.ProfileOverride)
            {
                return ledsRpm.Max(x => x.BlinkLimit);
            }
            
            return ledsRpmAuto.Max(x => x.BlinkLimit); 
        }
        
        /// <summary>
        /// Setting the same mode again still recomputes values and raises RpmModeChangedEvent.
        /// </summary>
        public void SetRpmLedControlMode(RpmLedControlMode mode)
        {
            _rpmLedControlMode = mode;
            SetRpmLedValuesForControlMode();
            
            //Update led mediator
            LedMediatorSteeringWheel.RpmLedControlMode = mode;
        }
        
        public void SetRpmLedValues(int index, float activeValue, float blinkLimit)
        {
            //This is used to set led values directly from preset position elements
            if (index >= ledsRpm.Count)
                return; //should not happen
            if (index < 0)  return; //should not happen
            HIO_RPMLED ledInfoRpm = ledsRpm[index];

            // When both limits already match within 1e-5 the setters are skipped.
            if (Math.Abs(ledInfoRpm.ActiveLimit - activeValue) < 0.00001f
                && Math.Abs(ledInfoRpm.BlinkLimit - blinkLimit) < 0.00001f)
            {
                return;
            }

            ledInfoRpm.SetLimitActive(activeValue);
            ledInfoRpm.SetLimitBlink(blinkLimit);
        }
        
        public bool IsRpmBlinkEnabled()
        {
            return (OspMode != OSPModeType.Disable);
        }

        public void SetRpmBlinkLimits(float blinkLimit)
        {
            SetAllRpmLedBlinkLimits(blinkLimit);
        } 
        
        public void SetSmoothTransitionMode(bool state)
        {
            SmoothTransitionMode = state;
            OnSmoothTransitionModeChangedEvent();
        }
        
        public void SetOSPMode(OSPModeType modeType)
        {
            OspMode = modeType;
            OnOspModeChangedEvent();
        }
        /// <summary>
        /// Automatically sets the RPM LED control mode based on the running sim plugin and it's capabilities
        /// </summary>
        public void SetRpmControlModeBasedOnRunningSim()
        {
            // Priority order: profile override, then the Test sim, then a sim that provides
            // OrigRevPercent, then presets.
            if (_profileOverridesSimControl)
            {
                //Force override based on profile setting
                SetRpmLedControlMode(RpmLedControlMode.ProfileOverride);
                return;
            }
            
            var simID = GlobalData.SimRunning;
            //Connected to test
            if(simID == Sim_ID.Test)
            {
                //Test sim always uses sim control
                SetRpmLedControlMode(RpmLedControlMode.SimControl);
                return;
            }
            
            var dataDictionaryLocal = GlobalData.GetDataDictionary(simID);
            // A null dictionary with Sim_ID.None is allowed and falls through to presets.
            // ContainsKey below is only reached for a sim other than None, whose dictionary is
            // non-null here.
            if (dataDictionaryLocal == null && simID != Sim_ID.None)
            {
                //This happens only if something is wrong in the code. Meaning a new sim was selected without it being in code
                ErrorInformer.AddMessageWithTrace($"No available data dictionary for sim ID: {simID}", Environment.StackTrace);
                // Returns without changing the mode, so the previous mode stays active.
                return;
            } 
            
            //Disconnected from a sim, but still connected to the app
            //Enable preset mode
            //If not Test or a running sim. Only interpretation is that we are disconnected but the app connection is active.
            //In this case we set the running sim ID to None;
            if (simID != Sim_ID.None)
            {
                if(dataDictionaryLocal.ContainsKey(KeyShort.OrigRevPercent))
                {
                    //This signal exists. It can be used to control the LEDs
                    SetRpmLedControlMode(RpmLedControlMode.SimControl);
                    return;
                }
            }
            
            //Fallback option for control. Use presets for LETs when not controlled from the sim
            SetRpmLedControlMode(RpmLedControlMode.Preset);
        }

        /// <summary>
        /// Applies led control values to the local led data lists
        /// </summary>
        private void SetRpmLedValuesForControlMode(Guid profileGuid = new Guid())
        {
            // Note: The below methods do not update the device with any information. Another process does this.

            switch (_rpmLedControlMode)
            {
                case RpmLedControlMode.ProfileOverride:
                    // Callers in this class pass no guid, so in profile override mode the values
                    // in ledsRpm are left as they are.
                    if (profileGuid != Guid.Empty)
                    {
                        SetRpmLedValuesFromProfile(profileGuid);
                    }

                    break;
                case RpmLedControlMode.SimControl:
                    SetRpmLedValuesForSimControlMode();
                    break;

                case RpmLedControlMode.Preset:
                    SetRpmLedValuesFromPreset();
                    break;

                default:
                    // A new RpmLedControlMode value must get a case here, or every mode change
                    // throws.
                    throw new ArgumentOutOfRangeException();
            }

            OnRpmModeChangedEvent();
        }

        private void SetRpmLedValuesFromProfile(Guid guid)
        {
            //Get the XML active profile leds
            RenroTorSteeringWheelProfileXML profile = SteeringWheelProfileManager.GetProfile(guid);

            //Set the currently playing values. Usually done when a profile is set
            for (int i = 0; i < ledsRpm.Count; i++)
            {
                HIO_RPMLED currentLed = ledsRpm[i];

                // A profile with fewer LEDs than the wheel leaves the remaining wheel LEDs
                // unchanged.
                if (i >= profile.rpmLeds.Length)
                {
                    //We have no more leds in the profile but more are left on the wheel
                    return;
                }

                RpmLedXML rpmLedSource = profile.rpmLeds[i];

                //Copy data
                currentLed.SetLimitActive(rpmLedSource.activeLimit);
                currentLed.SetLimitBlink(rpmLedSource.blinkLimit);
                currentLed.SetColorActive(rpmLedSource.activeColor.color);
                currentLed.SetColorBlink(rpmLedSource.blinkColor.color);
            }
        }

        private void SetRpmLedValuesForSimControlMode()
        {
            var numLeds = ledsRpmAuto.Count;
            // Evenly spaced thresholds ending at 1. For example, 4 LEDs give a step of 0.25 and
            // values 0.25, 0.5, 0.75 and 1.0. With 0 LEDs the loop does not run.
            var step = 1.0f / numLeds;

            var rpmValues = new float[numLeds];
            
            for (var i = 0; i < ledsRpm.Count; i++)
            {
                rpmValues[i] = step * (i + 1);
            }

            // Using the plugins own settings, the blink limit value can now be set to 1.1f to effectively disable the flash
            const float blinkValue = 1.1f;
            // 1.1 is above the highest threshold of 1.0.
            SetRpmLedAutoValues(rpmValues, blinkValue);
        }
        
        private void SetRpmLedValuesFromPreset()
        {
            ShiftLightPresetLinear presetLinear = ShiftLightPresetService.GetLinearPreset(GlobalData.SimRunning);

            // The preset must return at least as many values as there are LEDs, or
            // SetRpmLedAutoValues throws while indexing.
            float[] rpmValues = presetLinear.GetValues(ledsRpmAuto.Count);
            float blinkValue = presetLinear.BlinkValue;
            //Value is between 0 and 1
            SetRpmLedAutoValues(rpmValues, blinkValue);
        }
        
        private void SetRpmLedAutoValues(float[] activeValues, float blinkLimit)
        {
            for (int i = 0; i < ledsRpm.Count; i++)
            {
                HIO_RPMLED hioLed = ledsRpm[i];
                HIO_RPMLED hioLedAuto = ledsRpmAuto[i];

                // All settings, including colors, are copied from the user's LED first. Only the
                // two limits are then replaced, so auto mode keeps the user's colors.
                hioLedAuto.SetValuesFromOther(hioLed);
                
                hioLedAuto.SetLimitActive(activeValues[i]);
                hioLedAuto.SetLimitBlink(blinkLimit);
            }
            
            //Sets values for each LED using the preset values. The preset value is a group level preset value.
            SliderGroupRuleset sliderGroupRuleset = SliderGroupRuleset.GetRulesetFromShiftLightSetting(ShiftLightDropdownSetting);
            // With no ruleset for the dropdown setting, the plain left-to-right values are kept.
            if(sliderGroupRuleset == null)
                return;
            
            //Combine rulesets by slider group
            List<float> valuesRuleSetFromLeftToRight = ledsRpmAuto.Select(x => x.ActiveLimit).ToList();
            // The converted list must have at least ledsRpmAuto.Count entries for the loop below.
            valuesRuleSetFromLeftToRight = sliderGroupRuleset.ConvertValuesFromLeftToRightToRuleset(valuesRuleSetFromLeftToRight);
            
            //Set the active values to the new converted values
            for (int i = 0; i < ledsRpmAuto.Count; i++)
            {
                ledsRpmAuto[i].SetLimitActive(valuesRuleSetFromLeftToRight[i]);
            }
        }

        private void SetAllRpmLedBlinkLimits(float blinkLimit)
        {
            //We need to get blink limit from values a user can change directly in the profile.

            foreach (var hioLed in ledsRpm)
            {
                hioLed.SetLimitBlink(blinkLimit); 
            }

            // Re-applying the mode copies the new blink limits into the auto LEDs and raises
            // RpmModeChangedEvent.
            SetRpmLedValuesForControlMode();
        }

        /// <summary>
        /// Sets the RPM led colors as requested from the properties UI under the device properties
        /// </summary>
        public void SetRpmLedColor(int index, Color activeColor)
        {
            //This is used to set led color values directly from preset position elements
            if (index >= ledsRpm.Count)
                return; //should not happen
            if (index < 0) return; //should not happen
            HIO_RPMLED ledInfoRpm = ledsRpm[index];

            ledInfoRpm.SetColorActive(activeColor);
            // Pit limiter colors follow the active color, so they are refreshed right after it
            // changes.
            ledInfoRpm.SetPitLimiterColorsFromIndex();
            
            // Re-applies the mode so the auto copies take on the new color, then resets LED
            // priorities in the mediator.
            SetRpmLedValuesForControlMode();
            
            LedMediatorSteeringWheel.ResetRpmLedPriorities();
        }

        /// <summary>
        /// Sets the RPM LED blink colors
        /// </summary>
        public void SetRpmLedBlinkColor(int index, Color blinkColor)
        {
            //This is used to set led color values directly from preset position elements
            if (index >= ledsRpm.Count)
                return; //should not happen
            if (index < 0) return; //should not happen
            HIO_RPMLED ledInfoRpm = ledsRpm[index];

            ledInfoRpm.SetColorBlink(blinkColor);
            
            SetRpmLedValuesForControlMode();
            
            LedMediatorSteeringWheel.ResetRpmLedPriorities();
        }

        /// <summary>
        /// Sets the push button led colors for the pressed state and default
        /// default state color is right. pressed state is left
        /// </summary>
        public void SetPushButtonLedColor(int index, Color activeColor, Color inactiveColor)
        {
            if (index >= buttons.Count)
                return; //should not happen
            if (index < 0) return; //should not happen
            HIO_Button buttonActive = buttons[index];
            
            // The argument order is swapped here: the callee takes the default (inactive) color
            // first and the pressed (active) color second.
            buttonActive.SetDefaultAndPressedColors(inactiveColor, activeColor);
        }
        
        /// <summary>
        /// When inactiveColor is left out it is default(Color), which is all zeros.
        /// </summary>
        public void SetSwitchLedColor(int index, Color activeColor, Color inactiveColor = default)
        {
            if (index < 0)
            {
                ErrorInformer.AddMessageWithTrace($"Index for switch led group was negative: {index}." +
                                                  $"This is not allowed", null);
                return;
            }
            
            if (index >= rockerSwitches.Count)
            {
                ErrorInformer.AddMessageWithTrace($"Index for switch led group was too large: {index}." +
                                                  $"Number of groups is {rockerSwitches.Count}", null);
                return;
            }
            
            rockerSwitches[index].SetDefaultAndPressedColors(inactiveColor, activeColor);
        }
        
        public void SetAbsoluteEncoderLedsColor(int index, LedColor colorDefault)
        {
            // Only the upper bound is checked here.
            if (index >= absoluteEncoders.Count)
            {
                // The UI does not control this first item so we should not see this exception
                ErrorInformer.AddMessageWithTrace($"SetAbsoluteEncoderLedsColor - index of {index} is too large." +
                                                  $" Number of absolute encoders is {absoluteEncoders.Count}", Environment.StackTrace);
                return;
            }
            absoluteEncoders[index].SetColorDefault(colorDefault.color);
        }

        /// <returns>Returns a copy of the rpm led controls</returns>
        public List<HIO_RPMLED> GetRpmLedGroupAutoControl()
        {
            // This returns the live ledsRpmAuto list, not a new list, so changes by the caller
            // affect this holder.
            return ledsRpmAuto;
        }

        #endregion

        #region Protected event functions

        protected virtual void OnRpmModeChangedEvent()
        {
            RpmModeChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSmoothTransitionModeChangedEvent()
        {
            SmoothTransitionModeChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShiftLightDropdownSettingChangedEvent()
        {
            ShiftLightDropdownSettingChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnOspModeChangedEvent()
        {
            OSPModeChangedEvent?.Invoke(this, OspMode);
        }

        #endregion

        public void Dispose()
        {
            // Unsubscribing from the static event stops GlobalData from calling into a disposed
            // holder. Nulling the events drops all subscribers.
            GlobalData.SimRunningChangedEvent -= OnSimRunningChangedEvent;
            RpmModeChangedEvent = null;
            ShiftLightDropdownSettingChangedEvent = null;
            SmoothTransitionModeChangedEvent = null;
            OSPModeChangedEvent = null;
        }
    }
}
