/*
 * Serializable setup for spawning a group of buttons from a prefab under a parent, either as a
 * plain list or keyed by an enum. The keyed variant finds entries by linear search. It pushes
 * text, text arguments and interactable state to the spawned buttons through UIBus, using the
 * entry's identifier and its list position as the button index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

[Serializable]
public class UIbuttonGroupHandlerButtonSetup<T> where T : ButtonWrapper
{
    [SerializeField] public RectTransform buttonParent;
    [SerializeField] public T buttonPrefab;

    [SerializeField]
    public List<UIButtonGroupHandlerButtonInfo> buttonsToSpawn = new List<UIButtonGroupHandlerButtonInfo>();
}

[Serializable]
public class UIbuttonGroupHandlerButtonSetup<T, K> where T : ButtonWrapper where K : Enum
{
    [SerializeField] public RectTransform buttonParent;
    [SerializeField] public T buttonPrefab;

    [SerializeField] public List<SerializableKeyValuePair<K, UIButtonGroupHandlerButtonInfo>>
        buttonsToSpawnWithEnum = new List<SerializableKeyValuePair<K, UIButtonGroupHandlerButtonInfo>>();


    /// <summary>
    /// The first entry with a matching key wins. On a miss it logs and returns null.
    /// </summary>
    private UIButtonGroupHandlerButtonInfo GetButtonInfo(K enumKey)
    {
        foreach (var button in buttonsToSpawnWithEnum)
        {
            if (button.Key.Equals(enumKey))
            {
                return button.Value;
            }
        }

        ErrorInformer.AddErrorMessage($"Button with key {enumKey} not found");
        return null;
    }

    /// <summary>
    /// The returned position matches the order of GetButtonsToSpawn, which is the index passed to
    /// UIBus; it is -1 on a miss.
    /// </summary>
    private int GetButtonIndex(K enumKey)
    {
        for (int i = 0; i < buttonsToSpawnWithEnum.Count; i++)
        {
            if (buttonsToSpawnWithEnum[i].Key.Equals(enumKey))
            {
                return i;
            }
        }

        ErrorInformer.AddErrorWithTrace("Button index not found", null);
        return -1;
    }

    public void SetButtonTextArgument(K enumKey, String text, int index = 0)
    {
        var buttonInfo = GetButtonInfo(enumKey);
        if (buttonInfo == null)
        {
            ErrorInformer.AddErrorMessage($"Button with key {enumKey} not found");
            return;
        }

        // The argument list is created lazily, then padded with empty strings until index is
        // valid. For index 2 on an empty list, three entries are added and then entry 2 is set.
        if (buttonInfo.buttonText.Arguments == null)
        {
            buttonInfo.buttonText.Arguments = new List<object>();
        }

        while (buttonInfo.buttonText.Arguments.Count <= index)
        {
            buttonInfo.buttonText.Arguments.Add(string.Empty);
        }

        buttonInfo.buttonText.Arguments[index] = text;

        // Publishes the whole LocalizedString so the button can reformat it with the updated
        // arguments.
        UIBus.PublishControlValue(buttonInfo.identifier, buttonInfo.buttonText, GetButtonIndex(enumKey));
    }

    public void SetButtonTextWithIndex(K enumKey, int buttonTextElementIndex, String text)
    {
        var buttonInfo = GetButtonInfo(enumKey);
        List<string> strings = new List<string>();
        // Fills every slot before the target with NullString; for index 2 this gives NullString,
        // NullString, text.
        for (int i = 0; i <= buttonTextElementIndex; i++)
        {
            if (i == buttonTextElementIndex)
            {
                strings.Add(text);
            }
            else
            {
                strings.Add(UIDataState.NullString);
            }
        }

        UIBus.PublishControlValue(buttonInfo.identifier, strings, GetButtonIndex(enumKey));
    }

    public void SetButtonIntactableState(K enumKey, bool state)
    {
        var buttonInfo = GetButtonInfo(enumKey);
        UIBus.PublishControlInteractableState(buttonInfo.identifier, state, GetButtonIndex(enumKey));
    }

    public List<UIButtonGroupHandlerButtonInfo> GetButtonsToSpawn()
    {
        // Keeps list order, so entry i here corresponds to index i from GetButtonIndex.
        return buttonsToSpawnWithEnum.Select(button => button.Value).ToList();
    }

    public void SetLocalisedString(K enumKey, LocalizedString text)
    {
        // Changes only the stored text; nothing is published to the button.
        GetButtonInfo(enumKey).buttonText = text;
    }
}
