/*
 * Drives the colors of a button's text meshes and images from pointer events and from the button's
 * interactable flag. Start registers pointer callbacks on the EventTrigger, which move the button
 * between normal, highlighted and pressed. LateUpdate watches button.interactable and switches to
 * normal or disabled when it changes. Every state change goes through ApplyColor, which records
 * the state so that a theme change can repaint it.
 */
using System;
using System.Collections.Generic;
using Optimization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Race_Hub_Scripts.Services;

public class ButtonColorHandler : MonoBehaviour
{
    public Button button;
    public EventTrigger eventTrigger;
    public List<ButtonColorTextMesh> buttonColorTextMeshes = new List<ButtonColorTextMesh>();
    public List<ButtonColorImage> buttonColorImages = new List<ButtonColorImage>();


    /// <summary>
    /// The interactable value seen last. LateUpdate compares against it so colors are reapplied
    /// only when the value changes.
    /// </summary>
    private bool _lastInteractableState;
    /// <summary>
    /// Set on enable so the first LateUpdate repaints unconditionally, because interactable may
    /// have changed while the object was disabled.
    /// </summary>
    private bool _ForceStateCheck;
    private ButtonState lastButtonState;

    /// <summary>
    /// Stays true from pointer down to pointer up. While it is set, enter and exit leave the color
    /// alone, so the pressed color holds if the pointer drags off.
    /// </summary>
    public bool mousePressed;

    private void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so only enabled handlers repaint on a theme
        // change.
        ColorStyleUtil.ThemeChangedEvent += OnThemeChanged;
        if (button == null)
        {
            button = GetComponent<Button>();
            if (button == null)
            {
                ErrorInformer.AddErrorMessage("ButtonColorHandler had no button assigned. Returning.");
                return;
            }
        }

        _ForceStateCheck = true;
    }

    private void OnDisable()
    {
        ColorStyleUtil.ThemeChangedEvent -= OnThemeChanged;
        if(button == null){ return; }
        // Resets to normal so a re-enabled button does not show a stale pressed or highlighted
        // color.
        ButtonStateNormal();
    }

    void Start()
    {
        if (button == null)
        {
            return;
        }
        
        ButtonStateNormal();
        // Start runs once, so each listener is added once; eventTrigger must be assigned.
        AddEvent(EventTriggerType.PointerEnter, OnPointerEnter);
        AddEvent(EventTriggerType.PointerExit, OnPointerExit);
        AddEvent(EventTriggerType.PointerDown, OnPointerDown);
        AddEvent(EventTriggerType.PointerUp, OnPointerUp);
    }

    void LateUpdate()
    {
        // While this flag is set nothing is checked, so an interactable change is picked up on a
        // later frame.
        if(GraphicsOptimization.graphicsUpdateNotNeeded) {return;}
        
        if (button == null)
        {
            return;
        }

        // A forced check uses up the frame; the normal comparison resumes on the next one.
        if (_ForceStateCheck)
        {
            HandleButtonInteractable(true);
            _ForceStateCheck = false;
            return;
        }
        HandleButtonInteractable();
    }

    public void ForceUpdate()
    {
        HandleButtonInteractable(true);
    }

    void HandleButtonInteractable(bool forceStateChange = false)
    {
        if (!forceStateChange)
            if (button.interactable == _lastInteractableState)
            {
                return;
            }

        _lastInteractableState = button.interactable;

        if (button.interactable)
        {
            ButtonStateNormal();
        }
        else
        {
            ButtonStateDisabled();
        }
    }

    void OnPointerEnter()
    {
        if (!button.interactable)
        {
            return;
        }

        if (mousePressed)
        {
            return;
        }

        ButtonStateHighlighted();
    }

    void OnPointerDown()
    {
        if (!button.interactable)
        {
            return;
        }

        mousePressed = true;
        ButtonStatePressed();
        ErrorInformer.AddMessage("User pressed button: " + ScenePathUtil.GetTransformScenePath(transform));
    }

    void OnPointerExit()
    {
        if (!button.interactable)
        {
            return;
        }

        if (mousePressed)
        {
            return;
        }

        ButtonStateNormal();
    }

    void OnPointerUp()
    {
        if (!button.interactable)
        {
            return;
        }

        mousePressed = false;
        // Release always returns to highlighted, even if the pointer has left, because exit was
        // ignored during the press.
        ButtonStateHighlighted();
    }

    void ButtonStateNormal()
    {
        ApplyColor(ButtonState.NORMAL);
    }

    void ButtonStateHighlighted()
    {
        ApplyColor(ButtonState.HIGHLIGHTED);
    }

    void ButtonStatePressed()
    {
        ApplyColor(ButtonState.PRESSED);
    }

    void ButtonStateSelected()
    {
        ApplyColor(ButtonState.SELECTED);
    }

    void ButtonStateDisabled()
    {
        ApplyColor(ButtonState.DISABLED);
    }


    void AddEvent(EventTriggerType triggerType, Action function)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = triggerType;
        // The event data is discarded; only the parameterless action runs.
        entry.callback.AddListener((data) => { function(); });
        eventTrigger.triggers.Add(entry);
    }

    private void ApplyColor(ButtonState buttonState)
    {
        // Stored so OnThemeChanged can reapply the same state with the new theme's colors.
        lastButtonState = buttonState;
        foreach (var buttonColorTextMesh in buttonColorTextMeshes)
        {
            buttonColorTextMesh.ApplyColor(buttonState);
        }

        foreach (var buttonColorImage in buttonColorImages)
        {
            buttonColorImage.ApplyColor(buttonState);
        }
    }

    public void ReplaceButtonColorImages(List<ButtonColorImage> images)
    {
        // Swapping the list does not repaint; the new images are colored on the next ApplyColor.
        buttonColorImages = images;
    }

    private void OnThemeChanged(object sender, EventArgs eventArgs)
    {
        ApplyColor(lastButtonState);
    }

    public void SetButtonColorToNormal()
    {
        // Clearing the press flag lets later enter and exit events change the color again.
        mousePressed = false;
        ButtonStateNormal();
    }

    /// <summary>
    /// This is the only path that applies the SELECTED state.
    /// </summary>
    public void SetbuttonColorHandlerState(ButtonState buttonState)
    {
        switch (buttonState)
        {
            case ButtonState.NORMAL:
                ButtonStateNormal();
                break;
            case ButtonState.PRESSED:
                ButtonStatePressed();
                break;
            case ButtonState.HIGHLIGHTED:
                ButtonStateHighlighted();
                break;
            case ButtonState.SELECTED:
                ButtonStateSelected();
                break;
            case ButtonState.DISABLED:
                ButtonStateDisabled();
                break;
        }
    }
}
