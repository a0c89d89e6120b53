/*
 * Rebuilds a dropdown's item buttons from an int count and passes them to the dropdown controller.
 */
using Scripts.UI.LEDConfiguration;
using UI;
using UnityEngine;

public class DropDownMenuItemSpawner : ControlWrapper
{
    [SerializeField] public DropdownMenuController dropdownMenuController;
    [SerializeField] private UIbuttonGroupHandlerButtonSetup<ButtonWrapper> buttonSetup;

    private DropDownMenuItemSpawner()
    {
        SubscribeToDataStateChange<int>(UpdateControlWithIntInternal);
    }
    protected override bool SelfTest()
    {
        return true;
    }

    private void UpdateControlWithIntInternal(int value)
    {
        // Destroys the old items through the controller's current list before that list is
        // replaced. It also clears the spawn list so the counts do not accumulate.
        DestroyDropDownMenu();
        // Adds one empty info per item, so a value of 3 spawns 3 buttons and 0 leaves the menu
        // empty.
        for (int i = 0; i < value; i++)
        {
            UIButtonGroupHandlerButtonInfo buttonToSpawn = new UIButtonGroupHandlerButtonInfo();
            buttonSetup.buttonsToSpawn.Add(buttonToSpawn);
        }
        dropdownMenuController.AddItemButtonList(UIbuttonGroupUtil.SpawnButtonWrapperWithIndex(buttonSetup));
        // Moves the new buttons to the top of their parent.
        dropdownMenuController.SetButtonsAsFirstChild();
    }

    private void DestroyDropDownMenu()
    {
        foreach (var itemButton in dropdownMenuController.GetItemButtonList())
        {
            if(itemButton)
                Destroy(itemButton.gameObject);
        }
        buttonSetup.buttonsToSpawn.Clear();
    }
}
