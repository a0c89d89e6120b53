using System;
using System.Collections.Generic;
using Mediators.DataHandlerGen2;
using Scripts.UI.LEDConfiguration;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Helpers the menus share to build controls: a context menu with its buttons, and dropdowns fed through the UIBus.
/// </summary>
public static class UIDevUtil
{
    //Spawns the context menu with its title and buttons; returns the action that closes it again
    public static Action SetupContextMenu<T>(ContextMenuWrapper contextMenuPrefab, string title,
        UIbuttonGroupHandlerButtonSetup<ButtonWrapper, T> setup) where T : Enum
    {
        ContextMenuWrapper contextMenu = Object.Instantiate(contextMenuPrefab);
        contextMenu.SetTitleText(title);
        setup.buttonParent = contextMenu.GetContentAreaRect();
        UIbuttonGroupUtil.SpawnButtonWrapperWithIndex(setup);
        return () =>
        {
            if (contextMenu != null)
                Object.Destroy(contextMenu.gameObject);
        };
    }

    //Runs the action, and the back end action of the return object, with the name the user picks in the dropdown
    public static void DropdownSubscribeToSelection<TConverter>(DataHandlerGen2ReturnObject<string, TConverter> returnObject,
        Action<string> onSelection, UIIdentifier dropdownIdentifier) where TConverter : DataConverterBase
    {
        UIBus.SubscribeToUserInteractionWithValue<string>(name =>
        {
            onSelection?.Invoke(name);
            returnObject?.backendAction?.Invoke(name);
        }, dropdownIdentifier);
    }

    //Publishes the item names to the dropdown that shows them
    public static void DropdownAddItems(List<string> names, UIIdentifier dropdownAccessId, UIIdentifier dropdownDisplayId)
    {
        UIBus.PublishControlValue(dropdownDisplayId, names);
    }
}
