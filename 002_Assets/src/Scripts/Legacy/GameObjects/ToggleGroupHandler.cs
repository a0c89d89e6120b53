/*
 * Treats a list of toggles as one selector, identified by list index or by each entry's enum key.
 * Start wires every toggle's onValueChanged so that turning one on stores its index and passes it
 * to every action added with AddToggleAction. The setters walk the whole list, turning on only the
 * matching entry and updating each highlighter. withoutNotify uses SetIsOnWithoutNotify, so
 * neither the listeners nor the actions run. The stored index backs GetToggleIndex and
 * GetToggleEnum.
 */
using Race_Hub_Scripts.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class ToggleGroupHandler : MonoBehaviour
{
    /// <summary>
    /// Run with the selected index, only when a toggle turns on through its value-changed event.
    /// </summary>
    private List<Action<int>> _toggleActionList = new List<Action<int>>();

    public List<ToggleButtonBigHandlerV2> toggleButtonHandlers = new List<ToggleButtonBigHandlerV2>();
    [SerializeField] public ToggleGroup toggleGrp;

    private int toggleIndex = 0;

    void Start()
    {
        SetupToggleSubscription();
    }

    private void SetupToggleSubscription()
    {
        foreach (ToggleButtonBigHandlerV2 toggle in toggleButtonHandlers)
        {
            // The closure captures each handler, and IndexOf finds its position when the event
            // fires, so the reported index follows the list's current order.
            toggle.toggleButton.onValueChanged.AddListener((state) =>
            {
                // Turning a toggle off is ignored, so switching selection runs the actions once,
                // for the newly selected index.
                if (state)
                {
                    int index = toggleButtonHandlers.IndexOf(toggle);
                    toggleIndex = index;
                    ActionUtil.RunActionListWithArguments(_toggleActionList, index);
                }
            });
        }
    }

    /// <summary>
    /// Sets toggle states with 0 being off 1 being on
    /// Example: [0, 1, 0, 0]
    /// </summary>
    public void SetToggleIndexEnabled(int index, bool withoutNotify = false)
    {
        toggleIndex = index;
        for (int i = 0; i < toggleButtonHandlers.Count; i++)
        {
            // Example: index 2 with four toggles sets [false, false, true, false]; an out-of-range
            // index turns all off but is still stored.
            bool setState = index == i;
            if (withoutNotify)
            {
                toggleButtonHandlers[i].toggleButton.SetIsOnWithoutNotify(setState);
                toggleButtonHandlers[i].toggleHighlighter.ShowSelectedItemBar(setState);
            }
            else
            {
                // Setting isOn fires onValueChanged, so the subscription above reruns the actions
                // for the selected entry.
                toggleButtonHandlers[i].toggleButton.isOn = setState;
                toggleButtonHandlers[i].toggleHighlighter.ShowSelectedItemBar(setState);
            }
        }
    }
    /// <summary>
    /// Sets toggle state using boolean.
    /// Example: [false, true] or [true, false]
    /// </summary>
    public void SetToggleState(bool toggleState, bool withoutNotify = false)
    {
        // false maps to index 0 and true to index 1, so this suits a two-entry group.
        SetToggleIndexEnabled(Convert.ToInt32(toggleState), withoutNotify);
    }

    public void SetToggleEnumEnabled(Enum type, bool withoutNotify = false)
    {
        foreach (ToggleButtonBigHandlerV2 button in toggleButtonHandlers)
        {
            // If several entries share the key, all turn on and toggleIndex keeps the last one; no
            // match turns all off and keeps the old index.
            bool setState = object.Equals(button.enumType, type);
            if (setState) toggleIndex = toggleButtonHandlers.IndexOf(button);
            if (withoutNotify)
            {
                button.toggleButton.SetIsOnWithoutNotify(setState);
                button.toggleHighlighter.ShowSelectedItemBar(setState);
            }
            else
            {
                button.toggleButton.isOn = setState;
                button.toggleHighlighter.ShowSelectedItemBar(setState);
            }
        }
    }

    public void SetToggleGroupVisibilityState(bool state)
    {
        gameObject.SetActive(state);
    }

    public void SetToggleEnumVisibilityState(Enum type, bool state)
    {
        // Only the first entry with the key is shown or hidden; with no match nothing happens.
        toggleButtonHandlers.FirstOrDefault(x => object.Equals(x.enumType, type))?.gameObject.SetActive(state);
    }
    public int GetToggleIndex()
    {
        return toggleIndex;
    }
    public Enum GetToggleEnum()
    {
        // Throws if the stored index is outside the list.
        return toggleButtonHandlers[toggleIndex].enumType;
    }
    public bool GetToggleStateAsBool(int index)
    {
        return toggleButtonHandlers[index].toggleButton.isOn;
    }
    public bool GetToggleStateAsBool()
    {
        // Reads index 1, the entry SetToggleState(true) selects.
        return toggleButtonHandlers[1].toggleButton.isOn;
    }
    public void AddToggleAction(Action<int> action)
    {
        _toggleActionList.Add(action);
    }
    public void EnableAllToggles()
    {
        foreach (ToggleButtonBigHandlerV2 thisToggleButton in toggleButtonHandlers)
        {
            thisToggleButton.toggleHighlighter.disableToggle = false;
            thisToggleButton.toggleButton.interactable = true;
        }
    }
    public void DisableTogglesHighlight()
    {
        // Calls the indexed overload once per entry, disabling and greying every toggle.
        for (int i = 0; i < toggleButtonHandlers.Count; i++) DisableTogglesHighlight(i);
    }
    public void DisableTogglesHighlight(int index)
    {
        for (int i = 0; i < toggleButtonHandlers.Count; i++)
        {
            if (index == i)
            {
                // Once disabled, the highlighter ignores ShowSelectedItemBar until
                // EnableAllToggles clears the flag.
                toggleButtonHandlers[i].toggleButton.interactable = false;
                toggleButtonHandlers[i].toggleHighlighter.DisableHighlight();
            }
        }
    }
}
