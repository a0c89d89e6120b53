/*
 * Singleton that maps UI identifiers to prefabs. SpawnPrefabWithAction waits for the instance to
 * exist, instantiates each prefab whose key matches under the given parent, and hands each spawned
 * object to the callback.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

public class UIIDVars : ServicesAndManagers.SingletonMonoBehaviour<UIIDVars>
{
    [SerializeField] private List<SerializableKeyValuePair<UIIDIdentifiers, GameObject>> matches =
        new List<SerializableKeyValuePair<UIIDIdentifiers, GameObject>>();

    public static void SpawnPrefabWithAction(Action<GameObject> action, UIIDIdentifiers identifier, Transform parent)
    {
        bool success = false;
        RunActionWhenInstanceExists(() =>
        {
            // Every matching entry spawns, so duplicate keys produce several instances and several
            // callbacks.
            foreach (var match in Instance.matches)
            {
                if (match.Key == identifier)
                {
                    var spawnedPrefab = Instantiate(match.Value, parent);
                    action.Invoke(spawnedPrefab);
                    success = true;
                }
            }

            // The error is logged only when no entry matched.
            if (!success)
            {
                ErrorInformer.AddErrorMessage("Couldn't find UIIDIdentifier matching identifier given to spawn prefab.");
            }
        });
    }
}
