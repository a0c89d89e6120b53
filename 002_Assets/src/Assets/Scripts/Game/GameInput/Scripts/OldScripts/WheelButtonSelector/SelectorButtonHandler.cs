/*
 * Drives one selectable wheel control in the selector UI. It keeps a selected flag and swaps the
 * button's colour images between a selected set and a normal set through the colour handler. It
 * tints its colour images with a pressed or an unpressed colour, and passes indicator updates on
 * to its indicator group. Callbacks registered with AddSelectorClickAction run after any
 * self-toggle of Selected, so listeners see the new state. With noButton set, the control only
 * displays: clicks, interactability changes and unforced colour changes are ignored, and Start
 * disables the colour handler's button instead of wiring a click listener.
 */
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.WheelButtonSelector
{
    [Serializable]
    public class SelectorButtonHandler : MonoBehaviour
    {
        /// <summary>
        /// Read by the group handler to choose which device input list feeds the indicators and
        /// which other selectors a click deselects.
        /// </summary>
        public WheelButtonType selectorType;
        /// <summary>
        /// Index into the device input list of this control's kind; also what
        /// GetCurrentlySelectedIndexes reports.
        /// </summary>
        public int buttonIndex;
        /// <summary>
        /// When true, a click toggles Selected before listeners run; when false, a click only
        /// notifies listeners.
        /// </summary>
        public bool selfSelectable;
        public bool noButton;
        /// <summary>
        /// When true, Start clears the tint, SetButtonColor keeps the incoming alpha instead of
        /// forcing it to 1, and SetShowPressed skips the brightness boost.
        /// </summary>
        public bool noColor;

        [SerializeField] UnityEngine.UI.Button button;
        [SerializeField] GameObject latchedImage;
        [SerializeField] UnityEngine.UI.Image[] colorImages;

        [SerializeField] List<ButtonColorImage> colorButtonSelected;
        [SerializeField] List<ButtonColorImage> colorButtonNormal;
        [SerializeField] ButtonColorHandler buttonColorHandler;

        [SerializeField] WheelButtonSelectorIndicatorGroup<SelectorIndicatorIdentifierInput> indicatorGroup;

        /// <summary>
        /// Stored after the alpha and brightness adjustments, so the getters return the colours
        /// actually painted.
        /// </summary>
        Color colorPressed;
        Color colorUnpressed;
        /// <summary>
        /// Chooses which of the two stored colours is painted on the colour images.
        /// </summary>
        bool showPressed;

        List<Action<SelectorButtonHandler>> selectorActions = new List<Action<SelectorButtonHandler>>();
        bool selected;
        /// <summary>
        /// The setter refreshes the colour images at once, so the group handler can change
        /// selection from outside without a click.
        /// </summary>
        public bool Selected { 
            get { 
                return selected; 
            }
            set {
                selected = value;
                CheckSelectableGraphicsState();
            }
        }

        /// <summary>
        /// Wires the click listener and applies the normal colour set before the optional clear
        /// tint, so a noColor control ends transparent.
        /// </summary>
        void Start()
        {
            if (!noButton)
            {
                button.onClick.AddListener(OnClick);

                buttonColorHandler.ReplaceButtonColorImages(colorButtonNormal);
                buttonColorHandler.ForceUpdate();
            }
            else
            {
                // The colour handler is optional for display-only controls, hence the null check
                // here only.
                if (buttonColorHandler)
                {
                    buttonColorHandler.button.interactable = false;
                    foreach (var colorButton in colorButtonNormal) { colorButton.image.gameObject.SetActive(false); }
                }
            }

            // force is needed because noButton would otherwise make SetButtonColor return early.
            if (noColor) { SetButtonColor(Color.clear, Color.clear, false, true); }

            SetLatchedMode(false);
        }

        /// <summary>
        /// Does nothing for noButton controls; otherwise the selected flag picks which image set
        /// the colour handler shows.
        /// </summary>
        void CheckSelectableGraphicsState()
        {
            if (!noButton)
            {
                if (selected)
                {
                    buttonColorHandler.ReplaceButtonColorImages(colorButtonSelected);
                    buttonColorHandler.ForceUpdate();
                    return;
                }

                buttonColorHandler.ReplaceButtonColorImages(colorButtonNormal);
                buttonColorHandler.ForceUpdate();
            }
        }

        public void AddSelectorClickAction(Action<SelectorButtonHandler> action)
        {
            selectorActions.Add(action);
        }

        /// <summary>
        /// The group handler also calls this from SetAllSelectorsToState to flip state, so
        /// listeners run on those calls too.
        /// </summary>
        public void OnClick()
        {
            if (noButton) { return; }

            if (selfSelectable) { Selected = !Selected; }
              

            foreach (var action in selectorActions)
            {
                action.Invoke(this);
            }
            // Runs after the listeners so any colour or selection changes they made are shown.
            buttonColorHandler.ForceUpdate();
        }

        public void SetButtonInteractability(bool interactable)
        {
            if (noButton) {  return; }

            button.interactable = interactable;
            buttonColorHandler.ForceUpdate();
        }

        /// <summary>
        /// Example with fullBrightness: (0.2, 0.1, 0.1) gives hue 0, saturation 0.5, value 0.2;
        /// value is raised to 1, giving (1, 0.5, 0.5). Black is left as is, because with zero
        /// saturation a raised value would turn it white.
        /// </summary>
        public void SetButtonColor(Color color, Color colorPress, bool fullBrightness = true, bool force = false)
        {
            if(noButton && !force) { return; }

            colorPressed = colorPress;
            colorUnpressed = color;
            if (!noColor) { colorPressed.a = 1; colorUnpressed.a = 1; }

            if (fullBrightness) 
            {
                if (colorPressed != Color.black) 
                {
                    Color.RGBToHSV(colorPressed, out float H, out float S, out float V);
                    colorPressed = Color.HSVToRGB(H, S, 1); 
                }
                if (colorUnpressed != Color.black) 
                {
                    Color.RGBToHSV(colorUnpressed, out float H, out float S, out float V);
                    colorUnpressed = Color.HSVToRGB(H, S, 1); 
                }
            }

            foreach (var image in colorImages)
            {
                // Every colour image gets the same colour; showPressed picks pressed or unpressed.
                if (showPressed) { image.color = colorPressed; }
                else { image.color = colorUnpressed; }
            }
        }

        /// <summary>
        /// Repaints with the stored colours. Because the call is not forced, a noButton control
        /// stores the flag but is not repainted.
        /// </summary>
        public void SetShowPressed(bool show)
        {
            showPressed = show;
            SetButtonColor(colorUnpressed, colorPressed, !noColor);
        }

        public void SetIndicatorGroupIndicatorState(SelectorIndicatorIdentifierInput inputIdentifier, bool state)
        {            
            indicatorGroup.SetIndicatorState(inputIdentifier, state);
        }

        public void SetIndicatorGroupGhostIndicatorState(SelectorIndicatorIdentifierInput inputIdentifier, bool state)
        {
            indicatorGroup.SetIndicatorGhostState(inputIdentifier, state);
        }

        public void SetIndicatorGroupIndicatorStateAnalog(SelectorIndicatorIdentifierInput inputIdentifier, float value)
        {
            indicatorGroup.SetIndicatorStateAnalog(inputIdentifier, value);
        }

        /// <summary>
        /// After conversion, exactly the matching one of the eight direction indicators is shown
        /// and the rest are hidden. If the converted value matches none of them, all eight are
        /// hidden.
        /// </summary>
        public void SetIndicatorGroupIndicatorStateDirection(HatDirectionType direction)
        {
            SelectorIndicatorIdentifierInput convertedDirection = DirectionUtil.HatDirectionToSelectorIndicator(direction);
            indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.UP, SelectorIndicatorIdentifierInput.UP == convertedDirection);
            indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.DOWN, SelectorIndicatorIdentifierInput.DOWN == convertedDirection);
            indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.LEFT, SelectorIndicatorIdentifierInput.LEFT == convertedDirection);
            indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.RIGHT, SelectorIndicatorIdentifierInput.RIGHT == convertedDirection);
            indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.UP_RIGHT, SelectorIndicatorIdentifierInput.UP_RIGHT == convertedDirection);
            indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.DOWN_RIGHT, SelectorIndicatorIdentifierInput.DOWN_RIGHT == convertedDirection);
            indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.DOWN_LEFT, SelectorIndicatorIdentifierInput.DOWN_LEFT == convertedDirection);
            indicatorGroup.SetIndicatorState(SelectorIndicatorIdentifierInput.UP_LEFT, SelectorIndicatorIdentifierInput.UP_LEFT == convertedDirection);
        }

        public void SetIndicatorGroupIndicatorStateAll(bool state)
        {
            indicatorGroup.SetAllIndicatorStates(state);
        }

        public Color GetColorPressed()
        {
            return colorPressed;
        }

        public Color GetColorUnpressed()
        {
            return colorUnpressed;
        }

        /// <summary>
        /// The latched image is optional; without one, latched mode has no visible effect.
        /// </summary>
        public void SetLatchedMode(bool latched)
        {
            if (latchedImage == null) { return; }

            latchedImage.SetActive(latched);
        }
    }
}
