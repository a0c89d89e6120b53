/*
 * Drives a control's tint through normal, hover, pressed and disabled states, and their selected
 * variants, from pointer events and from the wrapper's selected and interactable changes. Init
 * must run first: it stores the tint handler and the wrapper's state getters, queues the normal
 * tint and adds a clear Image when none exists, giving pointer events a raycast target. Every tint
 * change goes through a queue that Update drains one entry at a time, every framesPerUpdate
 * frames, holding at most five pending changes.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;
using Image = UnityEngine.UI.Image;

public class UIInteractionStateHandler : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler,
    UnityEngine.EventSystems.IPointerExitHandler, UnityEngine.EventSystems.IPointerDownHandler,
    UnityEngine.EventSystems.IPointerUpHandler
{
    /// <summary>
    /// Pending tint changes, oldest first; the list is capped at maxUpdatesQueued by dropping the
    /// oldest entry.
    /// </summary>
    private List<Action> _updateQueue = new List<Action>();

    /// <summary>
    /// Number of frames between applied tint changes; zero or less applies each change at once and
    /// bypasses the queue.
    /// </summary>
    [SerializeField] private int framesPerUpdate = 1;
    private static int maxUpdatesQueued = 5;

    private ColorStyleTintHandlerManual _colorStyleTintHandler;

    private bool _lastInteractableState;

    private bool _mousePressed;


    public void Init(ControlWrapper controlWrapper, ColorStyleTintHandlerManual colorStyleTintHandler)
    {
        _colorStyleTintHandler = colorStyleTintHandler;
        
        _getInteractableStateAction = controlWrapper.GetInteractableState;
        _getSelectedStateAction = controlWrapper.GetSelectedState;
        
        StateNormal();

        if (!this || !gameObject)
        {
            ErrorInformer.AddErrorMessage("UIInteractionStateHandler.Init: this or gameObject is null.");
            return;
        }

        var image = gameObject.GetComponent<Image>();

        if (image == null)
        {
            image = gameObject.AddComponent<Image>();
        }

        image.color = Color.clear;

        // Each callback re-reads the other state through the stored getter, so the tint always
        // reflects the current pair.
        controlWrapper.AddSelectedStateChangedAction(selected =>
                OnSelectedOrInteractableStateChanged(selected, _getInteractableStateAction()));
            
        controlWrapper.AddInteractableStateChangedAction(interactable =>
                OnSelectedOrInteractableStateChanged(_getSelectedStateAction(), interactable));
    }

    private void Update()
    {
        HandleUpdateQueue();
    }

    private void HandleUpdateQueue()
    {
        if (_updateQueue.Count == 0) return;

        // Example with framesPerUpdate 2: the counter goes from 0 to 1 and waits, then reaches 2,
        // applies the change and resets to 0. Once the queue empties, the counter is set to
        // framesPerUpdate, so the next change added is applied on the following Update.
        currentFramesSinceLastUpdate++;

        if (currentFramesSinceLastUpdate < framesPerUpdate) return;

        currentFramesSinceLastUpdate = 0;
        _updateQueue[0]();
        _updateQueue.RemoveAt(0);

        if (_updateQueue.Count == 0)
            currentFramesSinceLastUpdate = framesPerUpdate;
    }

    private void AddUpdateToQueue(Action update)
    {
        if (framesPerUpdate <= 0)
        {
            update();
            return;
        }

        _updateQueue.Add(update);
        // With the default cap of 5, adding a sixth change drops the oldest, so rapid events keep
        // only the latest five and the newest is always applied last.
        if (_updateQueue.Count > maxUpdatesQueued)
            _updateQueue.RemoveAt(0);
    }

    private void StateNormal()
    {
        AddUpdateToQueue(() => _colorStyleTintHandler.SetNormal());
    }

    private void StateHover()
    {
        AddUpdateToQueue(() => _colorStyleTintHandler.SetHover());
    }

    private void StatePressed()
    {
        AddUpdateToQueue(() => _colorStyleTintHandler.SetPressed());
    }

    private void StateDisabled()
    {
        AddUpdateToQueue(() => _colorStyleTintHandler.SetDisabled());
    }

    private void StateSelectedNormal()
    {
        AddUpdateToQueue(() => _colorStyleTintHandler.SetSelectedNormal());
    }

    private void StateSelectedHover()
    {
        AddUpdateToQueue(() => _colorStyleTintHandler.SetSelectedHover());
    }

    private void StateSelectedPressed()
    {
        AddUpdateToQueue(() => _colorStyleTintHandler.SetSelectedPressed());
    }

    private void StateSelectedDisabled()
    {
        AddUpdateToQueue(() => _colorStyleTintHandler.SetSelectedDisabled());
    }


    private void OnSelectedOrInteractableStateChanged(bool selected, bool interactable)
    {
        //Fix for being stuck in pressed state
        if (_mousePressed && interactable)
        {
            // While the pointer is held, a change that leaves the control interactable re-applies
            // the pressed tint through OnPointerDown with null event data.
            OnPointerDown(null);
            return;
        }
        
        //Fix for being stuck in hover state
        if (_PointerEntered && interactable)
        {
            // While the pointer is over the control, the hover tint is re-applied the same way;
            // non-interactable changes fall through to the disabled tints.
            OnPointerEnter(null);
            return;
        }
        
        if (selected)
        {
            if(interactable)StateSelectedNormal();
            else StateSelectedDisabled();
        }
        else
        {
            if(interactable)StateNormal();
            else StateDisabled();
        }
    }

    private void OnSelectedOrInteractableStateChanged()
    {
        // Does nothing until Init has stored both getters.
        if (_getSelectedStateAction == null || _getInteractableStateAction == null)
            return;
        
        OnSelectedOrInteractableStateChanged(_getSelectedStateAction(), _getInteractableStateAction());
    }
    
    private bool _PointerEntered;

    private Func<bool>  _getSelectedStateAction;
    private Func<bool>  _getInteractableStateAction;

    private int currentFramesSinceLastUpdate;

    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (_getSelectedStateAction == null || _getInteractableStateAction == null)
            return;

        // Enter and exit are ignored while the control is not interactable or is pressed, so
        // dragging off a pressed control keeps the pressed tint until release; _PointerEntered is
        // not updated in those cases.
        if (!_getInteractableStateAction()) return;

        if (_mousePressed) return;

        _PointerEntered = true;

        if (_getSelectedStateAction())
            StateSelectedHover();
        else
            StateHover();
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (_getSelectedStateAction == null || _getInteractableStateAction == null)
            return;

        if (!_getInteractableStateAction()) return;

        if (_mousePressed) return;
        
        _PointerEntered = false;

        if (_getSelectedStateAction())
            StateSelectedNormal();
        else
            StateNormal();
    }

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (_getSelectedStateAction == null || _getInteractableStateAction == null)
            return;
        
        if (!_getInteractableStateAction()) return;

        _mousePressed = true;
        if (_getSelectedStateAction())
            StateSelectedPressed();
        else
            StatePressed();
    }

    public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Cleared before the guards, so a release always ends the pressed state, even on a control
        // that is now disabled. The hover tint is applied whether or not the pointer is still over
        // the control.
        _mousePressed = false;
        if (_getSelectedStateAction == null || _getInteractableStateAction == null)
            return;
        
        if (!_getInteractableStateAction()) return;
        
        _mousePressed = false;
        if (_getSelectedStateAction())
            StateSelectedHover();
        else
            StateHover();
    }
}
