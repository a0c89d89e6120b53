/*
 * Adds a new T to the GameObject and fills it from objectToCopy through GetCopyOf, which returns
 * null on a type mismatch.
 */
using UnityEngine;

namespace Extensions
{
    public static class GameObjectExtensions
    {
        public static T AddComponent<T>(this GameObject go, T objectToCopy) where T : Component
        {
            return go.AddComponent<T>().GetCopyOf(objectToCopy);
        }
    }
}
