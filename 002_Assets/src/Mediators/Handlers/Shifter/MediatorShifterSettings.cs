/*
 * Keeps the shifter settings sub-panel in step with the device and the current LED profile. Init
 * subscribes to shifter input and device property events, wires the OSP on/off radio group, the
 * OSP color selectors and the input mode radio group, and then applies the saved OSP state. A mode
 * change can come from the UI radio group or from a device Mode property event, and both paths end
 * in HandleShifterModeChanged, which saves the settings and shows the H-pattern or the sequential
 * view. OSP on/off and the color index are read from and written to the LED profile under the
 * SHIFTEROSP and SHIFTEROSPCOLOR keys.
 */
using System;
using System.Collections.Generic;
using ServicesAndManagers.ProfileManagers;
using UI;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Mediators.LedRendering;
using Mediators.Shifter;
using ServicesAndManagers.ControlManagers;
using UnityEngine;
using Color = UnityEngine.Color;
using static ServicesAndManagers.ControlManagers.ControlManager;
using Display.Profile;
using ProfileManagement;
using Race_Hub_Scripts.MelteNo.XML.Shifter;

namespace Mediators.Handlers.Shifter
{
    [System.Serializable]
    public class MediatorShifterSettings : SubPanelMediatorBase
    {
        [SerializeField] ShifterHandler Hshifter;
        [SerializeField] ShifterHandler SequentialShifter;
        [SerializeField] RadioButtonGroup inputModeRadioButtonGroup;
        [SerializeField] ShifterGearLevels Gear;

        [SerializeField] private RadioButtonGroup radioButtonGroupShifterOSP;
        [SerializeField] private LEDSelectorGroup colorSelectorShifterOSP;

        /// <summary>
        /// Colors applied to the OSP selectors in Init. The saved SHIFTEROSPCOLOR value is used as
        /// an index into those selectors.
        /// </summary>
        [SerializeField] List<Color> defaultColorGroup;

        /// <summary>
        /// Holds the index of the first pressed button from the latest input, or -1 if none was
        /// pressed. UpdateInputModeObjects uses it to redraw the gear after the view switches.
        /// </summary>
        int lastButtonIndex;

        public override void Init()
        {
            MediatorShifterMaster.AddInputHolderChangedAction(OnInputHolderChanged);
            MediatorShifterMaster.AddDevicePropertyChangedAction(OnPropertyChanged);
            radioButtonGroupShifterOSP.AddRadioButtonOnAction(OnRadioButtonGroupShifterOSP);
            // The selectors are rebuilt and colored before SetupOSP reads colors from the selector
            // list by index, so SetupOSP is called last.
            colorSelectorShifterOSP.RebuildSelectors();
            colorSelectorShifterOSP.SetMultipleLEDSelectorColorsWithColorList(defaultColorGroup);
            colorSelectorShifterOSP.AddSelectorActionToGroup(OnLedSelectorShifterOSP);
            inputModeRadioButtonGroup.AddRadioButtonOnAction(OnRadioButtonToggleInputMode);

            SetupOSP();
        }

        void SetupOSP()
        {
            // A missing key counts as 1, so OSP defaults to on, and any stored value other than 1
            // means off. The color index also defaults to 1 and is used directly as a list index.
            var ospState = ProfileManagerHandler.LED.GetCurrentProfile()
                .TryGetIntKey(shifterOspStates.SHIFTEROSP, 1) == 1 ? true : false;
            var colorIntIndex = ProfileManagerHandler.LED.GetCurrentProfile()
                .TryGetIntKey(shifterOspStates.SHIFTEROSPCOLOR, 1);
            var ledSelector = colorSelectorShifterOSP.GetLEDSelectorHandlers();

            Color colorToSet = ledSelector[colorIntIndex].GetCurrentColor();
            // Passes false for playDemo so that loading the panel does not play the demo.
            SetShifterOspState(ospState, colorToSet, false);
        }

        public void SetShifterInputModeInProfile(bool shifterMode)
        {
            var ledLayout = ProfileManagerHandler.LED.GetCurrentProfile();
            ledLayout.AddOrUpdateBoolKey(shifterInputModes.SHIFTERINPUTMODE, shifterMode);
            ProfileManagerHandler.LED.UpdateOrAddProfile(ledLayout);
        }

        public static bool GetShifterInputModeInProfile()
        {
            var ledLayout = ProfileManagerHandler.LED.GetCurrentProfile();
            // Returns false when the profile has no input mode key.
            return ledLayout.GetBoolKey(shifterInputModes.SHIFTERINPUTMODE, false);
        }

        void OnInputHolderChanged(ShifterInputHolder[] inputHolder)
        {
            // Only the first holder is read. For example, buttons [0,0,1,0] give index 2, which
            // becomes gear level 2. If no button is pressed, -1 is cast to the enum.
            var newValue = GetShifterButtonIndex(inputHolder[0].buttons);
            SetShifterState((ShifterGearLevels)newValue);
        }

        void OnPropertyChanged(DevicePropertyEventArgs args)  // Dummy command handling.
        {
            if (args.property != DevicePropertyEventType.Mode)
                return;

            var parsedValue = inputModeRadioButtonGroup.GetCurrentIndex();
            var newValue = (ShifterInputModes)args.value;

            // Returns early when the radio group already shows the mode, so a device report that
            // matches the UI is not handled twice.
            if (parsedValue == (int)newValue)
                return;

            HandleShifterModePropertyChanged(newValue);
        }

        void OnRadioButtonToggleInputMode(int index)
        {
            // This is the UI path: the chosen index is sent to the current shifter as a mode, then
            // the panel is refreshed.
            MediatorShifterMaster.CurrentShifter.ShifterGeneralFunctions
                .SetShifterInputModeWithAction((ShifterInputModes)index);
            HandleShifterModeChanged((ShifterInputModes)index);
        }

        void HandleShifterModePropertyChanged(ShifterInputModes mode)
        {
            // This is the device path: the radio group is moved to match the mode before the
            // shared refresh runs.
            inputModeRadioButtonGroup.RadioButtonSelectWithIndex((int)mode);

            HandleShifterModeChanged(mode);
        }

        void HandleShifterModeChanged(ShifterInputModes mode)
        {
            MediatorShifterMaster.SaveSettingsToCurrentShifterAfterDummyCommand();
            UpdateInputModeObjects(mode);
        }

        void UpdateInputModeObjects(ShifterInputModes mode)
        {
            // At most one view is active. A mode that is neither HPattern nor Sequential hides
            // both.
            Hshifter.gameObject.SetActive(mode == ShifterInputModes.HPattern);
            SequentialShifter.gameObject.SetActive(mode == ShifterInputModes.Sequential);

            // The redraw picks its view from CurrentShifter.InputMode, not from the mode passed in
            // here.
            SetShifterState((ShifterGearLevels)lastButtonIndex);
        }

        void OnRadioButtonGroupShifterOSP(int index)
        {
            // Index 0 means OSP is off: the color selection is cleared and the OSP is set off with
            // black.
            if (index == 0)
            {
                colorSelectorShifterOSP.DeselectAllSelectors();
                SetShifterOspState(false,Color.black , false);
            }
            else
            {
                // Int32.MinValue marks a missing key, so this path falls back to selector 0, while
                // SetupOSP falls back to 1.
                var colorInt = ProfileManagerHandler.LED.GetCurrentProfile()
                    .TryGetIntKey(shifterOspStates.SHIFTEROSPCOLOR, Int32.MinValue);

                if (colorInt == Int32.MinValue) colorInt = 0;
                
                colorSelectorShifterOSP.SelectLEDSelectorWithIndex(colorInt);
                
                var ledSelector = colorSelectorShifterOSP.GetLEDSelectorHandlers();
            
                // Reuses the selector handler, which selects radio index 1, plays the demo and
                // saves SHIFTEROSP=1 together with the color.
                OnLedSelectorShifterOSP(ledSelector[colorInt].GetCurrentColor(), colorInt);
            }
            
            var ledLayout = ProfileManagerHandler.LED.GetCurrentProfile();

            // Runs after the branch, so the radio index itself is what ends up stored as
            // SHIFTEROSP.
            ledLayout.AddOrUpdateIntKey(shifterOspStates.SHIFTEROSP, index);
            ProfileManagerHandler.LED.UpdateOrAddProfile(ledLayout);
        }

        /// <summary>
        /// Called both when a color is clicked and when OSP is switched on. It always turns OSP on
        /// and stores the clicked index.
        /// </summary>
        void OnLedSelectorShifterOSP(Color color, int index)
        {
            colorSelectorShifterOSP.DeselectAllSelectors();
            colorSelectorShifterOSP.SelectLEDSelectorWithIndex(index);
            radioButtonGroupShifterOSP.RadioButtonSelectWithIndex(1);
            
            SetShifterOspState(true, color, true);

            var ledLayout = ProfileManagerHandler.LED.GetCurrentProfile();
            ledLayout.AddOrUpdateIntKey(shifterOspStates.SHIFTEROSP, 1);
            ledLayout.AddOrUpdateIntKey(shifterOspStates.SHIFTEROSPCOLOR, index);
            ProfileManagerHandler.LED.UpdateOrAddProfile(ledLayout);
        }
        
        void SetShifterOspState(bool state, Color color, bool playDemo)
        {
            LedMediatorShifter.SetShifterOspState(state, color, playDemo);
        }

        void SetShifterState(ShifterGearLevels state)
        {
            // Any mode other than HPattern is sent to the sequential view.
            if (MediatorShifterMaster.CurrentShifter.InputMode == ShifterInputModes.HPattern)
            {
                Hshifter.SetGearState(state);
                return;
            }

            SequentialShifter.SetGearState(state);
        }


        public override void OnSubPanelDisable()
        {
        }

        public override void GetSavedSettings()
        {
            // Restores the OSP controls first, then the input mode from the shifter's profile.
            // Nothing more is done if that profile is null.
            GetOspSettings();

            var cachedCurrentGroups =
                ShifterProfileManager.GetProfile(MediatorShifterMaster.CurrentShifter.currentProfileGuid);
            if (cachedCurrentGroups == null)
                return;
            // The mode is applied again only when it differs from the mode the radio group shows.
            if (inputModeRadioButtonGroup.GetCurrentIndex() != (int)cachedCurrentGroups.inputMode)
            {
                HandleShifterModePropertyChanged(cachedCurrentGroups.inputMode);
            }
        }

        public int GetShifterButtonIndex(int[] buttonArray)
        {
            // For a null array, -1 is returned but lastButtonIndex keeps its previous value.
            if (buttonArray == null)
                return -1;

            var index = -1;
            for (int i = 0; i < buttonArray.Length; i++)
            {
                // Only an exact 1 counts as pressed, and the first match wins.
                if (buttonArray[i] == 1)
                {
                    index = i;
                    break;
                }
            }

            lastButtonIndex = index;

            return index;
        }

        /// <summary>
        /// Restores only the controls and does not call SetShifterOspState. A color is selected
        /// only when the saved OSP index is not 0.
        /// </summary>
        void GetOspSettings()
        {
            var savedOspInRadioButton = ProfileManagerHandler.LED.GetCurrentProfile()
                .TryGetIntKey(shifterOspStates.SHIFTEROSP, 1);
            radioButtonGroupShifterOSP.RadioButtonSelectWithIndex(savedOspInRadioButton);

            var savedOspInLedSelector = ProfileManagerHandler.LED.GetCurrentProfile()
                .TryGetIntKey(shifterOspStates.SHIFTEROSPCOLOR, 1);
            colorSelectorShifterOSP.DeselectAllSelectors();

            if (savedOspInRadioButton != 0)
            {
                colorSelectorShifterOSP.SelectLEDSelectorWithIndex(savedOspInLedSelector);
            }
        }
    }
}
