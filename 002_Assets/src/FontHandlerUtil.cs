/*
 * Singleton that holds the inspector list of font settings and applies the entry matching a
 * label's TextType. SetLabelProperties defers the lookup until the instance exists, then passes
 * the matching entry to the label.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using TMPro;
using UnityEngine;

public class FontHandlerUtil : SingletonMonoBehaviour<FontHandlerUtil>
{
    [SerializeField]
    private List<FontHandler> fontHandlers = new List<FontHandler>();

    public static void SetLabelProperties(LabelWrapper label, TextType type)
    {
        // A null label is reported and nothing is queued.
        if (label == null)
        {
            ErrorInformer.AddErrorMessage("label is null");
            return;
        }
        
        RunActionWhenInstanceExists(()=> HandleLabelProperties(label,type));
    }

    private static void HandleLabelProperties(LabelWrapper label, TextType type)
    {
        // The first matching entry wins, so later entries with a duplicate Type are never used; if
        // nothing matches, an error is reported.
        foreach (var handler in Instance.fontHandlers)
        {
            if (handler.Type != type) continue;

            label.SetLabelSettings(handler);
            return;
        }
            
        ErrorInformer.AddErrorMessage("Couldn't find TextType matching type given to set label properties.");
    }
}
