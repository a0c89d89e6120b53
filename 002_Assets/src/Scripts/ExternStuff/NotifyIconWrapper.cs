/*
 * Static wrapper that owns one tray notification icon and routes its events into registered
 * callback lists. SetNotifyIconIcon must run first, because it alone creates the icon and the
 * other icon members use it without a null check. Left-click, right-click and exit callbacks are
 * kept in separate lists without duplicates and run through ActionUtil. EnableContextMenuStrip
 * adds menu items that reuse the left-click and exit lists or publish UI interactions on UIBus.
 */
using UnityEngine;
using System;
using System.Drawing;
using System.Windows;
using System.Collections.Generic;

public static class NotifyIconWrapper
{
    /// <summary>
    /// Created lazily by SetNotifyIconIcon. A second call keeps the same icon and only replaces its
    /// image.
    /// </summary>
    private static System.Windows.NotifyIcon notifyIcon = null;
	private static IntPtr windowPointer = IntPtr.Zero;
    /// <summary>
    /// Makes sure Click and RightClick are hooked only once, whichever Add method runs first, so
    /// one click never runs its list twice.
    /// </summary>
    private static bool clickActionsAdded = false;
    private static List<System.Action> clickActions = new List<System.Action>();
    private static List<System.Action> clickActionsRight = new List<System.Action>();
	/// <summary>
	/// Filled by AddContextMenuExitAction and run only by the Exit menu item.
	/// </summary>
	private static List<System.Action> contextMenuExitActions = new List<System.Action>();
	
	private static string contextMenuExitString;
	
	public static void SetNotifyIconIcon(string iconPath){
		if(notifyIcon is null) notifyIcon = System.Windows.NotifyIcon.Create();
		notifyIcon.Icon = new Icon(iconPath);
	}

	/// <summary>
	/// On first use this subscribes both dispatchers, then registers the action for left clicks. A
	/// delegate equal to one already in the list is ignored.
	/// </summary>
	public static void AddNotifyClickEventAction(System.Action action)
    {
        if(clickActionsAdded is false)
        {
            notifyIcon.Click += RunClickActions;
            notifyIcon.RightClick += RunRightClickActions;
            clickActionsAdded = true;
        }
        
        if(clickActions.Contains(action) is false) clickActions.Add(action);
    }

    public static void AddNotifyRightClickEventAction(System.Action action)
    {
        if(clickActionsAdded is false)
        {
            notifyIcon.Click += RunClickActions;
            notifyIcon.RightClick += RunRightClickActions;
            clickActionsAdded = true;
        }
        
        if(clickActionsRight.Contains(action) is false) clickActionsRight.Add(action);
    }

    /// <summary>
    /// Also wired to the Show and Settings menu items, so those behave like a left click on the
    /// icon.
    /// </summary>
    private static void RunClickActions(object sender, EventArgs e)
    {
        ActionUtil.RunActionList(clickActions);
    }

    private static void RunRightClickActions(object sender, EventArgs e)
    {
        ActionUtil.RunActionList(clickActionsRight);
    }
    
	public static void AddContextMenuExitAction(System.Action action){
		if(contextMenuExitActions.Contains(action) is false) contextMenuExitActions.Add(action);
	}
    
	public static void SetNotifyIconTooltip(string tooltip){
		notifyIcon.Text = tooltip;
	}
	public static void SetNotifyIconVisible(bool visible){
		notifyIcon.Visible = visible;
	}
	/// <summary>
	/// Only stores the handle for GetWindowPointer. Nothing here uses it.
	/// </summary>
	public static void SetWindowPointer(IntPtr ptr){
		windowPointer = ptr;
	}
	public static IntPtr GetWindowPointer(){
		return windowPointer;
	}
	
	public static void SetContextMenuExitString(string text){
		contextMenuExitString = text;
	}
	
	/// <summary>
	/// Appends six items to the icon's existing menu strip. Each call adds another full set.
	/// </summary>
	public static void EnableContextMenuStrip(){
		ContextMenuStrip ctMenu = notifyIcon.ContextMenuStrip;
		ContextMenuStrip.MenuItem showMenu = new ContextMenuStrip.MenuItem(){
			Text = @"Show RaceHub",
			Visible = true
		};
		showMenu.Click += RunClickActions;
		ctMenu.Items.Add(showMenu);
		
		ContextMenuStrip.MenuItem centerMenu = new ContextMenuStrip.MenuItem(){
			Text = @"Center RaceHub (Ctrl+Alt+R)",
			Visible = true
		};
		centerMenu.Click += delegate(object sender, EventArgs e){
			RaceHubWindowHandler.ResetWindow();
		};
		ctMenu.Items.Add(centerMenu);
		
		ContextMenuStrip.MenuItem settingsMenu = new ContextMenuStrip.MenuItem(){
			Text = @"Settings",
			Visible = true
		};
		// Publishes the settings interaction first, then runs the left-click actions, so the same
		// response as a tray click follows.
		settingsMenu.Click += delegate(object sender, EventArgs e){
			UIBus.PublishUserInteraction(new ControlWrapperInfo(UIIdentifier.SettingsMenu), true);
			RunClickActions(sender, e);
		};
		ctMenu.Items.Add(settingsMenu);
		
		ContextMenuStrip.MenuItem supportMenu = new ContextMenuStrip.MenuItem(){
			Text = @"Support",
			Visible = true
		};
		supportMenu.Click += delegate(object sender, EventArgs e){
			UIBus.PublishUserInteraction(new ControlWrapperInfo(UIIdentifier.ExtraMenuSupport), true);
		};
		ctMenu.Items.Add(supportMenu);
		
		ContextMenuStrip.MenuItem storeMenu = new ContextMenuStrip.MenuItem(){
			Text = @"Store",
			Visible = true
		};
		storeMenu.Click += delegate(object sender, EventArgs e){
			UIBus.PublishUserInteraction(new ControlWrapperInfo(UIIdentifier.ExtraMenuStore), true);
		};
		ctMenu.Items.Add(storeMenu);
		
		ContextMenuStrip.MenuItem exitMenu = new ContextMenuStrip.MenuItem(){
			Text = @"Exit RaceHub",
			Visible = true
		};
		exitMenu.Click += RunexitActions;
		ctMenu.Items.Add(exitMenu);
		
	}
	
	/// <summary>
	/// Returns without doing anything if SetNotifyIconIcon was never called.
	/// </summary>
	public static void DisposeNotifyIcon(){
		if(notifyIcon == null) return;
		notifyIcon.Dispose();
	}
	
	private static void RunexitActions(object sender, System.EventArgs args)
    {
        ActionUtil.RunActionList(contextMenuExitActions);
    }
}
