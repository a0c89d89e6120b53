/*
 * Groups the inspector's supportedLayouts by Renderer and sorts each group by descending
 * namePriority, then by LayoutName. Each group is then sent to DisplayLayoutSelectorGen2. The
 * groups live in static fields, with layoutsSorted marking them ready. GetSupportedLayoutsSorted
 * starts a coroutine that waits for that flag, up to a timeout, before handing a group to the
 * callback, possibly frames later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using UnityEngine;

[Serializable]
public class DisplayLayoutSorter : SingletonMonoBehaviour<DisplayLayoutSorter>
{
    [SerializeField] private List<DisplayLayout> supportedLayouts;
    /// <summary>
    /// Layout object names in input order, cleared and refilled on each SortLayouts call.
    /// </summary>
    [SerializeField] private List<string> sortedLayouts = new List<string>();
    public static Dictionary<DisplayLayoutRenderer, List<DisplayLayout>> _supportedLayoutsSorted = new Dictionary<DisplayLayoutRenderer, List<DisplayLayout>>();
    public static bool layoutsSorted = false;

    public void Start()
    {
        SortLayouts();
    }

    public static void SortLayouts()
    {
        Instance.sortedLayouts.Clear();
        _supportedLayoutsSorted.Clear();
        foreach (var layout in Instance.supportedLayouts)
        {
            // TryGetValue leaves the list null for a new renderer, which creates and registers its
            // group.
            _supportedLayoutsSorted.TryGetValue(layout.Renderer, out var _firstLayoutsSorted);
            if (_firstLayoutsSorted == null)
            {
                _firstLayoutsSorted = new List<DisplayLayout>();
                _supportedLayoutsSorted.Add(layout.Renderer, _firstLayoutsSorted);
            }
            _firstLayoutsSorted.Add(layout);
            Instance.sortedLayouts.Add(layout.name);
        }
        // Keys are copied with ToList because the loop reassigns dictionary entries while
        // iterating.
        foreach (var rendererType in _supportedLayoutsSorted.Keys.ToList())
        {
            _supportedLayoutsSorted[rendererType] = _supportedLayoutsSorted[rendererType]
                .OrderByDescending(layout => layout.namePriority)
                .ThenBy(layout => layout.LayoutName)
                .ToList();
        }

        foreach (var kvp in _supportedLayoutsSorted)
        {
            DisplayLayoutSelectorGen2.AddLayoutNamesToDropdown(kvp.Key, kvp.Value);
        }

        // Set last, so waiting coroutines continue only after every group is sorted and sent to
        // the dropdowns.
        layoutsSorted = true;
    }

    public static void GetSupportedLayoutsSorted(DisplayLayoutRenderer renderer, Action<List<DisplayLayout>> action)
    {
        Instance.GetSupportedLayoutsSortedInternal(renderer, action);
    }

    private void GetSupportedLayoutsSortedInternal(DisplayLayoutRenderer renderer, Action<List<DisplayLayout>> action)
    {
        StartCoroutine(GetSupportedLayoutsWhenPossible(renderer, action));
    }

    /// <summary>
    /// Polls once per frame end, subtracting Time.deltaTime. With the default 5 seconds at 60 fps,
    /// about 300 frames pass before it gives up, and then the action is never called.
    /// </summary>
    private IEnumerator GetSupportedLayoutsWhenPossible(DisplayLayoutRenderer renderer, Action<List<DisplayLayout>> action, float timeout = 5f)
    {
        while (!layoutsSorted)
        {
            yield return new WaitForEndOfFrame();
            timeout -= Time.deltaTime;
            if (timeout <= 0)
            {
                ErrorInformer.AddErrorWithTrace("Couldn't get supported layouts within time limit.");
                yield break;
            }
        }
        _supportedLayoutsSorted.TryGetValue(renderer, out var layout);
        if (layout == null || layout.Count == 0)
        {
            ErrorInformer.AddErrorWithTrace("No supported layouts found for renderer: " + renderer);
        }
        // A renderer with no group still gets its action invoked, with null, after the error is
        // logged.
        action?.Invoke(layout);
    }
}
