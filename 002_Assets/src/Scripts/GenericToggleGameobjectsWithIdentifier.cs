/*
 * Shows the GameObject groups tagged with a chosen enum value and hides all others, using a
 * serializable list of identifier-to-objects entries.
 */
using System;
using System.Collections.Generic;
using MyBox;
using UnityEngine;
[Serializable]
public class GenericToggleGameobjectsWithIdentifier<T> where T: Enum
{

    [SerializeField]
    private List<ToggleGameobjectIdentifier<T>> gameObjectsIdentifiers = new List<ToggleGameobjectIdentifier<T>>();

    public void SetActiveWithIdentifier(T identifier)
    {
        foreach (var pair in gameObjectsIdentifiers)
        {
            pair.SetObjectStates(false);
        }

        // Deactivation comes first, so an object listed under both a matching and a non-matching
        // entry ends active; if nothing matches, everything stays hidden.
        foreach (var pair in gameObjectsIdentifiers)
        {
            if (pair.identifier.Equals(identifier))
            {
                pair.SetObjectStates(true);
            }
        }
    }
}

[Serializable]
public class ToggleGameobjectIdentifier<T> where T: Enum
{
    [SerializeField]
    public T identifier;
    [SerializeField]
    private List<GameObject> gameObjects;

    public void SetObjectStates(bool state)
    {
        foreach (var gameObject in gameObjects)
        {
            gameObject.SetActive(state);
        }
    }
}
