using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using UnityEngine;

namespace ServicesAndManagers
{
/// <summary>
/// Shows one queued dialog at a time. The running flag is cleared only through
/// SetDialogBoxRunningBool(false), so the queue stalls until a closing dialog calls it.
/// </summary>
public class DialogBoxManager : SingletonMonoBehaviour<DialogBoxManager>
{
    private List<KeyValuePair<int, UIBuilderFrame>> dialogBoxQueue = new List<KeyValuePair<int, UIBuilderFrame>>();
    bool isDialogBoxRunning = false;

    void Update()
    {
        // Check if a dialog box is currently running
        if (!isDialogBoxRunning && dialogBoxQueue.Count > 0)
        {
            isDialogBoxRunning = true;
            ShowDialogBox();
        }
    }

    void ShowDialogBox()
    {
        // List.Sort is unstable, so dialogs of equal priority may not show in the order they were
        // added.
        dialogBoxQueue.Sort((a, b) => b.Key.CompareTo(a.Key)); // Sort queue by priority - higher numbers get bumped up.
        // retrieve highest priority dialog box, item 0 as it is sorted.
        KeyValuePair<int, UIBuilderFrame> dialogBox = dialogBoxQueue[0];
        dialogBoxQueue.RemoveAt(0);
        dialogBox.Value.gameObject.SetActive(true);
    }

    /// <summary>
    /// Runs first check to see if Dialog Box even exists. Sets the DialogBox to the queue with specified priority. 0 is lowest and 5 is highest priority.
    /// </summary>
    /// <param name="uiBuilderFrame"></param>
    /// <param name="priority"></param>
    public static void AddDialogBoxToQueue(UIBuilderFrame uiBuilderFrame, DialogBoxQueuePriority priority)
    {
        // Deferred until the instance exists, so boxes queued before that are not lost.
        SingletonMonoBehaviour<DialogBoxManager>.RunActionWhenInstanceExists(() =>
        {
            KeyValuePair<int, UIBuilderFrame> dialogBoxKVP = new KeyValuePair<int, UIBuilderFrame>((int)priority, uiBuilderFrame);
            SingletonMonoBehaviour<DialogBoxManager>.Instance.dialogBoxQueue.Add(dialogBoxKVP);
        });
    }

    public static void SetDialogBoxRunningBool(bool state)
    {
        SingletonMonoBehaviour<DialogBoxManager>.Instance.isDialogBoxRunning = state;
    }
}
}
