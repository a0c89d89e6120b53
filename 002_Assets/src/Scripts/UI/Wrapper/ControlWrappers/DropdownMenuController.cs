/*
 * Holds a dropdown's item buttons and tracks which one an int data state selects.
 */
using System;
using System.Collections.Generic;
using MyBox;
using UnityEngine;

public class DropdownMenuController: ControlWrapper
{
    private ControlWrapper selectedButton;
    private List<ControlWrapper> buttonList = new List<ControlWrapper>();
    private DropdownMenuController()
    {
        SubscribeToDataStateChange<int>(UpdateControlWithIntInternal);
        SubscribeToDataStateChange<string>(UpdateControlWithStringInternal);
    }
    
    protected override bool SelfTest()
    {
        return true;
    }
    private void UpdateControlWithIntInternal(int value)
    {
        // Values at or past the button count leave the selection unchanged.
        if(buttonList.NotNullOrEmpty() && value < buttonList.Count)
        {
           selectedButton = buttonList[value];
        }
    }

    private void UpdateControlWithStringInternal(string value)
    {

    }

    public void AddItemButtonList(List<ControlWrapper> listOfButtons)
    { 
        // Empties the list object held before it is replaced by the caller's list, which is then
        // stored without copying.
        buttonList.Clear();
        buttonList = listOfButtons; 
    }

    public List<ControlWrapper> GetItemButtonList()
    {
        return buttonList;
    }

    public void SetButtonsAsFirstChild()
    {
        // Walks backwards so the final order matches the list order. For [A,B,C], C goes first,
        // then B, then A, giving A,B,C at the top.
        for (int i = buttonList.Count - 1; i >= 0; i--)
        {
            ((ButtonWrapper)buttonList[i]).transform.SetAsFirstSibling();
        }
    }
}
