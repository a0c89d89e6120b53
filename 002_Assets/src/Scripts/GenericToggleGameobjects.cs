/*
 * Switches a set of GameObjects on or off, or destroys them, in response to build type, mouse
 * clicks, a one-shot timer, or public calls from UI events. Most paths go through StateUpdate:
 * forced calls apply the state, while unforced ones from Start, OnEnable and LateUpdate apply only
 * when a build-type flag matches the current build. Outside destroy mode, registered callbacks are
 * told each applied state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class GenericToggleGameobjects : MonoBehaviour
{
    public bool disableOnClick;
    public bool disableIfDevBuild;
    public bool disableIfNotDevBuild;
    public bool disableOnStart;
    public bool disableOnEnable;

    [Space] 
    [SerializeField] private bool stateToSet;
    [Space]
    public bool useTimer;
    private bool setTimerState = false;
    [SerializeField] private float timerTimeLeft;
    
    public bool disableOnLateUpdate = true;
    
    private List<Action<bool>> stateChangeCallbacks = new List<Action<bool>>();
    
    public bool destroyInsteadOfDisable;

    public float timerTime = 1;

    public GameObject[] objects;
    /// <summary>
    /// Debug.isDebugBuild is true in the editor and in development builds.
    /// </summary>
    private static bool isDebugBuild => Debug.isDebugBuild;

    void Start()
    {   
        timerTimeLeft = timerTime;
        if (disableOnStart)
        {
            if (disableIfDevBuild && isDebugBuild)
            {
                StateUpdate(false);
            }

            if (disableIfNotDevBuild && !isDebugBuild)
            {
                StateUpdate(false);
            }
        }
    }

    void LateUpdate()
    {
        if (disableOnClick)
        {
            if (Mouse.current.leftButton.wasPressedThisFrame)
            {
                StateUpdate(false, true);
            }
        }

        // This flag is on by default: with a matching build flag it deactivates the objects every
        // frame, and otherwise the unforced call does nothing.
        if (disableOnLateUpdate)
        {
            StateUpdate(false);
        }

        if (useTimer)
        {
            if (timerTimeLeft > 0)
            {
                timerTimeLeft -= Time.deltaTime;   
            }
        }

        // setTimerState latches, so stateToSet is applied once per countdown. Only
        // ResetStateAndTimer rearms it, since OnEnable restarts the countdown without clearing the
        // latch.
        if (timerTimeLeft <= 0 && useTimer && !setTimerState)
        {
            setTimerState = true;
            StateUpdate(stateToSet, true);

        }
    }

    void OnEnable()
    {
        timerTimeLeft = timerTime;
        if (disableOnEnable)
        {
            if (disableIfDevBuild && isDebugBuild)
            {
                StateUpdate(false);
            }

            if (disableIfNotDevBuild && !isDebugBuild)
            {
                StateUpdate(false);
            }
        }
    }

    public void ToggleObjectState()
    {
        foreach (var obj in objects)
        {
            obj.SetActive(!obj.activeSelf);
        }
    }

    public void SelectSpecificIndex(float index)
    {
        // Mathf.RoundToInt rounds halves to even, so 1.6 selects 2 and 2.5 also selects 2.
        SelectSpecificIndex(Mathf.RoundToInt(index));
    }
    
    public void SelectSpecificIndex(int index)
    {
        // Only the matching index stays active; an out-of-range index deactivates every object.
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].SetActive(i == index);
        }
    }
    
    public void SetObjectState(bool state)
    {
        StateUpdate(state, true);
    }

    public void SetObjectStateInverse(bool state)
    {
        StateUpdate(!state, true);
    }
    private void StateUpdate(bool state = true, bool force = false)
    {
        // A matching build flag applies the state even when force is false.
        if (disableIfDevBuild && isDebugBuild)
        {
            DisableStateChange(state);
            return;
        }

        if (disableIfNotDevBuild && !isDebugBuild)
        {
            DisableStateChange(state);
            return;
        }

        if (force)
        {
            DisableStateChange(state);
        }
    }

    private void DisableStateChange(bool state)
    {
        foreach (var obj in objects)
        {
            if (destroyInsteadOfDisable)
            {
                Destroy(obj);
            }
            else
            {
                obj.SetActive(state);
                // Callbacks run once per object, so with three objects each callback receives the
                // state three times.
                ActionUtil.RunActionListWithArguments(stateChangeCallbacks,state);
            }
        }
        // In destroy mode every listed object is destroyed, then this component's own GameObject.
        if(destroyInsteadOfDisable && gameObject != null)Destroy(gameObject);
    }

    public void ResetStateAndTimer(bool state)
    {
        SetObjectState(state);
        timerTimeLeft = timerTime;
        setTimerState = false;
    }

    public void AddStateChangeCallback(Action<bool> callback)
    {
        stateChangeCallbacks.Add(callback);
    }

    public void RemoveStateChangeCallback(Action<bool> callback)
    {
        stateChangeCallbacks.Remove(callback);

    }
}
