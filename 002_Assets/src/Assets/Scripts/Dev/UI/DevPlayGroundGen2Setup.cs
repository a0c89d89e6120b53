/*
 * Whenever any interaction of any handler type on the DevPlaygroundGen2Mode element arrives
 * through UIBus, publishes a non-interactable state for every identifier in the inspector list;
 * nothing here turns them back on.
 */
using System.CodeDom;
using System.Collections.Generic;
using MyBox;
using UnityEngine;
using UnityEngine.UI;

public class DevPlayGroundGen2Setup : MonoBehaviour {
  [SerializeField] 
  [SearchableEnum]
  private List<UIIdentifier> buttonUiidIdentifiersToDisable = new ();

  private void Awake()
  {
    UIBus.SubscribeToUserInteraction(() =>
    {
      SetupButtons();
    }, UIIdentifier.DevPlaygroundGen2Mode, UIHandlerInteraction.All, UIHandlerType.All);
  }

  private void SetupButtons() {
    foreach (UIIdentifier uiIdentifier in buttonUiidIdentifiersToDisable) {
      UIBus.PublishControlInteractableState(uiIdentifier, false, UIHandlerType.All);
    }
  }
}
