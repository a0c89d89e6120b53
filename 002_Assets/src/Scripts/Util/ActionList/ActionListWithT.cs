/*
 * Duplicate-free list of single-argument callbacks that each receive the value passed to
 * RunActions. A flag that is set for the length of a run makes Add, Remove and Clear log an error
 * through ErrorInformer when called from inside a callback. The change still goes ahead.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;

public class ActionListWithT<T>
{
    public int Count { get{ return actions.Count; } }

    private bool _isRunningActions = false;
    private List<Action<T>> actions = new List<Action<T>>();

    public void AddAction(Action<T> action)
    {
        if (_isRunningActions) ErrorInformer.AddErrorWithTrace("Adding action to ActionListWithT while actions are running.");
        if (actions.Contains(action)) return;
        actions.Add(action);
    }

    public void RemoveAction(Action<T> action)
    {
        if (_isRunningActions) ErrorInformer.AddErrorWithTrace("Removing action from ActionListWithT while actions are running.");
        actions.Remove(action);
    }

    public void ClearActions()
    {
        if (_isRunningActions) ErrorInformer.AddErrorWithTrace("Clearing actions from ActionListWithT while actions are running.");
        actions.Clear();
    }

    public void RunActions(T value)
    {
        // An empty list returns here without ever setting the running flag.
        if (actions.Count == 0) return;
        _isRunningActions = true;
        try
        {
            ActionUtil.RunActionListWithArguments(actions, value);
        }
        finally
        {
            // The finally block resets the flag even when a callback throws, so later edits are
            // not reported as happening during a run.
            _isRunningActions = false;
        }
    }
}
