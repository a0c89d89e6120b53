/*
 * Wraps a dropdown menu handler that lists the display layouts known to MediatorDisplayLayout. It
 * fills the dropdown with layout names, editable flags and tooltips, and keeps the selection in
 * step with the mediator's current index. It also forwards selection, queries, interactability and
 * selection callbacks to the dropdown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Race_Hub_Scripts.Services;

[Serializable]
public class DisplayLayoutSelector
{
    [SerializeField]
    private DropDownMenuHandler dropdown;

    public void AddLayoutNamesToDropdown()
    {
        List<string> layoutNames = MediatorDisplayLayout.GetLayoutNames();
        var layoutTooltipTexts = MediatorDisplayLayout.GetLayoutTooltipTexts();
        var layoutNamesEditableState = MediatorDisplayLayout.GetLayoutNamesEditableState();
        var layoutNamesDeletedState = MediatorDisplayLayout.GetLayoutNamesEditableState();

        dropdown.AddDropDownMenuItems(layoutNames, layoutNamesEditableState, true, layoutTooltipTexts);
    }

    /// <summary>
    /// Shows the mediator's current layout, passing true in the position SelectLayoutWithIndex uses
    /// for noAction.
    /// </summary>
    public void SetCurrentLayoutIndexToMediator()
    {
        dropdown.SelectDropDownMenuItem(MediatorDisplayLayout.GetCurrentLayoutIndex(), true);
    }

    public void SelectLayoutWithIndex(int index, bool noAction = false)
    {
        // Indices below 0 or past the dropdown's last item are reported and replaced with 0.
        if (index < 0 || index > dropdown.GetDropDownMenuItemMaxIndex())
        {
            ErrorInformer.AddErrorMessage("Index for selected display layout doesn't exist. Selecting layout with index 0");
            index = 0;    // hardcoded since Default layout is always at index 0
        }

        dropdown.SelectDropDownMenuItem(index, noAction);
    }

    public void SelectLayoutWithString(string layoutName, bool noAction = false)
    {
        dropdown.SelectDropdownMenuItemByName(layoutName, noAction);
    }

    public void AddSelectionAction(Action<int> action)
    {
        dropdown.AddDropdownActionSelected(action);
    }

    public int GetCurrentIndex()
    {
        return dropdown.GetSelectedIndex();
    }

    public string GetCurrentName()
    {
        return dropdown.GetSelectedItemName();
    }

    public void SetInteractable(bool state)
    {
        dropdown.SetInteractable(state);
    }
}
