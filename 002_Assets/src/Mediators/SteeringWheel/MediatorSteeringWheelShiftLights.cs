/*
 * Drives the shift-light settings panel for the current steering wheel. Init wires the dropdowns,
 * sliders, LED selector rows, toggles and buttons to handlers. When the master mediator reports a
 * new wheel, OnNewSteeringWheel sizes the per-LED controls and GetSavedSettings pushes the stored
 * LedDataHolder values into them. Each handler writes its change into steeringWheel.LedDataHolder,
 * refreshes the hardware through LedMediatorSteeringWheel and asks the master to save the profile.
 * While the sub-panel is shown, the AutoRpm coroutine sweeps a demo RPM value through the active
 * and blink limits; it is steered by the shared flags autoRpmReset and stopAutoRpm.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Display;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SteeringWheel;
using Race_Hub_Scripts.MelteNo.XML;
using Mediators.LedRendering;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;
using UtilsGeneric;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;

// ReSharper disable StringLiteralTypo
namespace Mediators.SteeringWheel
{
    /// <summary>
    /// Sub-panel mediator whose references and tuning values are assigned as serialized fields; the
    /// steeringWheel field stays null until a wheel is reported, and most handlers return early
    /// while it is null.
    /// </summary>
    [Serializable]
    public class MediatorSteeringWheelShiftLights : SubPanelMediatorBase
    {
        //
        // Fields
        // ---------------------------------------------------------------------

        [SerializeField] private MediatorSteeringWheelMaster masterMediator;
        [SerializeField] private GameObject                  panelGameObject;

        // Dropdown Menu handling
        [SerializeField] private DropDownMenuHandler dropdownMenu;
        /// <summary>
        /// Each pair adds one item to dropdownMenu in list order: the key is the shown label and
        /// the value is passed as the item's extra argument. Because order gives the item index,
        /// and that index is cast to ShiftLightDropdownSettings, the list order must follow the
        /// enum.
        /// </summary>
        [SerializeField]
        private List<SerializableKeyValuePair<LocalizedString, LocalizedString>> dropDownItemNames;

        // LED Related fields
        [SerializeField] private SliderHandler    ledBrightnessSlider;
        /// <summary>
        /// Colour palette row: picking an entry here colours the currently selected LEDs of
        /// ledSelectorGroupRPM (see OnColorPicked).
        /// </summary>
        [SerializeField] private LEDSelectorGroup ledSelectorGroup;
        /// <summary>
        /// Palette for the OSP blink colour; a pick goes to OnColorPickedOSP.
        /// </summary>
        [SerializeField] private LEDSelectorGroup ledSelectorGroupOSPFlash;
        /// <summary>
        /// Row that shows the chosen OSP blink colour on every selector; it starts clear in
        /// SetupLedSelectorGroups.
        /// </summary>
        [SerializeField] private LEDSelectorGroup ledSelectorGroupOSPFlashColor;
        /// <summary>
        /// One selector per RPM LED, rebuilt in SetupLedSelectorGroupRev from the wheel's LEDsRPM
        /// count; a selector's index is the LED index.
        /// </summary>
        [SerializeField] private LEDSelectorGroup ledSelectorGroupRPM;
        /// <summary>
        /// Mirrors LedDataHolder.ProfileOverridesSimControl: on means the slider values are used
        /// instead of the sim's automatic values.
        /// </summary>
        [SerializeField] private ToggleButtonHandler manualRpmSetupToggle;

        // When Pit Limiter was toggled
        [SerializeField] private ToggleButtonHandler togglePitlimiterEnable;
        /// <summary>
        /// Passed to SetSliderValuesExponential when the exponential preset button is pressed.
        /// </summary>
        [SerializeField] private float exponentialGamma = 2.0f;
        [SerializeField] private float exponentialInverseGamma = 1.5f;

        [SerializeField] private ToggleButtonHandler smoothModeToggle;
        /// <summary>
        /// Lower end passed to NormalizationUtil.GetRawValue when the brightness slider value is
        /// mapped to LedMediatorSteeringWheel.brightnessRpmLeds, so the slider's zero maps to this
        /// factor rather than to darkness.
        /// </summary>
        [SerializeField] private float brightnessMinFactor = 0.3f;
        [SerializeField] private RadioButtonGroup _radioButtonGroupOSP;
        [SerializeField] private SliderGroupHandler revLightSliderGroup;
        /// <summary>
        /// Percent added to the highest stored blink limit when blink is off, e.g. 0.80 + 1 / 100 =
        /// 0.81 as the suggested blink value.
        /// </summary>
        [SerializeField] private float blinkLimitOffset = 1.0f; // in percentages
        [SerializeField] private SliderHandler blinkValueSliderHandler;
        [SerializeField] private GameObject blinkValueLine;

        // Buttons
        [SerializeField] private Button deselectAllButton;

        [SerializeField] private Button linearizeButton;
        [SerializeField] private Button exponentialButton;
        [SerializeField] private Button exponentialInverseButton;

        /// <summary>
        /// Enabled only while the manual override is off, via SetCanvasGroupsEnabledState; null
        /// entries are skipped.
        /// </summary>
        [SerializeField] private CanvasGroup[] canvasGroupSliderHolders;
        [SerializeField] private CanvasGroup   canvasGroupBlinkSlider;
        [SerializeField] private CanvasGroup   canvasGroupSimHubMode;

        [SerializeField] private LedLightColorHandler ledLightColorHandler;
        [SerializeField] private LedLightColorHandler ledLightColorHandlerForOSPBlink;

        /// <summary>
        /// Colours written into both palettes by SetupLedSelectorGroups.
        /// </summary>
        [SerializeField] private List<Color> defaultGroupColors;

        // OSP SOUND FIELDS
        [SerializeField] private SliderHandler          sliderOSPSound;
        [SerializeField] private DropDownMenuHandler    dropdownOSPSoundSelector; // has to parse through all the display layout, to find the sound elements, when new device is being selected
        /// <summary>
        /// Index i here matches item i of dropdownOSPSoundSelector, because BuildDropDownMenus adds
        /// one item per sound in list order.
        /// </summary>
        [SerializeField] private List<DisplayLayoutElementSound> OSPSounds; // list storing all Sounds inside display layout - as the OSP might not be all on one device!!
        /// <summary>
        /// Blink limit as last accepted by HandleBlinkValueSliderChanged: never below the highest
        /// rev slider, at most 1, rounded to two decimals. SetRpmLedValues passes it to each LED,
        /// and AutoRpm uses it in manual mode.
        /// </summary>
        float                   blinkLimitValidatedLast; // the last safe value for blink value

        /// <summary>
        /// True while an AutoRpm coroutine runs; a second start exits at once, so only one sweep
        /// drives the demo value.
        /// </summary>
        bool   autoRpmRunning = false;
        Color  selectedBlinkColor;
        /// <summary>
        /// Per-frame step of the demo sweep, recomputed on each AutoRpm iteration.
        /// </summary>
        [SerializeField] float  rpmDeltaCalculated;
        /// <summary>
        /// Set by ResetAutoRpm; AutoRpm restarts its sweep from zero on its next iteration and
        /// clears the flag.
        /// </summary>
        [SerializeField] bool   autoRpmReset;
        /// <summary>
        /// Set by StopAutoRpm; AutoRpm reads it on its next iteration, clears the demo values and
        /// ends.
        /// </summary>
        bool                    stopAutoRpm;
        /// <summary>
        /// True right after a palette colour is picked; OnLEDSelectorClick then makes the clicked
        /// LED the only selected one. CheckDeselectButtonState clears it.
        /// </summary>
        [SerializeField] bool   newColorSelected;

        /// <summary>
        /// Seconds the demo takes to cross the span between the lowest and highest active limits.
        /// With a span of 0.5 and a 0.016 s frame, the step is 0.5 / 0.01 * 0.016 = 0.8 per frame.
        /// </summary>
        [SerializeField] private float rpmCycleTimeSec = 0.01f;
        [SerializeField] private float waitTimeWhileBlinking = 1.0f;
        [SerializeField] private float waitTimeAtMax = 1.0f;
        [SerializeField] private float waitTimeAtMin = 1.0f;

        /// <summary>
        /// Seconds after the pit limiter toggle during which the demo shows the pit limiter instead
        /// of the sweep.
        /// </summary>
        [SerializeField] private float pitLimiterBlinkTime = 1.0f;
        /// <summary>
        /// Time.time of the last pit limiter toggle, compared against pitLimiterBlinkTime in
        /// AutoRpm.
        /// </summary>
        float timeTogglePitLitmiterOnLast;

        RenroTorSteeringWheel steeringWheel;
        //
        // Methods
        // ---------------------------------------------------------------------
        public override void Init()
        {
            // Some init for the dropdown menus
            BuildDropDownMenus();
            // Selectors must exist before the subscriptions and colour handler links below attach
            // to them.
            SetupLedSelectorGroups();
            SubscribeToDropdownMenuActions();
            SubscribeToSliderActions();

            // Link the LedLightColorHandler to the LEDSelectorGroup
            ledLightColorHandler.AddLEDSelectorGroup(ledSelectorGroupRPM);
            // Each colour handler is tied to one row: the first to the RPM row, the second to the
            // OSP blink colour row.
            ledLightColorHandlerForOSPBlink.AddLEDSelectorGroup(ledSelectorGroupOSPFlashColor);

            SubscribeToLedSelectorGroupActions();

            // OSP LED group 
            SubScribeToLedOSPFlash();

            // Subscribe to the ToggleButtonHandler actions
            SubscribeToToggleButtonHandlerActions();

            // From here the master mediator drives the wheel changes and the panel show and hide
            // events.
            masterMediator.AddNewSteeringWheelAction(OnNewSteeringWheel);
            masterMediator.AddPanelEnableAction(OnPanelEnable);
            masterMediator.AddPanelDisableAction(OnPanelDisable);

            deselectAllButton.onClick.AddListener(OnDeselectButtonPress);
            linearizeButton.onClick.AddListener(OnLinearizeButtonPress);
            exponentialButton.onClick.AddListener(OnExponentialButtonPress);
            exponentialInverseButton.onClick.AddListener(OnExponentialInverseButtonPress);
            // The UI bus state is a bool: true runs both enable paths, which refreshes the
            // deselect button and starts the demo sweep; false stops it.
            UIBus.SubscribeToDataStateChange(new ControlWrapperInfo(UIIdentifier.SteeringWheelMenuShiftLights), state =>
            {
                if (state.GetState<bool>())
                {
                    OnPanelEnable();
                    OnSubPanelEnable();
                }
                else
                {
                    OnPanelDisable();
                    OnSubPanelDisable();
                }
            });
        }

        /// <summary>
        /// Refreshes the deselect button, which also clears newColorSelected.
        /// </summary>
        void OnPanelEnable()
        {
            CheckDeselectButtonState();
        }

        void OnPanelDisable()
        {
        }

        public override void OnSubPanelEnable()
        {
            // Starts the demo sweep; a sweep that is already running keeps going.
            StartAutoRpm();
        }

        public override void OnSubPanelDisable()
        {
            // Flags the sweep to stop; the coroutine ends on its next iteration, not here.
            StopAutoRpm();
        }

        public void SetSliderBrightness(float value)
        {
            ledBrightnessSlider.SetSliderValue(value, false, false);
        }

        // Event functions ------------------------------------------

        void OnNewSteeringWheel()
        {
            // Rereads the wheel from the master; it may now be null.
            CheckForSteeringWheelInMaster();

            // Without a wheel there is no LED count, so no controls can be sized.
            if (steeringWheel == null) { return; }

            // First, setup the gui elements
            SetupRevSliderGroup();
            // The slider and selector counts come from LEDsRPM.Count; GetSavedSettings indexes
            // them, so it must run after these two calls.
            SetupLedSelectorGroupRev();

            // Setup the color handler
            ledLightColorHandler.RepopulateLightColors();
            ledLightColorHandler.AddLEDLightColorChangeAction(OnRpmLedColorChanged);

            ledLightColorHandlerForOSPBlink.RepopulateLightColors();

            // Now lets get any settings that show what the user has selected
            GetSavedSettings();
        }

        void CheckForSteeringWheelInMaster()
        {
            steeringWheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();
        }

        // Helper functions -----------------------------------------
        public override void GetSavedSettings()
        {
            // Needs a non-null steeringWheel; OnNewSteeringWheel only calls it after its null
            // check. The stored setting is selected, then read back from the dropdown.
            dropdownMenu.SelectDropDownMenuItem((int)steeringWheel.LedDataHolder.ShiftLightDropdownSetting, true);

            var dropdownIndex = (ShiftLightDropdownSettings)dropdownMenu.GetSelectedIndex();
            // Catches a stored or selected index that is not a member of
            // ShiftLightDropdownSettings; the rest of the settings are then not loaded.
            if (!Enum.IsDefined(typeof(ShiftLightDropdownSettings), dropdownIndex))
            {
                ErrorInformer.AddErrorMessage("Tried to set an invalid ShiftLightDropdownSetting, returning");
                return;
            }

            // This should be first so when automatic algorithm takes over the settings are already set.
            SelectSliderGroupRuleset(dropdownIndex, false);

            // Set the interactable state of special fields depending on the current mode
            canvasGroupSimHubMode.enabled = dropdownIndex == ShiftLightDropdownSettings.SIMHUB;

            // One slider per RPM LED, each set to that LED's stored active limit.
            var ledList = steeringWheel.HIODevice.LEDsRPM;
            var ledLimits = ledList.Select(led => led.ActiveLimit).ToArray();

            revLightSliderGroup.SetSliderValues(ledLimits, true, true);

            var ledColors = ledList.Select(led => led.ColorActive).ToArray();
            selectedBlinkColor = steeringWheel.LedDataHolder.ActiveOSPColor;

            // The fixed colors might differ - pull and set it
            for (var i = 0; i < ledColors.Length; i++)
            {
                // Each LED's stored colour is shown made opaque at full value, at the same index
                // in the RPM row.
                ledSelectorGroupRPM.SetLEDSelectorColorWithIndex(ledColors[i].GetOpaqueColorWithFullValue(), i);
            }

            manualRpmSetupToggle.SetButtonState(steeringWheel.LedDataHolder.ProfileOverridesSimControl, true);
            smoothModeToggle.SetButtonState(steeringWheel.LedDataHolder.SmoothTransitionMode, true);

            var blinkEnabled = steeringWheel.LedDataHolder.IsRpmBlinkEnabled();

            var pitLimiterEnabled = steeringWheel.LedDataHolder.pitLimiterEnabled;
            togglePitlimiterEnable.SetButtonState(pitLimiterEnabled);
            var ospModeState = (int)steeringWheel.LedDataHolder.OspMode;
            // CustomColor with no colour stored yet (Color.clear) is shown as radio index 1
            // instead of the CustomColor index.
            if (steeringWheel.LedDataHolder.OspMode == OSPModeType.CustomColor && selectedBlinkColor == Color.clear)
            {
                // When switched on for the first time (after building) it has no color data yet.
                ospModeState = 1;
            }
            _radioButtonGroupOSP.RadioButtonSelectWithIndex(ospModeState, true);
            // Radio index 0 hides the blink slider and its line; any other index shows them.
            SetOspObjectsInteractable(ospModeState != 0);
            SetCanvasGroupsEnabledState(!steeringWheel.LedDataHolder.ProfileOverridesSimControl);

            // Highest BlinkLimit over all RPM LEDs; LINQ Max needs at least one LED.
            var maxLedValue = GetBlinkLimit();

            CheckBlinkSliderActiveState();
            
            if (sliderOSPSound != null && OSPSounds != null && OSPSounds.Count != 0) // Initiate Audio slider on first OSP sound selected
            {
                // The volume slider starts from the first OSP sound's saved level; it is skipped
                // when there are no sounds.
                sliderOSPSound.SetSliderValue(OSPSounds[0].GetSavedVolumeLevel(), true, false);
            }
            
            // Priorities are reset before all RPM LEDs are pushed, so the device reflects the
            // values loaded above.
            LedMediatorSteeringWheel.ResetRpmLedPriorities();
            LedMediatorSteeringWheel.SetAllRpmLeds();

            // With blink on, the slider shows the stored limit. Otherwise it suggests the limit
            // plus blinkLimitOffset, e.g. 0.95 + 0.01 = 0.96, while 0.995 + 0.01 is clamped to 1.
            if (blinkEnabled)
            {
                blinkValueSliderHandler.SetSliderValue(maxLedValue, false, true);
                blinkLimitValidatedLast = maxLedValue;
            }
            else
            {
                var blinkValueAutogenerated = Mathf.Clamp(maxLedValue + blinkLimitOffset / 100f, 0, 1);
                blinkValueSliderHandler.SetSliderValue(blinkValueAutogenerated, false, true);
                blinkLimitValidatedLast = blinkValueAutogenerated;
            }
        }

        /// <summary>
        /// Shows or hides the blink slider and its marker line together.
        /// </summary>
        void SetOspObjectsInteractable(bool state)
        {
            blinkValueSliderHandler.gameObject.SetActive(state);
            blinkValueLine.SetActive(state);
        }

        // Subscribe to some actions on the dropdown menu for events
        void SubscribeToDropdownMenuActions()
        {
            dropdownMenu.AddDropdownActionSelected(OnDropDownItemSelected);
            dropdownOSPSoundSelector.AddDropdownActionSelected(OnOSPSoundSelect);
            dropdownOSPSoundSelector.SelectDropDownMenuItem(0);
        }

        // Subscribe to some actions on the sliders for events
        void SubscribeToSliderActions()
        {
            // Dragging updates the LEDs live; only drag end saves, after the values are applied.
            revLightSliderGroup.AddSliderDragEndAction(OnSliderGroupDragEnd);
            revLightSliderGroup.AddSliderDragAction(SetRpmLedValues);

            // Both brightness callbacks apply the brightness; drag end also notifies
            // LedMediatorMaster.ProfilesUpdated.
            ledBrightnessSlider.AddToSliderDelegateDragEnd(OnBrightnessSliderDragEnd);
            ledBrightnessSlider.AddToSliderDelegate(OnBrightnessSliderDrag);

            // The blink slider callbacks return the label text built by
            // HandleBlinkValueSliderChanged; only drag end saves.
            blinkValueSliderHandler.AddToSliderDelegate(OnBlinkValueSliderChanged);
            blinkValueSliderHandler.AddToSliderDelegateDragEnd(OnBlinkValueSliderDragEnd);
            
            sliderOSPSound.AddToSliderDelegate(OnVolumeValueSliderChanged);
            sliderOSPSound.AddToSliderDelegateDragEnd(OnVolumeValueSliderChangedDragEnd);
        }
        // Subscribe to some actions on the dropdown menu for events
        void SubscribeToLedSelectorGroupActions()
        {
            // The color selector in the top right
            ledSelectorGroup.AddSelectorActionToGroup(OnColorPicked);

            // The lower left LED row
            ledSelectorGroupRPM.AddSelectorActionToGroup((color, index) => OnLEDSelectorClick(index));

            // Listen in on when any color changes in the RPM LED group (color picker, randomize)
            ledLightColorHandler.AddLEDLightColorChangeAction(OnRpmLedColorChanged);
        }
        
        /// <summary>
        /// The palette picks the blink colour. Clicks on the blink colour row go to
        /// OnLEDSelectorClick, which acts on the RPM row's handlers with the same index.
        /// </summary>
        void SubScribeToLedOSPFlash()
        {
            ledSelectorGroupOSPFlash.AddSelectorActionToGroup(OnColorPickedOSP);
            ledSelectorGroupOSPFlashColor.AddSelectorActionToGroup((color, i) => OnLEDSelectorClick(i));
            ledLightColorHandlerForOSPBlink.AddLEDLightColorChangeAction(OnRpmLedBlinkColorChanged);
        }

        // Subscribe to some actions on the ToggleButtonHandler for events
        void SubscribeToToggleButtonHandlerActions()
        {
            // The toggles and the radio group all write into LedDataHolder and then save.
            manualRpmSetupToggle.AddToToggleButtonDelegate(OnManualRpmSetupToggle);
            _radioButtonGroupOSP.AddRadioButtonOnAction(OnRadioButtonsPressed);
            togglePitlimiterEnable.AddToToggleButtonDelegate(OnTogglePitLimiter);
            smoothModeToggle.AddToToggleButtonDelegate(OnToggleSmoothMode);
        }

        /// <summary>
        /// Cases are checked in order: an index that is not an OSPModeType member is reported, a
        /// missing wheel is ignored, and the current mode gives no change. Otherwise the flash
        /// state is applied, the mode is stored, and the blink controls are shown for any non-zero
        /// mode.
        /// </summary>
        void OnRadioButtonsPressed(int index)
        {
            // Validate input
            if (!Enum.IsDefined(typeof(OSPModeType), index))
            {
                ErrorInformer.AddErrorMessage($"Invalid value {index} for OSP mode.");
                return;
            }

            var valueToSet = (OSPModeType) index;

            if (steeringWheel == null)
            {
                return;
            }

            if (valueToSet == steeringWheel.LedDataHolder.OspMode)
            {
                return;
            }

            SetOSPState(valueToSet);
            steeringWheel.LedDataHolder.SetOSPMode(valueToSet);
            SetOspObjectsInteractable(valueToSet != 0);
        }

        /// <summary>
        /// Refreshes the blink slider, restarts the sweep and saves, then clears the palette
        /// selection. For CustomColor it reselects either the first palette entry, when no colour
        /// has been chosen yet, or every entry matching the saved colour. Finally it writes the
        /// per-LED blink colours.
        /// </summary>
        void SetOSPState(OSPModeType ospMode)
        {
            SetOSPFlashLightsState();
            ledSelectorGroupOSPFlash.DeselectAllSelectors();

            if (ospMode == OSPModeType.CustomColor)
            {
                if (selectedBlinkColor == Color.clear)
                {
                    // With no colour chosen yet, palette entry 0 is both highlighted and applied
                    // as if picked, so CustomColor always starts with a real colour.
                    ledSelectorGroupOSPFlash.SelectLEDSelectorWithIndex(0);

                    var selectorHandlers = ledSelectorGroupOSPFlash.GetLEDSelectorHandlers();
                    if (selectorHandlers[0] != null)
                    {
                        OnColorPickedOSP(selectorHandlers[0].GetCurrentColor(), 0);
                    }
                }
                else
                {
                    ledSelectorGroupOSPFlash.SelectLEDSelectorsWithColor(selectedBlinkColor);
                }
            }

            // Check if any of the fixed - shift light - data has already been set before
            SetOSPShiftLightOrCustomColor(ospMode == OSPModeType.ShiftLights);
        }

        /// <summary>
        /// Only acts with a wheel present: it updates the blink slider visibility, restarts the
        /// demo sweep from zero and saves.
        /// </summary>
        void SetOSPFlashLightsState()
        {
            if (steeringWheel == null)
            {
                return;
            }

            CheckBlinkSliderActiveState();
            ResetAutoRpm();
            SaveToCurrentProfile();
        }

        /// <summary>
        /// ShiftLights mode copies each LED's active colour to its blink colour. Any other mode
        /// gives every blink colour selectedBlinkColor and stores it as ActiveOSPColor. The second
        /// loop counts the OSP colour handler's lights, not LEDsRPM.
        /// </summary>
        void SetOSPShiftLightOrCustomColor(bool useShiftLights)
        {
            var ledList = steeringWheel.HIODevice.LEDsRPM;
            if (useShiftLights)
            {
                var ledColors = ledList.Select(led => led.ColorActive).ToArray();
                for (var i = 0; i < ledColors.Length; i++)
                {
                    OnRpmLedBlinkColorChanged(ledColors[i], i);
                }
            }
            else
            {
                for (var i = 0; i < ledLightColorHandlerForOSPBlink.GetLEDLightColors().Count; i++)
                {
                    OnRpmLedBlinkColorChanged(selectedBlinkColor, i);
                }
                steeringWheel.LedDataHolder.ActiveOSPColor = selectedBlinkColor;
            }
            SaveToCurrentProfile();
        }

        void SetupRevSliderGroup()
        {
            revLightSliderGroup.GenerateSliders(steeringWheel.HIODevice.LEDsRPM.Count);
        }

        /// <summary>
        /// Both palettes get defaultGroupColors; the blink colour row starts clear until a colour
        /// is picked or loaded.
        /// </summary>
        void SetupLedSelectorGroups()
        {
            ledSelectorGroup.RebuildSelectors();
            ledSelectorGroup.SetMultipleLEDSelectorColorsWithColorList(defaultGroupColors);
            
            ledSelectorGroupOSPFlash.RebuildSelectors();
            ledSelectorGroupOSPFlash.SetMultipleLEDSelectorColorsWithColorList(defaultGroupColors);
            
            ledSelectorGroupOSPFlashColor.RebuildSelectors();
            ledSelectorGroupOSPFlashColor.SetColorOnAllLEDSelectors(Color.clear);
        }

        /// <summary>
        /// The RPM row is laid out as a single line with one selector per LED. It starts clear, and
        /// GetSavedSettings fills in the stored colours.
        /// </summary>
        void SetupLedSelectorGroupRev()
        {
            ledSelectorGroupRPM.numberOfSelectors = steeringWheel.HIODevice.LEDsRPM.Count;
            ledSelectorGroupRPM.numberOfSelectorsPerLine = steeringWheel.HIODevice.LEDsRPM.Count;
            ledSelectorGroupRPM.RebuildSelectors();
            ledSelectorGroupRPM.SetColorOnAllLEDSelectors(Color.clear);
        }

        // Event function for when the Group rev sliders are changed
        void OnSliderGroupDragEnd(List<float> values)
        {
            for (var i = 0; i < values.Count; i++)
            {
                SetRpmLedValues(values);
            }
            SaveToCurrentProfile();
        }
        
        /// <summary>
        /// Writes slider i as the active limit of LED i, with blinkLimitValidatedLast, and
        /// refreshes that LED. It stops at LedCountUsedRev, so extra sliders are ignored. When the
        /// highest slider passes the blink slider, the blink value is pushed up: highest 0.90 with
        /// blink 0.85 becomes HandleBlinkValueSliderChanged(0.85, 0.90), giving 0.90.
        /// </summary>
        void SetRpmLedValues(List<float> values)
        {
            if(steeringWheel == null) { return; }
            
            for (var i = 0; i < values.Count; i++)
            {
                var value = values[i];
                if (i >= steeringWheel.LedCountUsedRev)
                {
                    return;
                }

                steeringWheel.LedDataHolder.SetRpmLedValues(i, value, blinkLimitValidatedLast);
                LedMediatorSteeringWheel.SetRpmLed(i);

                if (i == revLightSliderGroup.GetSliderWithHighestValueIndex()) // check if the blink value is still lower than highest slider (spinning above blink value)
                {
                    if (value > blinkValueSliderHandler.sliderValue)
                    {
                        HandleBlinkValueSliderChanged(blinkValueSliderHandler.sliderValue, value);
                    }
                }
            }
        }
        
        // Subscribe to some actions on the dropdown menu for events
        void OnDropDownItemSelected(int index)
        {
            // The index is cast first, then checked, because a cast int need not be a defined enum
            // member.
            var dropdownIndex = (ShiftLightDropdownSettings)index;
            if (!Enum.IsDefined(typeof(ShiftLightDropdownSettings), dropdownIndex))
            {
                ErrorInformer.AddErrorMessage("Tried to set an invalid ShiftLightDropdownSetting, returning");
                return;
            }
            
            // Validation is on here (the default), unlike the load path in GetSavedSettings.
            SelectSliderGroupRuleset(dropdownIndex);

            if (steeringWheel != null)
            {
                // Without a wheel, only the slider ruleset and the SimHub canvas group change;
                // nothing is stored or saved.
                ResetAutoRpm();

                steeringWheel.LedDataHolder.ShiftLightDropdownSetting = dropdownIndex;

                // Setup the LEDs on the device
                LedMediatorSteeringWheel.SetRpmLedAutoValues();
                
                // Save the choice to the current profile
                SaveToCurrentProfile();
            }

            // Set the interactable state of special fields depending on the current mode
            canvasGroupSimHubMode.enabled = dropdownIndex == ShiftLightDropdownSettings.SIMHUB;
        }

        string OnBrightnessSliderDragEnd(float value)
        {
            OnSliderBrightnessChanged();
            LedMediatorMaster.ProfilesUpdated();

            return GetBrightnessSliderHumanFriendlyString(value);
        }

        string OnBrightnessSliderDrag(float value)
        {
            OnSliderBrightnessChanged();

            return GetBrightnessSliderHumanFriendlyString(value);
        }

        string GetBrightnessSliderHumanFriendlyString(float value)
        {
            return "";
        }

        /// <summary>
        /// Recomputes each RPM LED's pit limiter colours, then sets the global RPM LED brightness
        /// from the slider. In automatic mode (manual toggle off) it reapplies the holder's current
        /// control mode.
        /// </summary>
        void OnSliderBrightnessChanged()
        {
            if(steeringWheel == null) { return; }            

            // Set the max brightness value for the active limit and its pitlimiter color
            foreach (var led in steeringWheel.HIODevice.LEDsRPM)
            {
                led.SetPitLimiterColorsFromIndex();
            }

            LedMediatorSteeringWheel.brightnessRpmLeds = NormalizationUtil.GetRawValue(ledBrightnessSlider.sliderValue, brightnessMinFactor, 1f, false);

            if (!manualRpmSetupToggle.GetButtonState())
            {
                steeringWheel.LedDataHolder.SetRpmLedControlMode(steeringWheel.LedDataHolder.RpmLedControlMode);
            }
        }

        /// <summary>
        /// Checks against the highest rev slider, so the label never shows a blink value below it.
        /// </summary>
        string OnBlinkValueSliderChanged(float value)
        {
            return HandleBlinkValueSliderChanged(value, revLightSliderGroup.GetHighestSliderValue());
        }

        string OnBlinkValueSliderDragEnd(float value)
        {
            var result = HandleBlinkValueSliderChanged(value, revLightSliderGroup.GetHighestSliderValue());
            SaveToCurrentProfile();
            return result;
        }

        /// <summary>
        /// Every sound gets the new volume. Only the sound selected in the dropdown is hidden when
        /// volume is zero and shown otherwise. Returns the last sound's result, or an empty string
        /// with no sounds.
        /// </summary>
        string OnVolumeValueSliderChanged(float value)
        {
            var result = "";
            for (var i=0; i < OSPSounds.Count; i++)
            {
                var sound = OSPSounds[i];
                result = sound.SetVolumeLevel(value);
                // mute unused audio files
                if (dropdownOSPSoundSelector.GetSelectedIndex() == i)
                {
                    sound.gameObject.SetActive(value != 0);
                }
            }
            return result;
        }
        
        /// <summary>
        /// On release, the volume is stored in LedDataHolder, applied to each sound with
        /// OverrideTest(true, 0), and the profile is saved.
        /// </summary>
        string OnVolumeValueSliderChangedDragEnd(float value)
        {
            steeringWheel.LedDataHolder.OSPAudioVolume = value;
            var result = "";
            foreach (var sound in OSPSounds)
            {
                result = sound.SetVolumeLevel(value);
                sound.OverrideTest(true, 0);
            }

            SaveToCurrentProfile();
            return result;
        }
        
        /// <summary>
        /// Only the sound at the given index stays active; an index outside the list deactivates
        /// every sound.
        /// </summary>
        void OnOSPSoundSelect(int index)
        {
            for (var i=0; i < OSPSounds.Count; i++)
            {
                // Turn off all other elements
                OSPSounds[i].gameObject.SetActive(i == index);
            }
        }

        /// <summary>
        /// Colours the selected RPM LEDs through the RPM row; the palette entry stays highlighted
        /// only while at least one LED is selected. Setting newColorSelected makes the next LED
        /// click a fresh single selection.
        /// </summary>
        void OnColorPicked(Color color, int index)
        {
            // Un-select the color selector
            ledSelectorGroup.DeselectAllSelectors();

            // The selected LEDs should be set to this color
            ledSelectorGroupRPM.SetColorOnSelectedLEDSelectors(color);

            // If no LEDs are selected, the color should be toggled off
            if (ledSelectorGroupRPM.GetAllSelectedHandlers().Count == 0)
            {
                // Deselect the color selector
                ledSelectorGroup.DeselectAllSelectors();
            }
            else
            {
                // Keep the color selector selected
                ledSelectorGroup.SelectLEDSelectorWithIndex(index);
            }

            // Set a flag so we can react to the lower row selections
            newColorSelected = true;
        }

        /// <summary>
        /// Needs a non-null steeringWheel. Stores the palette index in PlayerPrefs under
        /// "OSPIndex", keeps the colour both here and in the holder, and paints the whole blink
        /// colour row.
        /// </summary>
        void OnColorPickedOSP(Color color, int index)
        {
            PlayerPrefs.SetInt("OSPIndex", index);
            selectedBlinkColor = color;
            steeringWheel.LedDataHolder.ActiveOSPColor = color;
            
            ledSelectorGroupOSPFlash.DeselectAllSelectors();
            ledSelectorGroupOSPFlashColor.SetColorOnAllLEDSelectors(color);
            ledSelectorGroupOSPFlash.SelectLEDSelectorWithIndex(index);
            
            newColorSelected = true;

            // The radio group is moved to index 2 with the second argument false, then the profile
            // is saved.
            _radioButtonGroupOSP.RadioButtonSelectWithIndex(2, false);
            SaveToCurrentProfile();
        }

        /// <summary>
        /// After a palette pick, clicking a now-selected LED deselects all other LEDs. The palette
        /// then highlights the colour shared by every selected LED: red and red highlights red, red
        /// and blue highlights nothing. The index must be valid for the RPM row's handler list.
        /// </summary>
        public void OnLEDSelectorClick(int index)
        {
            // Get the individual LED selector handlers
            var ledHandlers = ledSelectorGroupRPM.GetLEDSelectorHandlers();

            // In here we have to check if a color icon was selected before this,
            // if so, then set all selected LEDs to that color
            if (newColorSelected)
            {
                if (ledHandlers[index].Selected)
                {
                    // Deselect all the other ones
                    for (var i = 0; i < ledHandlers.Count; i++)
                    {
                        if (i != index)
                        {
                            ledHandlers[i].Selected = false;
                        }
                    }
                }
            }

            // Deselect the color selectors
            ledSelectorGroup.DeselectAllSelectors();

            // the selected colors in the lower LED row
            var colorsSelected = new List<Color>();

            // get the colors from the row if there are any to grab
            var selectedHandlers = ledSelectorGroupRPM.GetAllSelectedHandlers();
            foreach (var selectedHandler in selectedHandlers)
            {
                colorsSelected.Add(selectedHandler.GetCurrentColor());
            }

            // check if all the selected colors are the same
            if (selectedHandlers.Count > 0)
            {
                if (ColorCompareUtil.CheckColorListEqual(colorsSelected))
                {
                    // If so, mark the color as selected
                    ledSelectorGroup.SelectLEDSelectorsWithColor(colorsSelected[0]);
                }
            }

            // Disable changing the LED colors if no LEDs are selected
            CheckDeselectButtonState();
        }

        /// <summary>
        /// Enables Deselect All only while some RPM LED is selected. It always clears
        /// newColorSelected, so a palette pick affects only the next LED click.
        /// </summary>
        void CheckDeselectButtonState()
        {
            // Check if any rev LEDs are selected to validate deselect all button
            var isAnyLedSelected = false;
            foreach (var ledHandler in ledSelectorGroupRPM.GetLEDSelectorHandlers())
            {
                if (ledHandler.Selected)
                {
                    isAnyLedSelected = true;
                }
            }

            newColorSelected = false;

            deselectAllButton.interactable = isAnyLedSelected;
        }

        /// <summary>
        /// Stores the LED's active colour; in ShiftLights mode the blink colour follows it, so the
        /// flash matches the LED colours. Then the LED is refreshed, the profile saved and a
        /// message logged.
        /// </summary>
        void OnRpmLedColorChanged(Color color, int index)
        {
            if (steeringWheel == null)
            {
                return;
            }

            steeringWheel.LedDataHolder.SetRpmLedColor(index, color);
            
            if (steeringWheel.LedDataHolder.OspMode == OSPModeType.ShiftLights)
            {
                steeringWheel.LedDataHolder.SetRpmLedBlinkColor(index, color);
            }

            LedMediatorSteeringWheel.SetRpmLed(index);
            SaveToCurrentProfile();
            
            ErrorInformer.AddMessage("Color changed on REV LED with index " + index + ". Color is: " + color);
        }

        /// <summary>
        /// Stores only the blink colour for one LED, refreshes that LED and saves; it is used by
        /// the OSP colour handler and by SetOSPShiftLightOrCustomColor.
        /// </summary>
        void OnRpmLedBlinkColorChanged(Color Blinkcolor, int index)
        {
            if (steeringWheel == null)
            {
                return;
            }

            steeringWheel.LedDataHolder.SetRpmLedBlinkColor(index, Blinkcolor);
            LedMediatorSteeringWheel.SetRpmLed(index);
            SaveToCurrentProfile();
        }

        /// <summary>
        /// Stores the override, resets priorities and pushes the auto values. The slider canvas
        /// groups are enabled only while the override is off. The demo sweep restarts and the
        /// profile is saved.
        /// </summary>
        void OnManualRpmSetupToggle(bool state)
        {
            if (steeringWheel == null)
            {
                return;
            }

            steeringWheel.LedDataHolder.ProfileOverridesSimControl = state;
            LedMediatorSteeringWheel.ResetRpmLedPriorities();
            LedMediatorSteeringWheel.SetRpmLedAutoValues();
            SetCanvasGroupsEnabledState(!state);
            ResetAutoRpm();
            SaveToCurrentProfile();
        }
        /// <summary>
        /// The toggle time starts the window in which AutoRpm shows the pit limiter demo; this
        /// applies only while pitLimiterEnabled is true.
        /// </summary>
        void OnTogglePitLimiter(bool state)
        {
            if (steeringWheel == null) { return; }
            steeringWheel.LedDataHolder.pitLimiterEnabled = state;
            timeTogglePitLitmiterOnLast = Time.time;
            SaveToCurrentProfile();
        }

        void OnToggleSmoothMode(bool state)
        {
            steeringWheel.LedDataHolder.SetSmoothTransitionMode(state);
            SaveToCurrentProfile();
        }

        /// <summary>
        /// Clamps into [maxActiveValue, 1]: (0.70, 0.85) gives 0.85 and (1.20, 0.50) gives 1.0. If
        /// maxActiveValue is above 1, the result is 1.
        /// </summary>
        float ValidateBlinkLimitIsNotLowerThanMax(float blinkValue, float maxActiveValue)
        {
            // Validate the blink value is never lower than the highest active value
            if (blinkValue < maxActiveValue)
            {
                blinkValue = maxActiveValue;
            }
            if (blinkValue > 1.0f)
            {
                blinkValue = 1.0f;
            }

            return blinkValue;
        }

        void SetBlinkLimits(float value)
        {
            // With no wheel, nothing is stored, but all RPM LEDs are still refreshed.
            steeringWheel?.LedDataHolder.SetRpmBlinkLimits(value);
            LedMediatorSteeringWheel.SetAllRpmLeds();
        }

        float GetBlinkLimit()
        {
            return steeringWheel.HIODevice.LEDsRPM.Select(led => led.BlinkLimit).ToArray().Max();
        }

        /// <summary>
        /// Clamps the request, rounds it to two decimals and compares it with
        /// blinkLimitValidatedLast: 0.874 becomes 0.87, which counts as a change only if it differs
        /// from the last value by more than 0.001. A clamped value is written back to the slider.
        /// Hardware is updated only when the OSP radio index is not 0 and the value changed or
        /// forceUpdate is set. The label is the accepted value mapped by
        /// NormalizationUtil.GetRawValue over 0 to 100, shown with no decimals.
        /// </summary>
        string HandleBlinkValueSliderChanged(float blinkValue, float maxActiveValue, bool forceUpdate = false)
        {
            // Validate the blink value is never lower than the highest active value
            var validatedBlinkValue = ValidateBlinkLimitIsNotLowerThanMax(blinkValue, maxActiveValue);

            // If there was a change, we need the hardware updated
            var valueChanged = false;
            var validatedBlinkValueRounded = MathF.Round(validatedBlinkValue, 2);
            if (Math.Abs(validatedBlinkValueRounded - blinkLimitValidatedLast) > 0.001f)
            {
                valueChanged = true;
                blinkLimitValidatedLast = validatedBlinkValueRounded;
            }

            // Display the validated value if new value was different from the wanted one
            if (Math.Abs(validatedBlinkValue - blinkValue) > 0.001)
            {
                blinkValueSliderHandler.SetSliderValue(validatedBlinkValue, false, true);
            }

            if (_radioButtonGroupOSP.GetCurrentIndex() != 0 && (valueChanged || forceUpdate)) // fixed color
            {
                // Set all new LED Data on the unit
                SetBlinkLimits(blinkLimitValidatedLast);
                LedMediatorSteeringWheel.SetAllRpmLeds();
            }

            return NormalizationUtil.GetRawValue(blinkLimitValidatedLast, 0, 100, true).ToString("0");
        }

        /// <summary>
        /// Clears the RPM row selection and refreshes the deselect button state.
        /// </summary>
        void OnDeselectButtonPress()
        {
            ledSelectorGroupRPM.DeselectAllSelectors();
            CheckDeselectButtonState();
        }

        /// <summary>
        /// The three preset buttons reshape the rev sliders (linear, exponential with
        /// exponentialGamma, inverse with exponentialInverseGamma) and then save.
        /// </summary>
        void OnLinearizeButtonPress()
        {
            revLightSliderGroup.SetSliderValuesLinear();
            SaveToCurrentProfile();
        }

        void OnExponentialButtonPress()
        {
            revLightSliderGroup.SetSliderValuesExponential(exponentialGamma);
            SaveToCurrentProfile();
        }

        void OnExponentialInverseButtonPress()
        {
            revLightSliderGroup.SetSliderValuesExponentialInverse(exponentialInverseGamma);
            SaveToCurrentProfile();
        }

        /// <summary>
        /// Enables or disables each slider canvas group, skipping null entries, then refreshes the
        /// blink slider's state.
        /// </summary>
        void SetCanvasGroupsEnabledState(bool state)
        {
            foreach (var cg in canvasGroupSliderHolders)
            {
                if (cg == null)
                {
                    continue;
                }

                cg.enabled = state;
            }
            CheckBlinkSliderActiveState();
        }

        // Sets up the items for the given dropdown menu
        void BuildDropDownMenus()
        {
            dropdownMenu.DestroyAllDropDownMenuItems();

            foreach (var keyValue in dropDownItemNames)
            {
                dropdownMenu.AddDropDownMenuItem(keyValue.Key.GetLocalizedString(), false, false, false, keyValue.Value);
            }
            dropdownMenu.SelectDropDownMenuItem(0);
            
            dropdownOSPSoundSelector.DestroyAllDropDownMenuItems();
            foreach (var sound in OSPSounds)
            {
                dropdownOSPSoundSelector.AddDropDownMenuItem(sound.GenerateName(), false, false, false, null);
            }
        }

        /// <summary>
        /// A setting with no ruleset leaves the slider group's current rules unchanged.
        /// </summary>
        public void SelectSliderGroupRuleset(ShiftLightDropdownSettings setting, bool validate = true)
        {
            var ruleset = SliderGroupRuleset.GetRulesetFromShiftLightSetting(setting);
            if (ruleset == null)
            {
                return;
            }

            revLightSliderGroup.SetNewRuleset(ruleset, validate);
        }

        /// <summary>
        /// Set the interactable (and disable the canvas groups) if the canvas groups are disabled
        /// or the currently selected radio button group state is of a kind where blink is not needed
        /// </summary>
        void CheckBlinkSliderActiveState()
        {
            // The blink canvas group is enabled only with the manual toggle off; its object is
            // shown only when the OSP radio index is not 0.
            canvasGroupBlinkSlider.enabled = !manualRpmSetupToggle.GetButtonState();
            canvasGroupBlinkSlider.gameObject.SetActive(_radioButtonGroupOSP.GetCurrentIndex() != 0);
        }
        
        /// <summary>
        /// Saves under the wheel's current profile GUID; with no wheel nothing is saved.
        /// </summary>
        void SaveToCurrentProfile()
        {
            if (steeringWheel == null)
            {
                return;
            }
            masterMediator.StartSaveRoutine(steeringWheel.currentProfileGuid);
        }

        void ResetAutoRpm()
        {
            autoRpmReset = true;
        }

        /// <summary>
        /// Runs on the master mediator's coroutine host. If a sweep is already running, the new one
        /// exits at once and the old one continues, since stopAutoRpm is now false.
        /// </summary>
        public void StartAutoRpm()
        {
            stopAutoRpm = false;
            masterMediator.StartCoroutine(AutoRpm());
        }

        /// <summary>
        /// Stops through flags only: reset first, then stop, so the coroutine takes its reset
        /// branch on its next iteration, clears the demo values and exits.
        /// </summary>
        public void StopAutoRpm()
        {
            ResetAutoRpm();
            stopAutoRpm = true;
        }

        /// <summary>
        /// Demo sweep, one step per frame: it rises from zero and pauses once at the highest active
        /// limit. With blink on, it jumps to the blink limit and holds there for
        /// waitTimeWhileBlinking, then restarts just above the maximum heading down. Without blink,
        /// it turns at the maximum. It pauses at the minimum and climbs again, rereading the limits
        /// on every iteration.
        /// </summary>
        IEnumerator AutoRpm()
        {
            if (autoRpmRunning)
                yield break;

            autoRpmRunning = true;
            
            // Need to always grab the lowest rev value
            var lowestIdx = revLightSliderGroup.GetSliderWithLowestValueIndex();

            var sliderList = revLightSliderGroup.GetSliderValuesAsList();

            var rpmVal = 1f;

            if (sliderList.Count != 0)
            {
                rpmVal = sliderList[lowestIdx] - 0.01f;
            }

            var rpmDelta = 0f;

            var wasBlinking = false;
            var waitedForMax = false;
            var waitedForMin = false;
            var wasRunningLastFrame = false;
            var enablePitlimiter = false;
            while (true)
            {
                // The wheel can disappear at any frame; the sweep then ends and clears its running
                // flag.
                if (steeringWheel == null)
                {
                    autoRpmRunning = false;
                    yield break;
                }

                float blinkLimitNormalized;
                List<float> activeLimits;
                // In manual mode the limits come from the rev sliders and the validated blink
                // value. Otherwise they come from the holder's automatic LED group, using the last
                // LED's blink limit capped at 1.
                if (steeringWheel.LedDataHolder.ProfileOverridesSimControl)
                {
                    // When we override sim control, we want to simulate the values set manually in the ui
                    // get the limits
                    activeLimits = revLightSliderGroup.GetSliderValuesAsList();

                    // Lock to the last validated blink value, since this is set when it is changed
                    blinkLimitNormalized = blinkLimitValidatedLast;
                }
                else
                {
                    var rpmLeds = steeringWheel.LedDataHolder.GetRpmLedGroupAutoControl();
                    activeLimits = rpmLeds.Select(x => x.ActiveLimit).ToList();

                    var blinkLimit = rpmLeds[rpmLeds.Count - 1].BlinkLimit;
                    if (blinkLimit > 1f)
                    {
                        blinkLimitNormalized = 1.0f;
                    }
                    else
                    {
                        blinkLimitNormalized = blinkLimit;
                    }
                }

                var rpmLedMinMax = LedMediatorSteeringWheel.GetRpmLedActiveMinMaxValues();
                // The step covers the span from lowest to highest active limit in rpmCycleTimeSec,
                // scaled by frame time. It is clamped below at 0.01 divided by the limit count (10
                // limits give 0.001) and above at 1.
                rpmDeltaCalculated = (rpmLedMinMax.Item2 - rpmLedMinMax.Item1) / rpmCycleTimeSec * Time.deltaTime;
                rpmDeltaCalculated = Mathf.Clamp(rpmDeltaCalculated, 0.01f / activeLimits.Count, 1f);

                // Within pitLimiterBlinkTime after enabling the pit limiter, the demo shows it. On
                // the first frame after the window, the sweep restarts from zero.
                if (steeringWheel.LedDataHolder.pitLimiterEnabled && Time.time - timeTogglePitLitmiterOnLast < pitLimiterBlinkTime)
                {
                    enablePitlimiter = true;
                    LedMediatorSteeringWheel.RpmLedDemoPitLimiter = true;
                }
                else
                {
                    // enablePitlimiter means last Frame True
                    if (enablePitlimiter)
                    {
                        autoRpmReset = true;
                    }

                    enablePitlimiter = false;
                    LedMediatorSteeringWheel.RpmLedDemoPitLimiter = false;
                }

                // Check for needing a reset, when the auto test was first started.
                if (!wasRunningLastFrame || autoRpmReset || stopAutoRpm)
                {
                    rpmVal = 0f;
                    rpmDelta = rpmDeltaCalculated;
                    wasBlinking = false;
                    waitedForMax = false;
                    waitedForMin = false;
                    autoRpmReset = false;
                    // On stop, the demo value and pit limiter flag are cleared so the device
                    // returns to normal before the coroutine ends.
                    if (stopAutoRpm)
                    {
                        stopAutoRpm = false;
                        autoRpmRunning = false;
                        LedMediatorSteeringWheel.RpmLedDemoVal = 0f;
                        LedMediatorSteeringWheel.RpmLedDemoPitLimiter = false;
                        yield break;
                    }
                }

                rpmVal += rpmDelta;
                // Kept between one step below the lowest limit and the blink limit, so the sweep
                // can drop just under the minimum to trigger the pause there.
                rpmVal = Math.Clamp(rpmVal, rpmLedMinMax.Item1 - rpmDeltaCalculated, blinkLimitNormalized);

                // Without blink, the sweep turns back down as soon as it reaches the highest
                // active limit.
                if (!steeringWheel.LedDataHolder.IsRpmBlinkEnabled() && rpmVal >= rpmLedMinMax.Item2)
                {
                    rpmVal = rpmLedMinMax.Item2;
                    rpmDelta = -rpmDeltaCalculated;
                }

                // After the pause at the maximum, with blink on and no blink yet this cycle, the
                // value jumps straight to the blink limit.
                if (waitedForMax && !wasBlinking && steeringWheel.LedDataHolder.IsRpmBlinkEnabled())
                {
                    rpmVal = blinkLimitNormalized;
                }

                LedMediatorSteeringWheel.RpmLedDemoVal = rpmVal;

                // Check if we should stop the RPMs from increasing for a bit
                if (rpmVal >= rpmLedMinMax.Item2 && !wasBlinking && !waitedForMax)
                {
                    if (!steeringWheel.LedDataHolder.IsRpmBlinkEnabled())
                    {
                        rpmDelta = -rpmDeltaCalculated;
                    }

                    yield return new WaitForSeconds(waitTimeAtMax);
                    waitedForMax = true;
                    waitedForMin = false;
                }

                // Check if we should make the a blink cycle
                if (rpmVal >= blinkLimitNormalized && steeringWheel.LedDataHolder.IsRpmBlinkEnabled() && !wasBlinking)
                {
                    rpmDelta = -rpmDeltaCalculated;

                    yield return new WaitForSeconds(waitTimeWhileBlinking);
                    rpmVal = rpmLedMinMax.Item2 + rpmDeltaCalculated;
                    wasBlinking = true;
                }

                // Check if we should stop the RPMs from decreasing for a bit
                if (rpmVal < rpmLedMinMax.Item1 & !waitedForMin)
                {
                    rpmDelta = rpmDeltaCalculated;
                    yield return new WaitForSeconds(waitTimeAtMin);

                    wasBlinking = false;
                    waitedForMax = false;
                    waitedForMin = true;
                }

                wasRunningLastFrame = true;

                // Yields until the end of each frame, so rpmDelta is applied once per frame,
                // matching Time.deltaTime in the step.
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
