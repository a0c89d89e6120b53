/*
 * Singleton front end for choosing, spawning and animating display layouts per renderer. Lookups
 * ask DisplayLayoutSorter for the sorted layout list, which arrives through a callback. They
 * compare that list with currentDisplayLayouts, the record of what each renderer shows. Spawning
 * goes through UpdateCurrentDisplayLayoutForRenderer: DisplayLayoutRendererHandler swaps the
 * objects, and the record changes only in its callback. Most public methods defer their work
 * through RunActionWhenInstanceExists and report misses through ErrorInformer. Renderers are
 * matched with CompareRenderers, where All and CanvasLayout3D count as equal.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using UnityEngine;

[Serializable]
public class DisplayLayoutHandler : SingletonMonoBehaviour<DisplayLayoutHandler>
{
    [SerializeField] private DisplayLayoutRendererHandler displayLayoutRendererHandler;
    /// <summary>
    /// Updates overwrite the first matching pair and add a pair only when none matches, so each
    /// renderer normally has one entry.
    /// </summary>
    [SerializeField] private List<SerializableKeyValuePair<DisplayLayoutRenderer, DisplayLayout>> currentDisplayLayouts;

    public static void GetSupportedLayoutsSorted(DisplayLayoutRenderer renderer, Action<List<DisplayLayout>> action)
    {
        DisplayLayoutSorter.GetSupportedLayoutsSorted(renderer, action);
    }

    public static void GetAmountOfLayoutsOfType(DisplayLayoutRenderer renderer, Action<int> action)
    {
        // A null list counts as zero layouts.
        GetSupportedLayoutsSorted(renderer, value => { action.Invoke(value?.Count ?? 0); });
    }

    public static void GetLayoutNamesOfTypeWithAction(DisplayLayoutRenderer renderer, Action<List<string>> action)
    {
        RunActionWhenInstanceExists(() =>
        {
            // names is filled inside the sorter callback, so action runs only after the list
            // arrives and is never called when the list is null.
            var names = new List<string>();
            GetSupportedLayoutsSorted(renderer, layouts =>
            {
                if (layouts == null)
                {
                    ErrorInformer.AddErrorWithTrace("Couldn't get layout names for " + renderer + " because layout list is null");
                    return;
                }
                foreach (var layout in layouts)
                {
                    names.Add(layout.LayoutName);
                }
                action.Invoke(names);
            });
        });
    }

    /// <summary>
    /// Reports the position in the sorted list of the first layout equal to the renderer's current
    /// layout. If that layout is third in the list, the action gets 2. On a null list or no match
    /// the action is skipped and an error is logged. Instance is used directly, without
    /// RunActionWhenInstanceExists.
    /// </summary>
    public static void GetCurrentIndex(DisplayLayoutRenderer renderer, Action<int> action)
    {
        GetSupportedLayoutsSorted(renderer, sortedLayouts =>
        {
            if (sortedLayouts != null)
            {
                var index = 0;
                foreach (var layout in sortedLayouts)
                {
                    foreach (var pair in Instance.currentDisplayLayouts)
                    {
                        if (CompareRenderers(renderer, pair.Key) && layout.Equals(pair.Value))
                        {
                            action.Invoke(index);
                            return;
                        }
                    }
                    index++;
                }
            }
            ErrorInformer.AddErrorWithTrace("Couldn't get current index for " + renderer);
        });
    }

    public static void DestroyAllLayouts()
    {
        // All goes straight to the renderer handler, which then clears every registered transform.
        // currentDisplayLayouts is left unchanged.
        RunActionWhenInstanceExists(() => { Instance.displayLayoutRendererHandler.DestroyAllLayoutsInRenderer(DisplayLayoutRenderer.All); });
    }

    public static void DestroyLayouts(DisplayLayoutRenderer renderer)
    {
        RunActionWhenInstanceExists(() => { Instance.displayLayoutRendererHandler.DestroyAllLayoutsInRenderer(renderer); });
    }

    /// <summary>
    /// Uses the first matching current layout. With no match the action is not called and an error
    /// is logged.
    /// </summary>
    public static void IsCurrentLayoutExternalWithAction(DisplayLayoutRenderer renderer, Action<bool> action)
    {
        RunActionWhenInstanceExists(() =>
        {
            foreach (var pair in Instance.currentDisplayLayouts)
            {
                if (CompareRenderers(renderer, pair.Key))
                {
                    action.Invoke(pair.Value.externalLayout);
                    return;
                }
            }
            ErrorInformer.AddErrorWithTrace("Couldn't get external layout for " + renderer);
        });
    }

    public static void GetCurrentLayoutNameWithAction(DisplayLayoutRenderer renderer, Action<string> action)
    {
        RunActionWhenInstanceExists(() =>
        {
            foreach (var pair in Instance.currentDisplayLayouts)
            {
                if (CompareRenderers(renderer, pair.Key))
                {
                    action.Invoke(pair.Value.LayoutName);
                    return;
                }
            }
            // With no current layout the action still runs with an empty string.
            // SpawnLayoutWithName relies on this to treat any requested name as different.
            action.Invoke(string.Empty);
        });
    }

    /// <summary>
    /// Finds the layout by exact LayoutName and swaps it in only if the renderer is not already
    /// showing that name, so asking for the shown layout does nothing.
    /// </summary>
    public static void SpawnLayoutWithName(DisplayLayoutRenderer renderer, string name)
    {
        RunActionWhenInstanceExists(() =>
        {
            GetSupportedLayoutsSorted(renderer, layouts =>
            {
                if (layouts != null)
                {
                    foreach (var layout in layouts)
                    {
                        if (layout.LayoutName.Equals(name))
                        {
                            GetCurrentLayoutNameWithAction(renderer, existingLayoutName =>
                            {
                                if (layout.LayoutName != existingLayoutName)
                                {
                                    UpdateCurrentDisplayLayoutForRenderer(layout, renderer);
                                }
                            });
                            // Once a name matches, this return skips the error below, whether or
                            // not a swap then happens.
                            return;
                        }
                    }
                }
                ErrorInformer.AddErrorWithTrace("Couldn't spawn layout with name " + name + " for " + renderer);
            });
        });
    }

    /// <summary>
    /// Spawns entry 0 of the sorted list, the highest namePriority with ties broken by LayoutName.
    /// There is no check against the current layout, so it always swaps.
    /// </summary>
    public static void SpawnFirstLayoutIfPossible(DisplayLayoutRenderer renderer)
    {
        RunActionWhenInstanceExists(() =>
        {
            GetSupportedLayoutsSorted(renderer, layouts =>
            {
                if (layouts != null && layouts.Count > 0)
                {
                    UpdateCurrentDisplayLayoutForRenderer(layouts[0], renderer);
                }
                else if (layouts == null)
                {
                    ErrorInformer.AddErrorWithTrace("Couldn't spawn first layout for " + renderer + " because layout list is null");
                }
                else
                {
                    ErrorInformer.AddErrorWithTrace("Couldn't spawn first layout for " + renderer + " because there are no layouts in list");
                }
            });
        });
    }

    /// <summary>
    /// Plain equality except that All and CanvasLayout3D match each other in either order.
    /// CompareRenderers(All, X) is false for any other X.
    /// </summary>
    public static bool CompareRenderers(DisplayLayoutRenderer renderer1, DisplayLayoutRenderer renderer2)
    {
        if ((renderer1 == DisplayLayoutRenderer.All && renderer2 == DisplayLayoutRenderer.CanvasLayout3D) ||
            (renderer1 == DisplayLayoutRenderer.CanvasLayout3D && renderer2 == DisplayLayoutRenderer.All))
        {
            return true;
        }

        return renderer1.Equals(renderer2);
    }

    /// <summary>
    /// The swap callback's layout, not the layout passed in, is what gets recorded for the
    /// renderer.
    /// </summary>
    private static void UpdateCurrentDisplayLayoutForRenderer(DisplayLayout layout, DisplayLayoutRenderer renderer)
    {
        RunActionWhenInstanceExists(() =>
        {
            Instance.displayLayoutRendererHandler.SwapRendererLayout(layout, renderer, newLayout =>
            {
                var foundRenderer = false;
                foreach (var pair in Instance.currentDisplayLayouts)
                {
                    if (CompareRenderers(renderer, pair.Key))
                    {
                        pair.Value = newLayout;
                        foundRenderer = true;
                        break;
                    }
                }

                if (!foundRenderer)
                {
                    // A renderer with no entry yet gets a new pair keyed by the renderer exactly
                    // as passed in.
                    Instance.currentDisplayLayouts.Add(new SerializableKeyValuePair<DisplayLayoutRenderer, DisplayLayout>(renderer, newLayout));
                }
            });
        });
    }

    /// <summary>
    /// Unlike the lookups, the animation methods do not stop at the first match. Every matching
    /// pair plays, so All drives both an All entry and a CanvasLayout3D entry.
    /// </summary>
    public static void PlayAnimationOnLayoutInRenderer(DisplayLayoutRenderer renderer, DisplayLayoutBaseAnimation animation, DisplayLayoutTouchGesture gesture)
    {
        RunActionWhenInstanceExists(() =>
        {
            foreach (var pair in Instance.currentDisplayLayouts)
            {
                if (CompareRenderers(renderer, pair.Key))
                {
                    pair.Value.PlayAnimation(animation, gesture);
                }
            }
        });
    }

    public static void PlayAnimationOnLayoutInRendererWithGesture(DisplayLayoutRenderer renderer, DisplayLayoutTouchGesture gesture)
    {
        RunActionWhenInstanceExists(() =>
        {
            foreach (var pair in Instance.currentDisplayLayouts)
            {
                if (CompareRenderers(renderer, pair.Key))
                {
                    pair.Value.PlayAnimationWithGesture(gesture);
                }
            }
        });
    }

    public static void PlayAnimationOnLayoutInRendererWithAnimationType(DisplayLayoutRenderer renderer, DisplayLayoutBaseAnimation animationType)
    {
        RunActionWhenInstanceExists(() =>
        {
            foreach (var pair in Instance.currentDisplayLayouts)
            {
                if (CompareRenderers(renderer, pair.Key))
                {
                    pair.Value.PlayAnimationWithAnimationType(animationType);
                }
            }
        });
    }
}
