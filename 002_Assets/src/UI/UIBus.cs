/*
 * Keeps the latest state of each UI control in static lists, pushes it to registered control
 * wrappers and subscribers, and routes user interactions from wrappers to handlers. Interaction
 * handlers are keyed by identifier, interaction, type and value type. Publish methods build a
 * ControlWrapperInfo and merge the new value, visibility or interactable flags into the matching
 * UIDataState, or create one. They then notify matching wrappers and permanent subscribers at once
 * through ReactToDataStateChange. Wrappers register into a pending list; each LateUpdate moves
 * them into the live list, replays every stored state to them, and hands the queued state reads to
 * PostReadyUtil. All collections are static and are rebuilt at subsystem registration, and the
 * component instance is what drives LateUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using TMPro;
using UnityEngine;

public class UIBus : SingletonMonoBehaviour<UIBus>
{
    /// <summary>
    /// Live wrappers that receive state changes; entries come only from ControlWrappersNew during
    /// HandleIncomingWrappers.
    /// </summary>
    private static List<ControlWrapperBase> ControlWrappers = new List<ControlWrapperBase>();
    /// <summary>
    /// Wrappers registered since the last LateUpdate, held here so they can be given every stored
    /// state in one pass before joining the live list.
    /// </summary>
    private static List<ControlWrapperBase> ControlWrappersNew = new List<ControlWrapperBase>();
    /// <summary>
    /// One UIDataState per control key, matched with EqualsWithoutValueTypes, kept so late wrappers
    /// and readers can be given the current state.
    /// </summary>
    private static List<UIDataState> controlStatesCurrent = new List<UIDataState>();
    /// <summary>
    /// Handed to GetCurrentDataStateWithAction callers when no stored state matches their key.
    /// </summary>
    private static UIDataState defaultState = new UIDataState(new ControlWrapperInfo(UIIdentifier.None, UIHandlerInteraction.None, UIHandlerType.All), true);

    /// <summary>
    /// Handlers for interactions without a value; several subscribers for one key are combined into
    /// one multicast delegate.
    /// </summary>
    private static Dictionary<ControlWrapperInfo, Action> ControlWrapperActions = new Dictionary<ControlWrapperInfo, Action>();
    /// <summary>
    /// Handlers for interactions that carry a value; each key includes the value type, and each
    /// delegate is the type-checking wrapper built in SubscribeToUserInteractionWithValue.
    /// </summary>
    private static Dictionary<ControlWrapperInfo, Action<object>> ControlWrapperActionsObject = new Dictionary<ControlWrapperInfo, Action<object>>();

    /// <summary>
    /// Reads queued by GetCurrentDataStateWithAction, run through PostReadyUtil from LateUpdate.
    /// </summary>
    private static ActionList dataStateActions = new ActionList(true);
    /// <summary>
    /// Subscribers run on every change to the state with a matching key, for as long as the program
    /// runs.
    /// </summary>
    private static Dictionary<ControlWrapperInfo, ActionListWithT<UIDataState>> dataStateActionsPermanent = new Dictionary<ControlWrapperInfo, ActionListWithT<UIDataState>>();

    //=============================================================================================================================================
    //Static setup.

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStaticState()
    {
        // Unity calls this at SubsystemRegistration, before the first scene loads, so each play
        // session starts with empty collections even when statics survive from an earlier session.
        ControlWrappers = new List<ControlWrapperBase>();
        ControlWrappersNew = new List<ControlWrapperBase>();
        controlStatesCurrent = new List<UIDataState>();

        ControlWrapperActions = new Dictionary<ControlWrapperInfo, Action>();
        ControlWrapperActionsObject = new Dictionary<ControlWrapperInfo, Action<object>>();

        dataStateActions = new ActionList(true);
        dataStateActionsPermanent = new Dictionary<ControlWrapperInfo, ActionListWithT<UIDataState>>();
    }

    //=============================================================================================================================================
    //The update from a ControlWrapper trigger system.

    private void LateUpdate()
    {
        // New wrappers are merged before the state reads are queued, so both see the same stored
        // states.
        HandleIncomingWrappers();
        PostReadyUtil.AddPostReadyAction(dataStateActions.RunActions);
    }

    private static void HandleIncomingWrappers()
    {
        // Destroyed wrappers are dropped first, so the replay below never touches them.
        RemoveDestroyedWrappers();

        if (ControlWrappersNew.Count > 0)
        {
            ControlWrappers.AddRange(ControlWrappersNew);

            foreach (var uiDataState in controlStatesCurrent)
            {
                // Every stored state is replayed to the new wrappers only, so a wrapper created
                // after a publish still shows the published value.
                UpdateWrappersWithStateChange(ControlWrappersNew, uiDataState);
            }

            ControlWrappersNew.Clear();
        }
    }

    private static void RemoveDestroyedWrappers()
    {
        // The implicit bool test is false for destroyed Unity objects, so this drops wrappers
        // whose GameObject was destroyed without unsubscribing.
        ControlWrappers.RemoveAll((wrapper) => !wrapper);
        ControlWrappersNew.RemoveAll((wrapper) => !wrapper);
    }

    //Call to update controlWrappers when one case changes in the currentDataState.
    private static void ReactToDataStateChange(UIDataState uiDataState)
    {
        RemoveDestroyedWrappers();

        foreach (var wrapper in ControlWrappers)
        {
            // Wrappers are matched with Equals on the full info, while the stored state itself was
            // found with EqualsWithoutValueTypes.
            if (wrapper.GetControlWrapperInfo().Equals(uiDataState.controlWrapperInfo))
                wrapper.UpdateWrapperWithStateChange(uiDataState);
        }

        // The loop runs over a snapshot, so a subscriber that adds a new key while it runs does
        // not break the enumeration.
        foreach (var item in dataStateActionsPermanent.ToList())
        {
            if(item.Key.Equals(uiDataState.controlWrapperInfo))
                item.Value.RunActions(uiDataState);
        }
    }

    //Is the main place of update the ui data state.
    private static void UpdateUIDataState<T>(ControlWrapperInfo info, T state, int index = -1)
    {
        // The first stored state whose key matches, ignoring value types, is updated in place, and
        // the method returns; only when none matches is a new state created and stored.
        foreach (var item in controlStatesCurrent)
        {
            if (info.EqualsWithoutValueTypes(item.controlWrapperInfo))
            {
                item.UpdateState(state, index);
                ReactToDataStateChange(item);
                return;
            }
        }

        var newState = new UIDataState(info);
        newState.UpdateState(state, index);
        controlStatesCurrent.Add(newState);
        ReactToDataStateChange(newState);
    }

    //Is the main place of update the ui data state.
    private static void UpdateUIDataStateVisibility(ControlWrapperInfo info, bool state)
    {
        ErrorInformer.AddMessageWithTraceIfDebugMode($"Control Visibility state published: {state} identifier: {info.identifier} type: {info.type}");
        // A single bool becomes a one-entry list so both visibility overloads share
        // UIDataState.UpdateVisibleState.
        List<bool?> states = new List<bool?>() { state };

        foreach (var item in controlStatesCurrent)
        {
            if (item.controlWrapperInfo.EqualsWithoutValueTypes(info))
            {
                item.UpdateVisibleState(states);
                ReactToDataStateChange(item);
                return;
            }
        }

        var newState = new UIDataState(info);
        newState.UpdateVisibleState(states);
        controlStatesCurrent.Add(newState);
        ReactToDataStateChange(newState);
    }

    //Is the main place of update the ui data state.
    private static void UpdateUIDataStateVisibility(ControlWrapperInfo info, List<bool?> state)
    {
        ErrorInformer.AddMessageWithTraceIfDebugMode($"Control Visibility state published: {state} identifier: {info.identifier} type: {info.type}");

        foreach (var item in controlStatesCurrent)
        {
            if (item.controlWrapperInfo.EqualsWithoutValueTypes(info))
            {
                item.UpdateVisibleState(state);
                ReactToDataStateChange(item);
                return;
            }
        }

        var newState = new UIDataState(info);
        newState.UpdateVisibleState(state);
        controlStatesCurrent.Add(newState);
        ReactToDataStateChange(newState);
    }

    //Is the main place of update the ui data state.
    private static void UpdateUIDataStateInteractable(ControlWrapperInfo info, bool state, int index = -1)
    {
        ErrorInformer.AddMessageWithTraceIfDebugMode($"Control interactable state published: {state} identifier: {info.identifier} type: {info.type} index: {index}");
        List<bool?> states;

        // A negative index means the flag applies as a single entry. Otherwise the list is padded
        // with nulls up to the index, for example index 2 and true give [null, null, true], so
        // only that slot carries a value.
        if (index < 0)
        {
            states = new List<bool?>() { state };
        }
        else
        {
            states = new List<bool?>();
            for (int i = 0; i <= index; i++)
            {
                if (i == index)
                    states.Add(state);
                else
                    states.Add(null);
            }
        }

        foreach (var item in controlStatesCurrent)
        {
            if (item.controlWrapperInfo.EqualsWithoutValueTypes(info))
            {
                item.UpdateInteractableState(states);
                ReactToDataStateChange(item);
                return;
            }
        }

        var newState = new UIDataState(info);
        newState.UpdateInteractableState(states);
        controlStatesCurrent.Add(newState);
        ReactToDataStateChange(newState);
    }

    //Is the main place of update the ui data state.
    private static void UpdateUIDataStateInteractable(ControlWrapperInfo info, List<bool?> state)
    {
        ErrorInformer.AddMessageWithTraceIfDebugMode($"Control interactable state published: {state} identifier: {info.identifier} type: {info.type}");

        foreach (var item in controlStatesCurrent)
        {
            if (item.controlWrapperInfo.EqualsWithoutValueTypes(info))
            {
                item.UpdateInteractableState(state);
                ReactToDataStateChange(item);
                return;
            }
        }

        var newState = new UIDataState(info);
        newState.UpdateInteractableState(state);
        controlStatesCurrent.Add(newState);
        ReactToDataStateChange(newState);
    }

    //Call this to get the data when it is available. After all data has been updated.
    public static void GetCurrentDataStateWithAction(ControlWrapperInfo info, Action<UIDataState> action)
    {
        // The lookup runs when the queued actions run, not now, so the caller gets the state as it
        // stands after the rest of this frame's publishes.
        dataStateActions.AddAction(() =>
        {
            foreach (var item in controlStatesCurrent)
            {
                if (item.controlWrapperInfo.Equals(info))
                {
                    action(item);
                    return;
                }
            }

            action(defaultState);
        });
    }

    //Call this to subscribe to a state change. A ControlWrapper subscribes to this already.
    public static void SubscribeToDataStateChange(ControlWrapperInfo info, Action<UIDataState> action)
    {
        // When the key already has a subscriber list, the action is appended to it; in both
        // branches the subscriber is also queued one read of the current state, or of
        // defaultState.
        foreach (var item in dataStateActionsPermanent)
        {
            if(item.Key.Equals(info))
            {
                item.Value.AddAction(action);
                GetCurrentDataStateWithAction(info, action);
                return;
            }
        }

        dataStateActionsPermanent.Add(info, new ActionListWithT<UIDataState>());
        dataStateActionsPermanent[info].AddAction(action);
        GetCurrentDataStateWithAction(info, action);
    }

    private static void UpdateWrappersWithStateChange(List<ControlWrapperBase> wrappers, UIDataState newDataState)
    {
        foreach (var wrapper in wrappers)
        {
            // Wrappers not yet Initialized are skipped here, and they get only the changes that
            // arrive after they join the live list.
            if (wrapper && wrapper.GetControlWrapperInfo().Equals(newDataState.controlWrapperInfo) && wrapper.Initialized)
                wrapper.UpdateWrapperWithStateChange(newDataState);
        }
    }

    //=============================================================================================================================================
    //Functions to run when an interaction with a control wrapper happens.

    public static void SubscribeToUserInteraction(System.Action action, UIIdentifier identifier, UIHandlerInteraction interaction, UIHandlerType type = UIHandlerType.All)
    {
        // A None identifier is ignored, so no handler can be registered under it.
        if (identifier == UIIdentifier.None)
            return;

        ControlWrapperInfo info = BuildControlWrapperInfo(identifier, interaction, type);

        if (ControlWrapperActions.TryGetValue(info, out Action function))
        {
            // The delegates are combined, so every subscriber for the key runs in the order it
            // subscribed.
            ControlWrapperActions[info] = function + action;
            return;
        }

        ControlWrapperActions[info] = action;
    }

    public static void SubscribeToUserInteractionWithValue<T>(Action<T> action, UIIdentifier identifier, UIHandlerInteraction interaction, UIHandlerType type = UIHandlerType.All)
    {
        // A value whose runtime type is not T, including null, is logged as an error instead of
        // reaching the handler.
        void handleActionObject(object value)
        {
            if (value is T input)
                action(input);
            else
                ErrorInformer.AddErrorWithTrace(
                    $"UIBus user interaction value type mismatch. Expected {typeof(T)}, got {value?.GetType()}.");
        }

        if (identifier == UIIdentifier.None)
            return;

        // typeof(T) is part of the key, so handlers for the same control but different value types
        // stay separate.
        ControlWrapperInfo info = BuildControlWrapperInfo(identifier, interaction, type, typeof(T));

        if (ControlWrapperActionsObject.TryGetValue(info, out Action<object> function))
        {
            ControlWrapperActionsObject[info] = function + handleActionObject;
            return;
        }

        ControlWrapperActionsObject[info] = handleActionObject;
    }

    public static void SubscribeToUserInteractionWithValue<T>(Action<T> action, UIIdentifier identifier)
    {
        // Subscribes for every interaction and handler type of the identifier.
        SubscribeToUserInteractionWithValue(action, identifier, UIHandlerInteraction.All, UIHandlerType.All);
    }

    private static ControlWrapperInfo BuildControlWrapperInfo(UIIdentifier identifier, UIHandlerInteraction interaction, UIHandlerType type, Type valueType = null)
    {
        return new ControlWrapperInfo(identifier, interaction, type, valueType);
    }

    //=============================================================================================================================================
    //Functions to publish new control states.

    public static void PublishControlInteractableState(UIIdentifier identifier, bool state, UIHandlerType type = UIHandlerType.All)
    {
        if (identifier == UIIdentifier.None)
            return;

        // Interactable and visibility publishes are keyed with interaction All and no value type.
        UpdateUIDataStateInteractable(new ControlWrapperInfo(identifier, UIHandlerInteraction.All, type), state);
    }

    public static void PublishControlInteractableState(UIIdentifier identifier, bool state, int index, UIHandlerType type = UIHandlerType.All)
    {
        if (identifier == UIIdentifier.None)
            return;

        UpdateUIDataStateInteractable(new ControlWrapperInfo(identifier, UIHandlerInteraction.All, type), state, index);
    }

    public static void PublishControlInteractableState(UIIdentifier identifier, List<bool?> state, UIHandlerType type = UIHandlerType.All)
    {
        if (identifier == UIIdentifier.None)
            return;

        UpdateUIDataStateInteractable(new ControlWrapperInfo(identifier, UIHandlerInteraction.All, type), state);
    }

    public static void PublishControlVisibility(UIIdentifier identifier, bool state, UIHandlerType type = UIHandlerType.All)
    {
        if (identifier == UIIdentifier.None)
            return;

        UpdateUIDataStateVisibility(new ControlWrapperInfo(identifier, UIHandlerInteraction.All, type), state);
    }

    public static void PublishControlValue<T>(UIIdentifier identifier, T value, UIHandlerType type = UIHandlerType.All)
    {
        // The value is logged before the None check, so publishes with a None identifier still
        // appear in the log.
        string text = $"Control value published: {value} | identifier: {identifier} | type: {type}";

        if (DebugManager.IsDebugging)
            ErrorInformer.AddMessageWithTrace(text);
        else
            ErrorInformer.AddMessage(text);

        if (identifier == UIIdentifier.None)
            return;

        // The key carries typeof(T) as its value type, which wrappers compare with Equals in
        // ReactToDataStateChange.
        UpdateUIDataState(BuildControlWrapperInfo(identifier, UIHandlerInteraction.All, type, typeof(T)), value);
    }

    public static void PublishControlValue<T>(UIIdentifier identifier, T value, int index, UIHandlerType type = UIHandlerType.All)
    {
        string text = $"Control value published: {value} | identifier: {identifier} | type: {type}";

        if (DebugManager.IsDebugging)
            ErrorInformer.AddMessageWithTrace(text);
        else
            ErrorInformer.AddMessage(text);

        if (identifier == UIIdentifier.None)
            return;

        // The index is passed to UIDataState.UpdateState so only that slot is changed.
        UpdateUIDataState(BuildControlWrapperInfo(identifier, UIHandlerInteraction.All, type, typeof(T)), value, index);
    }

    public static void PublishControlValue<T>(UIIdentifier identifier, List<T> values, UIHandlerType type = UIHandlerType.All)
    {
        // Null entries print as "null", so the log line can be built from a list that holds nulls.
        string text = $"Control values published: [{string.Join(", ", values.Select(value => value?.ToString() ?? "null"))}] identifier: {identifier} type: {type}";

        if (DebugManager.IsDebugging)
            ErrorInformer.AddMessageWithTrace(text);
        else
            ErrorInformer.AddMessage(text);

        if (identifier == UIIdentifier.None)
            return;

        // The key's value type is the element type T, while the whole list is stored as the state.
        UpdateUIDataState(BuildControlWrapperInfo(identifier, UIHandlerInteraction.All, type, typeof(T)), values);
    }

    //=============================================================================================================================================
    //Functions for ControlWrappers to use.

    public static void SubscribeControlWrapperIfNotSubscribed(ControlWrapperBase controlWrapper)
    {
        // Both lists are checked, so a wrapper is never queued twice or requeued after joining the
        // live list.
        if (ControlWrappers.Contains(controlWrapper))
            return;

        if (ControlWrappersNew.Contains(controlWrapper))
            return;

        ControlWrappersNew.Add(controlWrapper);
    }

    public static void UnsubscribeControlWrapperIfSubscribed(ControlWrapperBase controlWrapper)
    {
        // A wrapper that is already destroyed is not removed here; RemoveDestroyedWrappers drops
        // it on the next pass.
        if (!controlWrapper)
            return;

        ControlWrappers.Remove(controlWrapper);
        ControlWrappersNew.Remove(controlWrapper);
    }

    public static void PublishUserInteraction(ControlWrapperInfo info, bool log = true)
    {
        if (log)
            ErrorInformer.AddMessage("User interaction happened with info: " + info?.ToString());

        if (info.identifier == UIIdentifier.None)
            return;

        // The matching handlers are invoked inside RunActionWhenInstanceExists rather than
        // directly, and iterate over a snapshot so a handler can subscribe without breaking the
        // loop.
        UIBus.RunActionWhenInstanceExists(() =>
        {
            foreach (var action  in ControlWrapperActions.ToList())
            {
                if(action.Key.Equals(info))
                    action.Value();
            }
        });
    }

	public static void PublishUserInteractionWithValue<T>(ControlWrapperInfo info, T value, bool log = true)
	{
		if (log)
			ErrorInformer.AddMessage($"User interaction with value: {value} of type {typeof(T)} and info: {info}");

		if (info.identifier == UIIdentifier.None)
			return;

		UIBus.RunActionWhenInstanceExists(() =>
		{
			foreach (var action in ControlWrapperActionsObject.ToList())
            {
                // Both the full key and the value type must match T, so a value published as a
                // different type reaches no handler.
                if (action.Key.Equals(info) && action.Key.valueType == typeof(T))
                    action.Value(value);
            }
            
		});
	}
}
