/*
 * Shows or hides the dropdown's selector object from a bool data state; the other fields only hold
 * references.
 */
using MyBox;
using UI;
using UnityEngine;

public class DropDownMenuWrapper : ControlWrapper
{
    [SerializeField] public LabelWrapper dropdownMenuTitle;
    [SerializeField] public ImageWrapper dropdownMenuAddIcon;
    [SerializeField] public ButtonWrapper dropdownMenuOpenDropdownButton;
    [SerializeField] public ButtonWrapper dropdownMenuAddButton;
    [SerializeField] public GameObject dropdownMenuSelector;

    private DropDownMenuWrapper()
    {
        SubscribeToDataStateChange<bool>(UpdateControlWithBoolInternal);
    }
    private void UpdateControlWithBoolInternal(bool value)
    {
        // True activates the selector, false deactivates it.
        dropdownMenuSelector.SetActive(value);
    }

    protected override bool SelfTest()
    {
        return true;
    }
}
