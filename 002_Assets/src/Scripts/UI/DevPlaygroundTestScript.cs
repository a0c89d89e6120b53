/*
 * Each interaction on the configured identifier flips a boolean, publishes it to the dropdown
 * wrapper and publishes the number 5 to the dropdown spawner. The flag starts false, so the first
 * interaction publishes true.
 */
using MyBox;
using UnityEngine;

public class DevPlaygroundTestScript : MonoBehaviour
{
    [SerializeField][SearchableEnum] private UIIdentifier dropdownIdentifer;
    
    private bool buttonState;
    private void Start()
    {
        UIBus.SubscribeToUserInteraction(HandleSpawnDropDown, dropdownIdentifer,UIHandlerInteraction.All,UIHandlerType.All);
    }

    private void HandleSpawnDropDown()
    {
        buttonState = !buttonState;
        UIBus.PublishControlValue(UIIdentifier.DevPlaygroundMenuDropdownMenuWrapper, buttonState, UIHandlerType.All);
        UIBus.PublishControlValue(UIIdentifier.DevPlaygroundMenuDropdownMenuSpawner, 5, UIHandlerType.All);

    }

}
