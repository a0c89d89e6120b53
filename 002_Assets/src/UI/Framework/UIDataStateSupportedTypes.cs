/*
 * Checks values headed into the UI data state. A list type is supported only if it is one of the
 * listed List<T> types, a null value is skipped unless ignoreNullCheck is set, and only values
 * that are lists report their runtime type as the change type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// The value types that the UI data state carries to the control wrappers, each as a list.
/// </summary>
public static class UIDataStateSupportedTypes
{
    private static readonly HashSet<Type> SupportedTypes = new HashSet<Type>
    {
        typeof(List<bool>),
        typeof(List<int>),
        typeof(List<float>),
        typeof(List<string>),
        typeof(List<Color>),
        typeof(List<Sprite>),
        typeof(List<Texture2D>),
        typeof(List<LocalizedString>),
        typeof(List<List<string>>),
    };

    public static bool IsSupportedUIDataStateType(Type listType) => listType != null && SupportedTypes.Contains(listType);

    public static bool ShouldSkipUIDataStateValue<T>(T value, bool ignoreNullCheck) => value == null && !ignoreNullCheck;

    public static bool TryGetUIDataStateChangeType<T>(T value, out Type valueType)
    {
        // A null or non-list value yields a null type and false, while a List<int> yields
        // typeof(List<int>).
        valueType = value is IList ? value.GetType() : null;
        return valueType != null;
    }
}
