/*
 * Coordinates the SelectorButtonHandler controls that stand for the inputs of one wheel. It keeps
 * the list of selected controls, applies selection rules between control types when a control is
 * clicked, reports the resulting group type to registered listeners, and mirrors live device input
 * onto each control's indicators. Start registers OnSelectorClick with every control in
 * SelectorButtons, so that list must be filled before Start runs. Colour setters raise
 * colorChanged, and the next click on an unselected control then clears the old selection to start
 * a new group. OnEnable resets every control towards unselected and interactable.
 */
using MyBox;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem.Layouts;

namespace UI.WheelButtonSelector
{
    public class WheelButtonSelectorHandler : MonoBehaviour
    {
        /// <summary>
        /// Every control of this wheel; the index-based colour setters and colour lists are
        /// positional against this list.
        /// </summary>
        public List<SelectorButtonHandler> SelectorButtons = new List<SelectorButtonHandler>();
        /// <summary>
        /// Mirrors the controls whose Selected is true, in the order they were added; it is kept in
        /// step through AddOrRemoveButtonHandlerDependingOnState.
        /// </summary>
        public List<SelectorButtonHandler> SelectorButtonsSelected = new List<SelectorButtonHandler>();
        public SimDeviceClass wheelClass;

        /// <summary>
        /// Each listener receives the clicked control's type when at least one selection remains,
        /// or NONE when none does.
        /// </summary>
        List<Action<WheelButtonType>> groupSelectionActions = new List<Action<WheelButtonType>>();
        /// <summary>
        /// Set by every colour setter and cleared by the next click, so only the first click after
        /// a colour change can start a fresh group.
        /// </summary>
        bool colorChanged;

        void Start()
        {
            SubscribeToSelectorActions();
        }

        /// <summary>
        /// The reset goes through each control's OnClick, so OnSelectorClick and group listeners
        /// run during it; colorChanged is cleared afterwards.
        /// </summary>
        void OnEnable()
        {
            SetAllSelectorsToState(false, true);
            colorChanged = false;
        }

        IEnumerator SubScribeInOneFrame()
        {
            yield return new WaitForEndOfFrame();
            SubscribeToSelectorActions();
        }

        void SubscribeToSelectorActions()
        {
            foreach (var selectorButton in SelectorButtons)
            {
                selectorButton.AddSelectorClickAction(OnSelectorClick);
            }
        }

        /// <summary>
        /// Brings the selected list in line with the control's flag. A duplicate add is reported
        /// through ErrorInformer and skipped, and removing an absent control does nothing.
        /// </summary>
        void AddOrRemoveButtonHandlerDependingOnState(SelectorButtonHandler buttonHandler)
        {
            if (buttonHandler.Selected)
            {
                if (SelectorButtonsSelected.Contains(buttonHandler)) 
                {
                    ErrorInformer.AddErrorMessage("SelectorButtonsSelected already contains this selector button. Returning.");
                    return; 
                }
                SelectorButtonsSelected.Add(buttonHandler);
            }
            else
            {
                SelectorButtonsSelected.Remove(buttonHandler);
            }
        }

        /// <summary>
        /// True when the pair equals the compatible pair in either order; for example (ROTARY,
        /// BUTTON) checked against (BUTTON, ROTARY) returns true.
        /// </summary>
        bool CheckWheelButtonTypeCompatibility(WheelButtonType type1, WheelButtonType type2, WheelButtonType compatibleType1, WheelButtonType compatibleType2)
        {
            if (type1 == compatibleType2 && type2 == compatibleType1)
            {
                return true;
            }

            if (type1 == compatibleType1 && type2 == compatibleType2)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// By this point the clicked control's Selected has already been toggled if it is
        /// self-selectable, so the rules below act on its new state.
        /// </summary>
        void OnSelectorClick(SelectorButtonHandler buttonHandler)
        {
            // A click on an unselected control right after a colour change deselects every other
            // control, so the new colour applies to a fresh group.
            if (colorChanged && !SelectorButtonsSelected.Contains(buttonHandler))
            {
                foreach (var selectorButton in SelectorButtons)
                {
                    if (selectorButton != buttonHandler)
                    {
                        selectorButton.Selected = false;
                        if (SelectorButtonsSelected.Contains(selectorButton))
                        {
                            SelectorButtonsSelected.Remove(selectorButton);
                        }
                    }
                }
            }
            colorChanged = false;

            // Records the clicked control first so the type rules below see it in the selected
            // list.
            AddOrRemoveButtonHandlerDependingOnState(buttonHandler);

            // Paddles follow each other: selecting one paddle selects all paddles, and deselecting
            // one deselects them all. A paddle click clears every non-paddle, a rotary click
            // clears every non-rotary, and a button or rocker-switch click clears everything
            // except buttons and rocker switches. Example: with BUTTON 2 and ROCKERSWITCH 0
            // selected, clicking a ROTARY deselects both. Clicks on other types leave the rest
            // alone.
            foreach (var selectorButton in SelectorButtons)
            {
                if (buttonHandler.selectorType == WheelButtonType.PADDLE && selectorButton.selectorType == WheelButtonType.PADDLE)
                {
                    if (selectorButton != buttonHandler)
                    {
                        selectorButton.Selected = buttonHandler.Selected;
                        AddOrRemoveButtonHandlerDependingOnState(selectorButton);
                    }
                }
                else if (buttonHandler.selectorType == WheelButtonType.PADDLE)
                {
                    selectorButton.Selected = false;
                    AddOrRemoveButtonHandlerDependingOnState(selectorButton);
                }
                else if (buttonHandler.selectorType == WheelButtonType.ROTARY && selectorButton.selectorType != WheelButtonType.ROTARY)
                {
                    selectorButton.Selected = false;
                    AddOrRemoveButtonHandlerDependingOnState(selectorButton);
                }
                else if (buttonHandler.selectorType == WheelButtonType.BUTTON || buttonHandler.selectorType == WheelButtonType.ROCKERSWITCH)
                {
                    if(selectorButton.selectorType != WheelButtonType.BUTTON && selectorButton.selectorType != WheelButtonType.ROCKERSWITCH)
                    { 
                        selectorButton.Selected = false;
                        AddOrRemoveButtonHandlerDependingOnState(selectorButton);
                    }
                }
            }

            // The reported type is the clicked control's type, even if what remains selected is
            // another type. Example: deselecting a PADDLEBUTTON while a BUTTON stays selected
            // reports PADDLEBUTTON.
            if(SelectorButtonsSelected.Count > 0) { RunGroupSelectionActions(buttonHandler.selectorType); }
            else { RunGroupSelectionActions(WheelButtonType.NONE); }
        }

        void RunGroupSelectionActions(WheelButtonType type)
        {
            foreach (var action in groupSelectionActions)
            {
                action.Invoke(type);
            }
        }

        public void SelectGroupNone()
        {
            RunGroupSelectionActions(WheelButtonType.NONE);
        }

        public void AddGroupSelectionAction(Action<WheelButtonType> action)
        {
            groupSelectionActions.Add(action);
        }

        public void RemoveGroupSelectionAction(Action<WheelButtonType> action)
        {
            groupSelectionActions.Remove(action);
        }

        /// <summary>
        /// Indexes come back in selection order, not list order.
        /// </summary>
        public List<int> GetCurrentlySelectedIndexes()
        {
            List<int> indexList = new List<int>();
            foreach (var selectorButton in SelectorButtonsSelected)
            {
                indexList.Add(selectorButton.buttonIndex);
            }
            return indexList;
        }

        /// <summary>
        /// selectorIndex is positional in SelectorButtons and must be in range.
        /// </summary>
        public void SetSelectorColor(int selectorIndex, Color color, Color colorPressed)
        {
            SelectorButtons[selectorIndex].SetButtonColor(color, colorPressed);
            colorChanged = true;
        }

        public void SetSelectorColor(SelectorButtonHandler selector, Color color, Color colorPressed)
        {
            selector.SetButtonColor(color, colorPressed);
            colorChanged = true;
        }

        public void SetSelectorColorOnSelectedIndexes(Color color, Color colorPressed)
        {
            foreach (var selector in SelectorButtonsSelected)
            {
                selector.SetButtonColor(color, colorPressed);
            }
            colorChanged = true;
        }

        /// <summary>
        /// Pairs the n-th selector with the n-th entry of both lists, so each list needs at least
        /// as many entries as SelectorButtons; extra entries are not used.
        /// </summary>
        public void SetAllSelectorColorWithColorList(List<Color> colors, List<Color> colorsPressed)
        {
            int colorChecker = 0;
            foreach (var selector in SelectorButtons)
            {
                if (colorChecker >= SelectorButtons.Count)
                {
                    ErrorInformer.AddErrorMessage("Too many colors in color list. The extra colors will not be applied.");
                    return;
                }
                selector.SetButtonColor(colors[colorChecker], colorsPressed[colorChecker]);
                colorChecker++;
            }
            colorChanged = true;
        }

        public void SetAllSelectorsToOneColor(Color color, Color colorPressed)
        {
            foreach (var selector in SelectorButtons)
            {
                selector.SetButtonColor(color, colorPressed);
            }
            colorChanged = true;
        }

        /// <summary>
        /// Only currently selected controls are cleared. For a control without noColor, the clear
        /// colour gets alpha 1 and becomes black, which the brightness step leaves black.
        /// </summary>
        public void ClearAllSelectorColors()
        {
            foreach (var selector in SelectorButtonsSelected)
            {
                selector.SetButtonColor(Color.clear, Color.clear);
            }
            colorChanged = true;
        }

        /// <summary>
        /// State is flipped through OnClick, which toggles only self-selectable controls that have
        /// a button. Each click also runs OnSelectorClick, whose type rules may deselect other
        /// controls. Interactability is applied afterwards to every control.
        /// </summary>
        public void SetAllSelectorsToState(bool state, bool interactable = true)
        {
            foreach (var button in SelectorButtons)
            {
                if(button.Selected != state)
                {
                    button.OnClick();
                }
                button.SetButtonInteractability(interactable);
            }
        }

        /// <summary>
        /// Hidden controls are also skipped by OnHIODeviceInputChanged, so their indicators stop
        /// updating.
        /// </summary>
        public void SetAllSelectorsOfTypeActive(WheelButtonType type, bool active)
        {
            foreach (var button in SelectorButtons)
            {
                if(button.selectorType == type)
                {
                    button.gameObject.SetActive(active);
                }
            }
        }

        /// <summary>
        /// Both type and buttonIndex must match; if several controls share both, all of them are
        /// changed.
        /// </summary>
        public void SetSelectorOfTypeActive(WheelButtonType type, bool active, int index)
        {
            foreach (var button in SelectorButtons.Where(x => x.selectorType == type).ToArray())
            {
                if (button.buttonIndex == index)
                {
                    button.gameObject.SetActive(active);
                }
            }
        }

        /// <summary>
        /// Sends each active control the device input list for its type, read at the control's
        /// buttonIndex. PADDLE and NONE controls get no indicator updates.
        /// </summary>
        public void OnHIODeviceInputChanged(HIO_Device hioDevice)
        {
            foreach (var selectorButton in SelectorButtons)
            {
                if (!selectorButton.gameObject.activeSelf) { continue; }

                switch (selectorButton.selectorType)
                {
                    case WheelButtonType.PADDLE:
                        continue;
                    case WheelButtonType.NONE:
                        continue;
                    case WheelButtonType.BUTTON:
                        NewButtonInput(hioDevice.Buttons, selectorButton);
                        continue;
                    case WheelButtonType.ROTARY:
                        NewAbsoluteEncoderInput(hioDevice.AbsoluteEncoders, selectorButton);
                        continue;
                    case WheelButtonType.PADDLEBUTTON:
                        NewPaddleInput(hioDevice.Paddles, selectorButton);
                        continue;
                    case WheelButtonType.PADDLEANALOG:
                        NewPaddleAnalogInput(hioDevice.Clutches, selectorButton);
                        continue;
                    case WheelButtonType.ROCKERSWITCH:
                        NewRockerSwitchInput(hioDevice.RockerSwitches, selectorButton);
                        continue;
                    case WheelButtonType.THUMBENCODER:
                        NewRotaryIncrementalEncoderInput(hioDevice.Encoders, selectorButton);
                        continue;
                    case WheelButtonType.KINKYSWITCH:
                        NewKinkySwitchInput(hioDevice.KinkySwitches, selectorButton);
                        continue;
                    case WheelButtonType.HAT:
                        NewHatInput(hioDevice.Hats, selectorButton);
                        continue;
                }
            }
        }

        /// <summary>
        /// buttonIndex must be within the buttons list; there is no empty-list guard here.
        /// </summary>
        void NewButtonInput(List<HIO_Button> buttons, SelectorButtonHandler selectorButton)
        {
            int index = selectorButton.buttonIndex;
            selectorButton.SetIndicatorGroupIndicatorState(SelectorIndicatorIdentifierInput.BUTTON, buttons[index].Pressed);
        }

        /// <summary>
        /// Every indicator is hidden first, so only the current encoder state stays visible.
        /// </summary>
        void NewAbsoluteEncoderInput(List<HIO_AbsoluteEncoder> absoluteEncoders, SelectorButtonHandler selectorButton)
        {
            selectorButton.SetIndicatorGroupIndicatorStateAll(false);

            int index = selectorButton.buttonIndex;
            var absoluteEncoder = absoluteEncoders[index];

            bool pulsedPlus = absoluteEncoder.PulsedPlus;
            bool pulsedMinus = absoluteEncoder.PulsedMinus;
            bool pulsed = absoluteEncoder.Pulsed;

            // In incremental mode, minus pulses light TURNLEFT and plus pulses light TURNRIGHT.
            if (absoluteEncoder.Mode == AbsoluteEncoderMode.IncrementalPulse)
            {
                selectorButton.SetIndicatorGroupIndicatorState(SelectorIndicatorIdentifierInput.TURNLEFT, pulsedMinus);
                selectorButton.SetIndicatorGroupIndicatorState(SelectorIndicatorIdentifierInput.TURNRIGHT, pulsedPlus);
            }
            else if (absoluteEncoder.Mode == (AbsoluteEncoderMode.AbsolutePulse))
            {
                // The position is cast straight to the indicator enum, so position 3 addresses the
                // enum member whose value is 3. In this mode the indicator stays visible and
                // switches between the normal and ghost colours.
                int absoluteIndex = absoluteEncoder.AbsolutePosition;
                selectorButton.SetIndicatorGroupGhostIndicatorState((SelectorIndicatorIdentifierInput)absoluteIndex, pulsed);
            }
            else
            {
                // In other modes, the indicator at the position is shown solid, and all others
                // stay hidden from the clear above.
                int absoluteIndex = absoluteEncoder.AbsolutePosition;
                selectorButton.SetIndicatorGroupIndicatorState((SelectorIndicatorIdentifierInput)absoluteIndex, true);
            }
        }

        /// <summary>
        /// Plus pulses light TURNLEFT and minus pulses light TURNRIGHT. Indicators are not cleared
        /// first, so other indicators keep their last state.
        /// </summary>
        void NewRotaryIncrementalEncoderInput(List<HIO_Encoder> incrementalEncoders, SelectorButtonHandler selectorButton)
        {
            int index = selectorButton.buttonIndex;
            var incrementalEncoder = incrementalEncoders[index];

            selectorButton.SetIndicatorGroupIndicatorState(SelectorIndicatorIdentifierInput.TURNRIGHT, incrementalEncoder.PulsedMinus);
            selectorButton.SetIndicatorGroupIndicatorState(SelectorIndicatorIdentifierInput.TURNLEFT, incrementalEncoder.PulsedPlus);
        }

        /// <summary>
        /// With an empty list the indicators keep their last state; otherwise buttonIndex must be
        /// in range.
        /// </summary>
        void NewHatInput(List<HIO_Hat> hats, SelectorButtonHandler selectorButton)
        {
            if(hats.Count == 0) {return; }
            int index = selectorButton.buttonIndex;
            var hat = hats[index];

            selectorButton.SetIndicatorGroupIndicatorStateDirection(hat.HatDirection);
        }

        /// <summary>
        /// The direction, middle press and both turn pulses are all mirrored onto one control's
        /// indicators.
        /// </summary>
        void NewKinkySwitchInput(List<HIO_KinkySwitch> kinkySwitches, SelectorButtonHandler selectorButton)
        {
            if (kinkySwitches.Count == 0) { return; }

            int index = selectorButton.buttonIndex;
            var kinkySwitch = kinkySwitches[index];

            selectorButton.SetIndicatorGroupIndicatorStateDirection(kinkySwitch.HatDirection);
            selectorButton.SetIndicatorGroupIndicatorState(SelectorIndicatorIdentifierInput.BUTTON, kinkySwitch.PressedMiddle);
            selectorButton.SetIndicatorGroupIndicatorState(SelectorIndicatorIdentifierInput.TURNRIGHT, kinkySwitch.PulsedPlus);
            selectorButton.SetIndicatorGroupIndicatorState(SelectorIndicatorIdentifierInput.TURNLEFT, kinkySwitch.PulsedMinus);
        }

        /// <summary>
        /// Minus press drives BUTTON and plus press drives BUTTON2.
        /// </summary>
        void NewRockerSwitchInput(List<HIO_RockerSwitch> rockerSwitches, SelectorButtonHandler selectorButton)
        {
            int index = selectorButton.buttonIndex;
            selectorButton.SetIndicatorGroupIndicatorState(SelectorIndicatorIdentifierInput.BUTTON, rockerSwitches[index].PressedMinus);
            selectorButton.SetIndicatorGroupIndicatorState(SelectorIndicatorIdentifierInput.BUTTON2, rockerSwitches[index].PressedPlus);
        }

        /// <summary>
        /// In button mode, a press maps to full value 1 and a release to 0. Other modes pass the
        /// raw value, which the indicator clamps to 0..1 and reports when out of range.
        /// </summary>
        void NewPaddleAnalogInput(List<HIO_PaddleClutch> paddles, SelectorButtonHandler selectorButton)
        {
            int index = selectorButton.buttonIndex;

            if (paddles[index].Mode == PaddleMode.Button)
            {
                if (paddles[index].Pressed)
                {
                    selectorButton.SetIndicatorGroupIndicatorStateAnalog(SelectorIndicatorIdentifierInput.ANALOG, 1);
                }
                else
                {
                    selectorButton.SetIndicatorGroupIndicatorStateAnalog(SelectorIndicatorIdentifierInput.ANALOG, 0);
                }
            }
            else if (paddles[index].Mode == PaddleMode.Axis)
            {
                selectorButton.SetIndicatorGroupIndicatorStateAnalog(SelectorIndicatorIdentifierInput.ANALOG, paddles[index].Value);
            }
            else
            {
                selectorButton.SetIndicatorGroupIndicatorStateAnalog(SelectorIndicatorIdentifierInput.ANALOG, paddles[index].Value);
            }
        }

        /// <summary>
        /// Same as plain buttons, but read from the device's paddle list.
        /// </summary>
        void NewPaddleInput(List<HIO_Paddle> buttons, SelectorButtonHandler selectorButton)
        {
            int index = selectorButton.buttonIndex;
            selectorButton.SetIndicatorGroupIndicatorState(SelectorIndicatorIdentifierInput.BUTTON, buttons[index].Pressed);
        }

        /// <summary>
        /// Each control repaints with its stored colours; see SetShowPressed for display-only
        /// controls.
        /// </summary>
        public void SetShowPressedOnAll(bool show)
        {
            foreach (var selectorButton in SelectorButtons)
            {
                selectorButton.SetShowPressed(show);
            }
        }
    }
}
