/*
 * Keeps a set of dropdowns mutually exclusive by subscribing to each one's open and close event
 * while enabled, closing every other dropdown when one opens.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroupDropDownMenuHandler : MonoBehaviour
{
    [SerializeField]
    private List<DropDownMenuHandler> dropDownMenuHandlerList;

    private void OnEnable()
    {
        foreach (var dropDownMenuHandler in dropDownMenuHandlerList)
        {
            dropDownMenuHandler.DropDownClicked += DropDownMenuHandlerOnDropDownClicked;
        }
    }

    private void OnDisable()
    {
        foreach (var dropDownMenuHandler in dropDownMenuHandlerList)
        {
            dropDownMenuHandler.DropDownClicked -= DropDownMenuHandlerOnDropDownClicked;
        }
    }

    /// <summary>
    /// Only openings are handled, and the opener is skipped by comparing GameObjects. Closing the
    /// others raises their own events with false, which this method ignores.
    /// </summary>
    private void DropDownMenuHandlerOnDropDownClicked(bool state, GameObject gameobject)
    {
        if (state)
        {
            foreach (var dropDownMenuHandler in dropDownMenuHandlerList)
            {
                if (dropDownMenuHandler.gameObject != gameobject)
                {
                    dropDownMenuHandler.DropDownSelectorStateSet(false);
                }
            }
        }
    }
}
