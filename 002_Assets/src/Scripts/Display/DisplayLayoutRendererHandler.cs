/*
 * Holds the scene Transforms that host each renderer's layouts, and destroys or instantiates
 * layouts under them. ApplyLogicWithRenderer resolves a renderer to transforms. All means every
 * registered transform; any other value means the first pair with an equal key, and an error is
 * logged if there is none.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

[Serializable]
public class DisplayLayoutRendererHandler
{
    [SerializeField] private List<SerializableKeyValuePair<DisplayLayoutRenderer, Transform>> displayLayoutRenderers = new List<SerializableKeyValuePair<DisplayLayoutRenderer, Transform>>();

    private void ApplyLogicWithRenderer(DisplayLayoutRenderer renderer, Action<Transform> action)
    {
        if (renderer.Equals(DisplayLayoutRenderer.All))
        {
            foreach (var pair in displayLayoutRenderers)
            {
                action.Invoke(pair.Value);
            }
            return;
        }
        var foundRenderer = false;
        foreach (var pair in displayLayoutRenderers)
        {
            if (pair.Key.Equals(renderer))
            {
                action.Invoke(pair.Value);
                foundRenderer = true;
                break;
            }
        }
    
        if (!foundRenderer)
        {
            ErrorInformer.AddErrorWithTrace("Couldn't get renderer for " + renderer);
        }
    }

    public void SwapRendererLayout(DisplayLayout layout, DisplayLayoutRenderer renderer, Action<DisplayLayout> onLayoutSwapped)
    {
        // Children are destroyed first so the new layout replaces the old one instead of stacking
        // on it. onLayoutSwapped is handed to InstantiateObject for each targeted transform.
        DestroyAllLayoutsInRenderer(renderer);
        ApplyLogicWithRenderer(renderer, rendererTransform =>
        {
            GameObjectUtil.InstantiateObject(layout, rendererTransform, onLayoutSwapped);
        });
    }

    public void DestroyAllLayoutsInRenderer(DisplayLayoutRenderer renderer)
    {
        ApplyLogicWithRenderer(renderer, GameObjectUtil.DestroyChildren);
    }
}
