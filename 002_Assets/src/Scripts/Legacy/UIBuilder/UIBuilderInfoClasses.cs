/*
 * Describes one button for the UI builder and spawns it. CreateButton instantiates the prefab for
 * its type under the given parent, sets the label from the localized string, wires the UnityEvent
 * to the click and keeps the instance in spawnedButton.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

[Serializable]
public class ButtonInfo
{
    public buttonType buttonType;
    public LocalizedString localizedString;
    public bool closeUIBuilderFrame;
    public UnityEvent buttonAction;
    public Button spawnedButton;
    public Button CreateButton(Transform buttonParent)
    {
        Button button = MonoBehaviour.Instantiate(GetButtonPrefab(this.buttonType), buttonParent).GetComponent<Button>();
        // The prefab must carry ButtonSerializedValues; the label is read once and not refreshed
        // on a locale change.
        button.GetComponent<ButtonSerializedValues>().buttonText.text = localizedString.GetLocalizedString();
        button.onClick.AddListener(buttonAction.Invoke);
        spawnedButton = button;
        return button;
    }
    GameObject GetButtonPrefab(buttonType type)
    {
        switch (type)
        {
            case buttonType.active:
                return UIBuilderSerializedVars.GetDefaultButtonPrefab();
            case buttonType.text:
                return UIBuilderSerializedVars.GetDefaultButtonTextPrefab();
        }
        return null;
    }

}
