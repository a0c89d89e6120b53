/*
 * Drives a two-state button by swapping an on and an off graphic, with optional on/off labels and
 * tooltip objects, while the current state lives in a private flag. Init runs from Start when
 * autoInit is set. It finds the Button, sizes the labels and hides the unused label side, applies
 * the stored state and configures tooltips. Every state change goes through SetButtonState, which
 * redraws the graphics. It calls every registered delegate in the order added, but only when the
 * value actually changes and notification is not suppressed. Hiding through SetVisibility blocks
 * graphic updates until the button is shown again, when the stored state is redrawn silently.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using TMPro;
using Race_Hub_Scripts.Services;
using UnityEngine.Localization;


public class ToggleButtonHandler : MonoBehaviour
{
    [SerializeField] public int FontSize = 16;

    public Button button;
    public TextMeshProUGUI textOn;
    public TextMeshProUGUI textOff;
    public TextMeshProUGUI textOnLeft;
    public TextMeshProUGUI textOffLeft;

    /// <summary>
    /// When true, Init and CheckButtonState leave font sizes, label visibility and label text
    /// untouched.
    /// </summary>
    public bool NoStringUpdate;
    public bool useText = true;
    public string textOnString;
    public string textOffString;
    public LocalizedString textOnStringLocalized;
    public LocalizedString textOffStringLocalized;
    public GameObject toggleGraphicsOn;
    public GameObject toggleGraphicsOff;
    public CanvasGroup canvasGroup;
    /// <summary>
    /// Chooses which label pair Init keeps: true hides textOn/textOff and keeps the Left pair,
    /// false hides the Left pair.
    /// </summary>
    public bool textLeftSide;

    //tooltip
    public LocalizedString toolTipStringOn;
    public LocalizedString toolTipStringOff;

    public bool useTooltips = false;
    public GameObject toolTipOn;
    public GameObject toolTipOff;
    public delegate void ToggleButtonDelegate(bool toggleValue);
    /// <summary>
    /// Called by UpdateDelegates with the new state; a delegate added twice is called twice.
    /// </summary>
    public List<ToggleButtonDelegate> toggleButtonDelegates = new List<ToggleButtonDelegate>();
    /// <summary>
    /// Starts false, so the first Init draws the off graphic unless SetButtonState ran earlier.
    /// </summary>
    private bool buttonState;
    /// <summary>
    /// While false, UpdateToggleGraphicsOn/Off return early, so state changes are stored but not
    /// drawn.
    /// </summary>
    private bool visible = true;
    public bool autoInit = true;

    void Start()
    {
        if (autoInit)
        {
            Init();
        }
    }

    public void Init()
    {
        if (button == null)
        {
            button = gameObject.GetComponent<Button>();
        }
        // All four text fields must be assigned here, since UpdateFontSize and both branches
        // dereference them.
        if (useText && !NoStringUpdate)
        {
            UpdateFontSize();
            if (textLeftSide)
            {
                textOn.gameObject.SetActive(false);
                textOff.gameObject.SetActive(false);
            }
            else
            {
                textOnLeft.gameObject.SetActive(false);
                textOffLeft.gameObject.SetActive(false);
            }
        }
        CheckButtonState();
        SubscribeToToggleEvent();
        SetupToolTip();
    }

    private void UpdateFontSize()
    {
        textOn.fontSize = FontSize;
        textOnLeft.fontSize = FontSize;
        textOff.fontSize = FontSize;
        textOffLeft.fontSize = FontSize;
    }

    private void CheckButtonState()
    {
        // Passing the current value only redraws: the equality check in SetButtonState returns
        // before delegates fire.
        if (buttonState)
        {
            SetButtonState(true);
        }
        else
        {
            SetButtonState(false);
        }
        if (useText && !NoStringUpdate)
        {
            // Hides every label when neither plain nor localized text is set; the assignments
            // below still run.
            if (textOnString == "" && textOffString == "" && textOnStringLocalized.IsEmpty && textOffStringLocalized.IsEmpty)
            {
                textOn.gameObject.SetActive(false);
                textOff.gameObject.SetActive(false);
                textOnLeft.gameObject.SetActive(false);
                textOffLeft.gameObject.SetActive(false);
            }
            // Localized text wins over the plain string when both are set, and the same value goes
            // to the right and left label.
            if (!textOnStringLocalized.IsEmpty)
            {
                textOn.text = textOnStringLocalized.GetLocalizedString();
                textOnLeft.text = textOnStringLocalized.GetLocalizedString();
            }
            else
            {
                textOn.text = textOnString;
                textOnLeft.text = textOnString;
            }
            if (!textOffStringLocalized.IsEmpty)
            {
                textOff.text = textOffStringLocalized.GetLocalizedString();
                textOffLeft.text = textOffStringLocalized.GetLocalizedString();
            }
            else
            {
                textOff.text = textOffString;
                textOffLeft.text = textOffString;
            }
        }
    }

    private void SetupToolTip()
    {
        // Both tooltip objects must be assigned, otherwise they are left untouched even when
        // useTooltips is set.
        if (toolTipOff == null || toolTipOn == null)
        {
            return;
        }
        if (useTooltips)
        {
            // Each tooltip object must carry a ToolTipInstantiator; its string is replaced with
            // the on or off text here.
            toolTipOn.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = toolTipStringOn;
            toolTipOff.GetComponent<ToolTipInstantiator>().toolTipLocalizedString = toolTipStringOff;
        }
        else
        {
            toolTipOn.SetActive(false);
            toolTipOff.SetActive(false);
        }
    }

    public void SetButtonState(bool state, bool withoutNotify = false)
    {
        // Graphics are redrawn before the equality check, so calling with the current state still
        // refreshes the visuals.
        if (state)
        {
            UpdateToggleGraphicsOn();
        }
        else
        {
            UpdateToggleGraphicsOff();
        }
        if (buttonState == state)
        {
            return;
        }
        buttonState = state;
        // withoutNotify stores the new state without calling delegates, as SetVisibility does when
        // restoring.
        if (!withoutNotify)
        {
            UpdateDelegates(state);
        }
    }

    public void SetButtonStateOnClick(bool state)
    {
        SetButtonState(state);
        // Logs every click through ErrorInformer, even when the state did not change.
        ErrorInformer.AddMessage("Toggle button " + gameObject.name + " clicked. New state is: " + state.ToString());
    }

    public void flipButtonStateOnClick()
    {
        // Example: stored false, a click calls SetButtonState(true), which shows the on graphic
        // and notifies delegates with true.
        SetButtonStateOnClick(!buttonState);
    }

    public void AddToToggleButtonDelegate(ToggleButtonDelegate toggleDelegateFunction)
    {
        toggleButtonDelegates.Add(toggleDelegateFunction);
    }

    private void UpdateDelegates(bool state)
    {
        // Delegates run synchronously on the caller's frame, in insertion order.
        foreach (ToggleButtonDelegate func in toggleButtonDelegates)
        {
            func(state);
        }
    }

    private void SubscribeToToggleEvent()
    {
    }

    public bool GetButtonState()
    {
        return (buttonState);
    }

    private void UpdateToggleGraphicsOn()
    {
        // Hidden buttons skip the redraw; SetVisibility(true) redraws the stored state later.
        if (!visible) {return;}
        toggleGraphicsOn.SetActive(true);
        toggleGraphicsOff.SetActive(false);
        if (useTooltips)
        {
            // Only the tooltip object matching the state is active, so hovering shows the on or
            // off text.
            toolTipOn.SetActive(true);
            toolTipOff.SetActive(false);
        }
    }

    private void UpdateToggleGraphicsOff()
    {
        if (!visible) {return;}
        toggleGraphicsOn.SetActive(false);
        toggleGraphicsOff.SetActive(true);
        if (useTooltips)
        {
            toolTipOn.SetActive(false);
            toolTipOff.SetActive(true);
        }
    }

    public void SetInteractability(bool interactable)
    {
        button.interactable = interactable;
    }

    public void SetVisibility(bool state)
    {
        visible = state;
        // Both graphics are switched together; when showing, the SetButtonState call below then
        // turns off the one that does not match.
        toggleGraphicsOn.SetActive(state);
        toggleGraphicsOff.SetActive(state);
        if (state)
        {
            // The state is unchanged, so this call only redraws and no delegate fires.
            SetButtonState(buttonState, true);
        }
    }

    public bool GetVisibility()
    {
        return visible;
    }
    public void SetToggleActiveState(bool state)
    {
        // Toggles the CanvasGroup component itself, not its interactable or alpha values.
        canvasGroup.enabled = state;
    }
}
