/*
 * Keeps four separate callback lists for dropdown events (selected, trashed, renamed, added), and
 * lets callers register, unregister and fire them. Registering appends, so a delegate added twice
 * also runs twice. Each Run method calls its list in registration order with the arguments it is
 * given.
 */
using System;
using System.Collections.Generic;

public class DropDownActionCollection
{
    private List<Action<int>> dropDownSelectedDelegates = new List<Action<int>>();
    private List<Action<int>> dropDownTrashedDelegates = new List<Action<int>>();
    private List<Action<int, string>> dropDownRenamedDelegates = new List<Action<int, string>>();
    private List<Action<string>> dropDownAddDelegates = new List<Action<string>>();

    public void AddActionCollection(Action<int> selected, Action<int> trashed, Action<int, string> renamed, Action<string> add)
    {
        AddSelectedAction(selected);
        AddTrashedAction(trashed);
        AddRenamedAction(renamed);
        AddAddedAction(add);
    }

    /// <summary>
    /// Removal goes by delegate equality and drops only the first match in each list, so pass the
    /// same delegate instance that was registered.
    /// </summary>
    public void RemoveActionCollection(Action<int> selected, Action<int> trashed, Action<int, string> renamed, Action<string> add)
    {
        RemoveSelectedAction(selected);
        RemoveTrashedAction(trashed);
        RemoveRenamedAction(renamed);
        RemoveAddedAction(add);
    }

    public void AddSelectedAction(Action<int> action) { dropDownSelectedDelegates.Add(action); }
    public void AddTrashedAction(Action<int> action) { dropDownTrashedDelegates.Add(action); }
    public void AddRenamedAction(Action<int, string> action) { dropDownRenamedDelegates.Add(action); }
    public void AddAddedAction(Action<string> action) { dropDownAddDelegates.Add(action); }
    public void RemoveSelectedAction(Action<int> action) { dropDownSelectedDelegates.Remove(action); }
    public void RemoveTrashedAction(Action<int> action) { dropDownTrashedDelegates.Remove(action); }
    public void RemoveRenamedAction(Action<int, string> action) { dropDownRenamedDelegates.Remove(action); }
    public void RemoveAddedAction(Action<string> action) { dropDownAddDelegates.Remove(action); }

    /// <summary>
    /// foreach walks the live list, so adding or removing a callback from inside a callback throws
    /// InvalidOperationException, and a registered null throws NullReferenceException.
    /// </summary>
    public void RunSelectedActions(int index) { foreach(var a in dropDownSelectedDelegates) { a.Invoke(index); } }
    public void RunTrashedActions(int index) { foreach(var a in dropDownTrashedDelegates) { a.Invoke(index); } }
    public void RunRenamedActions(int index, string str) { foreach(var a in dropDownRenamedDelegates) { a.Invoke(index, str); } }
    public void RunAddActions(string str) { foreach(var a in dropDownAddDelegates) { a.Invoke(str); } }
}
