using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The last published state of the controls matching a ControlWrapperInfo: the values (a list a value type, one entry
/// an index), and the interactable and visible states (one entry an index, null where nothing was published).
/// </summary>
public class UIDataState
{
    //Placed in a published list of strings where the entry already shown must stay
    public const string NullString = "<UIDataState.NullString>";

    public ControlWrapperInfo controlWrapperInfo;
    public readonly bool isDefaultState;

    private readonly Dictionary<Type, IList> _states = new Dictionary<Type, IList>();
    private List<bool?> _interactableStates = new List<bool?>();
    private List<bool?> _visibleStates = new List<bool?>();

    public UIDataState(ControlWrapperInfo controlWrapperInfo, bool isDefaultState = false)
    {
        this.controlWrapperInfo = controlWrapperInfo;
        this.isDefaultState = isDefaultState;
    }

    //A value goes into the list of its type (at index, or as the only entry); a published list is that list itself
    public void UpdateState<T>(T state, int index = -1)
    {
        if (index < 0 && state is IList)
        {
            _states.TryGetValue(typeof(T), out var oldList);
            _states[typeof(T)] = (IList)MergeStrings(oldList, state);
            return;
        }

        var listType = typeof(List<T>);
        if (!_states.TryGetValue(listType, out var list))
        {
            list = new List<T>();
            _states[listType] = list;
        }

        if (index < 0)
        {
            list.Clear();
            list.Add(state);
            return;
        }

        while (list.Count <= index)
            list.Add(default(T));
        list[index] = MergeStrings(list[index], state);
    }

    //A list of strings keeps the entries that are published as NullString
    private static object MergeStrings(object oldValue, object newValue)
    {
        if (newValue is string text && text == NullString)
            return oldValue;
        if (newValue is List<string> newStrings && oldValue is List<string> oldStrings)
        {
            var merged = new List<string>(newStrings);
            for (int i = 0; i < merged.Count; i++)
                if (merged[i] == NullString)
                    merged[i] = i < oldStrings.Count ? oldStrings[i] : null;
            return merged;
        }

        return newValue;
    }

    public void UpdateInteractableState(List<bool?> states) => _interactableStates = Merge(_interactableStates, states);

    public void UpdateVisibleState(List<bool?> states) => _visibleStates = Merge(_visibleStates, states);

    private static List<bool?> Merge(List<bool?> current, List<bool?> states)
    {
        var merged = new List<bool?>(current);
        while (merged.Count < states.Count)
            merged.Add(null);
        for (int i = 0; i < states.Count; i++)
            if (states[i].HasValue)
                merged[i] = states[i];
        return merged;
    }

    public T GetState<T>()
    {
        if (_states.TryGetValue(typeof(List<T>), out var list) && list.Count > 0 && list[0] is T value)
            return value;
        return default;
    }

    //The state of one index: its own entry, else the one published for all (index 0), else interactable
    public bool GetInteractable(int index) => GetIndexState(_interactableStates, index) ?? true;

    public bool? GetVisible(int index) => GetIndexState(_visibleStates, index) ?? true;

    private static bool? GetIndexState(List<bool?> states, int index)
    {
        if (index >= 0 && index < states.Count && states[index].HasValue)
            return states[index];
        return states.Count == 1 ? states[0] : null;
    }

    public void RunActionWithAllStates(Action<object> action)
    {
        foreach (var list in new List<IList>(_states.Values))
            action(list);
    }
}
