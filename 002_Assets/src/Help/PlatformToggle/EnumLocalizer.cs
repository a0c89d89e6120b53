using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Localization;

/// <summary>
/// Maps enum values to localized strings through a serialized list, so the inspector sets the pairs
/// and the enum itself is not changed.
/// </summary>
[Serializable]
public class EnumLocalizer<T> where T : Enum
{
    [SerializeField]
    private List<EnumLocalizerItem<T>> localizerItems;

    /// <summary>
    /// Retrieves the localized string of the enum given in the argument, if there was no enum
    /// found, then this function returns null
    /// </summary>
    /// <returns>The localized string struct for that enum</returns>
    public LocalizedString GetLocalizedString(T stringEnum)
    {
        foreach (EnumLocalizerItem<T> item in localizerItems)
        {
            // Equals is used because == is not defined on a type constrained to Enum. The first
            // matching item wins, so later duplicates are ignored.
            if (item.localizerEnum.Equals(stringEnum))
            {
                return item.localizedString;
            }
        }
        return null;
    }

    public string GetLocalizedStringToString(T stringEnum)
    {
        return GetLocalizedString(stringEnum)?.GetLocalizedString();
    }

    public List<string> GetAllLocalizedStringstoStrings()
    {
        List<string> localizedStrings = new List<string>();
        foreach (EnumLocalizerItem<T> item in localizerItems)
        {
            // Order follows the serialized list, not the enum's declaration order.
            localizedStrings.Add(item.localizedString.GetLocalizedString());
        }
        return localizedStrings;
    }
}

[Serializable]
public class EnumLocalizerItem<T> where T : Enum
{
    public T localizerEnum;
    public LocalizedString localizedString;
}
