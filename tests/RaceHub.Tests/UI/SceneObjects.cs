using System;
using System.Reflection;
using ServicesAndManagers;
using UnityEngine;

namespace RaceHub.Tests.UI
{
    /// <summary>Scene objects the UI tests set up as the scene holds them, found as the scene's singletons.</summary>
    internal static class SceneObjects
    {
        /// <summary>Makes the component the singleton the scene's SingletonManager would find.</summary>
        internal static void SetInstance<T>(T component) where T : MonoBehaviour =>
            typeof(SingletonMonoBehaviour<T>).GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, component);

        /// <summary>A scene singleton that only holds the values set on it here (its own start is not run).</summary>
        internal static T Holder<T>(Action<T> fields = null) where T : MonoBehaviour
        {
            var found = EngineHost.Prefab(typeof(T).Name, go =>
            {
                var component = go.AddComponent<T>();
                fields?.Invoke(component);
            }).GetComponent<T>();
            SetInstance(found);
            return found;
        }

        /// <summary>A scene singleton that runs (Awake, Start, Update), its serialized fields set as the scene holds them.</summary>
        internal static T Live<T>(Action<T> fields) where T : MonoBehaviour
        {
            var go = new GameObject(typeof(T).Name);
            // Inactive while it is built, so Awake waits until the fields are set and the
            // singleton is in place; activating it then runs Awake and OnEnable, and Start follows
            // on a frame.
            go.SetActive(false);
            var component = go.AddComponent<T>();
            fields(component);
            SetInstance(component);
            go.SetActive(true);
            return component;
        }
    }
}
