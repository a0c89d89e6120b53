/*
 * Ordered, duplicate-free list of parameterless callbacks, run through ActionUtil. With
 * removeActionOnRun set, the list empties after every run, so each action is one-shot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActionList
{
	public bool removeActionOnRun = false;
	
    public int Count { get{return actions.Count;} }
	
	public ActionList(){}
	public ActionList(bool removeActionOnRun){
		this.removeActionOnRun = removeActionOnRun;
	}
	
    /// <summary>
    /// The field initializer runs before either constructor body, so both constructors start with
    /// an empty list.
    /// </summary>
    private List<Action> actions = new List<Action>();

    public void AddAction(Action action)
    {
    	if(actions.Contains(action)) return;
        actions.Add(action);
    }

    public void AddActions(List<Action> actions){
    	foreach(var action in actions){
    		AddAction(action);
    	}
    }
    
    /// <summary>
    /// Reads the other instance's private list directly. Entries already present here are skipped.
    /// </summary>
    public void AddActions(ActionList actions){
    	foreach(var action in actions.actions){
    		AddAction(action);
    	}
    }

    public void RemoveAction(Action action)
    {
        actions.Remove(action);
    }

    /// <summary>
    /// Clear is reached only after ActionUtil returns. If the run throws, the actions stay
    /// registered even with removeActionOnRun set.
    /// </summary>
    public void RunActions()
    {
        if(actions.Count == 0) return;
        ActionUtil.RunActionList(actions);
        if(removeActionOnRun) actions.Clear();
    }
    
    public void TryRunActions()
    {
        if(actions.Count == 0) return;
        ActionUtil.TryRunActionList(actions);
        if(removeActionOnRun) actions.Clear();
    }
    
    public void Clear()
    {
        actions.Clear();
    }
    
    /// <summary>
    /// Same value as Count.
    /// </summary>
    public int GetLength(){
    	return actions.Count;
    }
}
