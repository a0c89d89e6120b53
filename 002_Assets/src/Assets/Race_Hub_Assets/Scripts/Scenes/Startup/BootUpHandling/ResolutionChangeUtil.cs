using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Watches the window resolution. While it changes, resolutionChangeHappening is true; once it holds still for a frame,
/// the resolution change actions run.
/// </summary>
public class ResolutionChangeUtil : MonoBehaviour
{
    public static bool resolutionChangeHappening;
    public static event Action OnWindowResolutionChanged;

    private static readonly List<Action> ResolutionChangeActions = new List<Action>();

    private int lastWidth;
    private int lastHeight;

    public static void AddResolutionChangeAction(Action action)
    {
        ResolutionChangeActions.Add(action);
    }

    private void Start()
    {
        lastWidth = Screen.width;
        lastHeight = Screen.height;
    }

    private void LateUpdate()
    {
        if (Screen.width != lastWidth || Screen.height != lastHeight)
        {
            lastWidth = Screen.width;
            lastHeight = Screen.height;
            resolutionChangeHappening = true;
            return;
        }

        if (!resolutionChangeHappening) return;

        resolutionChangeHappening = false;
        OnWindowResolutionChanged?.Invoke();
        foreach (var action in ResolutionChangeActions.ToArray())
        {
            action();
        }
    }
}
