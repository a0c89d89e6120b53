using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Services;
using System;

public class DisplayLayoutSelectorGen2 : ServicesAndManagers.SingletonMonoBehaviour<DisplayLayoutSelectorGen2>
{
    [UnityEngine.SerializeField] private List<SerializableKeyValuePair<DisplayLayoutRenderer, DropDownMenuHandler>> dropdowns;
    [UnityEngine.SerializeField] private List<SerializableKeyValuePair<DisplayLayoutRenderer, List<TMPro.TMP_InputField>>> inputFields;

    /// <summary>
    /// Adds the layout names from the given list of DisplayLayout objects to all dropdown menus associated with the specified DisplayLayoutRenderer.
    /// </summary>
    /// <remarks>Existing dropdown items are removed first and every new item starts with its "already used" status
    /// reset. Call this method when the available layouts or their order change to
    /// ensure the dropdown menus reflect the current state.</remarks>
    /// <param name="renderer">The renderer whose dropdown menus will be populated with the layout names. Must not be null.</param>
    /// <param name="layouts">A list of DisplayLayout objects from which to extract layout names. Cannot be null or contain null entries.</param>
    public static void AddLayoutNamesToDropdown(DisplayLayoutRenderer renderer, List<DisplayLayout> layouts)
    {
        // The work may be deferred until the singleton exists, because GetDropdowns reads
        // Instance.dropdowns. The lambda captures the layouts list itself, so later changes to
        // that list are seen if it runs late.
        ServicesAndManagers.SingletonMonoBehaviour<DisplayLayoutSelectorGen2>.RunActionWhenInstanceExists(() =>
        {
            List<string> layoutNames = new List<string>();
            List<bool> alreadyUsedToggles = new List<bool>();
            foreach (DisplayLayout l in layouts)
            {
                layoutNames.Add(l.LayoutName);
                // One false per name keeps the two lists parallel and of equal length.
                alreadyUsedToggles.Add(false);
            }

            foreach(DropDownMenuHandler dropdownMenuHandler in GetDropdowns(renderer))
            {
                // Clearing first keeps repeated calls from stacking duplicate items.
                dropdownMenuHandler.DestroyAllDropDownMenuItems();
                dropdownMenuHandler.AddDropDownMenuItems(layoutNames, alreadyUsedToggles);
            }
        });
    }

    public void SetCurrentLayoutIndexToMediator(DisplayLayoutRenderer renderer)
    {
        int currentIndex = MediatorDisplayLayout.GetCurrentLayoutIndex();
        foreach(DropDownMenuHandler dropdownMenuHandler in GetDropdowns(renderer))
        {
            dropdownMenuHandler.SelectDropDownMenuItem(currentIndex, true);
        }
    }

    /// <summary>
    /// Selects the dropdown menu item that matches the specified name for all dropdown menus associated with the given
    /// renderer.
    /// </summary>
    /// <param name="renderer">The renderer whose associated dropdown menus will be updated.</param>
    /// <param name="name">The name of the dropdown item to select.</param>
    public static void SelectLayoutWithName(DisplayLayoutRenderer renderer, string name, bool noAction = false)
    {
        foreach (DropDownMenuHandler dropdownMenuHandler in GetDropdowns(renderer))
        {
            dropdownMenuHandler.SelectDropDownMenuItem(name, noAction);
        }
    }

    /// <summary>
    /// Associates an action to each dropdown menu that is triggered when a dropdown item is selected.
    /// </summary>
    /// <remarks>Call this method to respond to dropdown selections, such as updating the display.
    /// Only dropdowns associated with the specified renderer are affected.</remarks>
    /// <param name="renderer">The renderer whose associated dropdown menus will receive the selection action.</param>
    /// <param name="action">The action to invoke when an item on any associated dropdown menu is selected. The action receives the
    /// name of the sorted layout at the selected index.</param>
    public static void AddSelectionAction(DisplayLayoutRenderer renderer, Action<string> action)
    {
        foreach(DropDownMenuHandler dropdownMenuHandler in GetDropdowns(renderer))
        {
            dropdownMenuHandler.AddDropdownActionSelected((index) =>
            {
                // The index is looked up in the sorted list when the item is selected. The
                // dropdown order must match _supportedLayoutsSorted[renderer], or the wrong name
                // is reported or the index falls out of range.
                List<DisplayLayout> layouts = DisplayLayoutSorter._supportedLayoutsSorted[renderer];
                action.Invoke(layouts[index].LayoutName);
            });
        }
    }

    public int GetCurrentIndex(DisplayLayoutRenderer renderer)
    {
        // Only the first matching dropdown is read, so this assumes all dropdowns of one renderer
        // share their selection.
        foreach (var dropdown in GetDropdowns(renderer))
        {
            return dropdown.GetSelectedIndex();
        }
        // With no dropdowns for the renderer, an error is reported and -1 is returned.
        ErrorInformer.AddErrorMessage("No dropdowns found");
        return -1;
    }

    public void SetInteractable(DisplayLayoutRenderer renderer, bool state)
    {
        foreach(DropDownMenuHandler dropdownMenuHandler in GetDropdowns(renderer))
        {
            dropdownMenuHandler.SetInteractable(state);
        }
    }

    /// <summary>
    /// One renderer may map to several dropdowns. If none match, the list is empty and callers loop
    /// zero times. Instance is used directly, so only AddLayoutNamesToDropdown waits for the
    /// singleton to exist.
    /// </summary>
    private static List<DropDownMenuHandler> GetDropdowns(DisplayLayoutRenderer renderer)
    {
        List<DropDownMenuHandler> dropdownMenuHandlers = new List<DropDownMenuHandler>();
        foreach (var d in Instance.dropdowns)
        {
            if (d.Key == renderer)
            {
                dropdownMenuHandlers.Add(d.Value);
            }
        }
        return dropdownMenuHandlers;
    }

    /// <summary>
    /// Subscribes a callback action to value changes for input fields associated with the specified renderer.
    /// </summary>
    /// <remarks>If the specified renderer is not found in the internal input fields collection, no action
    /// is registered. Multiple callbacks can be registered for the same renderer and input field index.</remarks>
    /// <param name="renderer">The renderer whose associated input fields to which the callback will be registered. Only input fields
    /// corresponding to this renderer are affected.</param>
    /// <param name="action">The callback to invoke when the value of an input field changes. The first parameter is the new value of the input
    /// field; the second parameter is the index of the input field within the list for the specified renderer.</param>
    public static void SubscribeToInputField(DisplayLayoutRenderer renderer, Action<string, int> action)
    {
        // Every pair with this renderer is subscribed, not just the first.
        foreach (var pair in Instance.inputFields)
        {
            if (pair.Key == renderer)
            {
                for(int i = 0; i < pair.Value.Count; i++)
                {
                    TMPro.TMP_InputField inputField = pair.Value[i]; 
                    // A for loop shares one i across iterations. Without this copy every listener
                    // would report pair.Value.Count.
                    int indexToCapture = i;
                    // Listeners are only ever added here, so subscribing twice invokes the action
                    // twice per change.
                    inputField.onValueChanged.AddListener((value) =>
                    {
                        action.Invoke(value, indexToCapture);
                    });
                }
            }
        }
    }
    
    /// <summary>
    /// Sets the text of the input field at the given index associated with the specified renderer.
    /// </summary>
    /// <param name="renderer">The renderer whose associated input field will have its text updated.</param>
    /// <param name="text">The new text value to assign to the input field.</param>
    /// <param name="index">The index of the input field within the list for the specified renderer.</param>
    public static void SetInputFieldText(DisplayLayoutRenderer renderer, string text, int index)
    {
        foreach (var pair in Instance.inputFields)
        {
            if (pair.Key == renderer)
            {
                // The index must be valid for every list keyed by this renderer.
                pair.Value[index].text = text;
            }
        }
    }

    public static void SetInputFieldTexts(DisplayLayoutRenderer renderer, List<string> texts)
    {
        foreach (var pair in Instance.inputFields)
        {
            if (pair.Key == renderer)
            {
                if (pair.Value.Count != texts.Count)
                {
                    ErrorInformer.AddErrorMessage("Texts for input fields don't match amount of input fields.");
                    // This returns from the whole method. Pairs already written keep their new
                    // texts and later pairs for the renderer stay untouched.
                    return;
                }
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    pair.Value[i].text = texts[i];
                }
            }
        }
    }
}
