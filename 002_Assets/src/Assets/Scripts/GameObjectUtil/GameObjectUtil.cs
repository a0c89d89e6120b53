using System;
using System.Collections.Generic;
using UnityEngine;
using Race_Hub_Scripts.Services;

/// <summary>
/// Allows for thread-safe creation and destruction of Gameobjects.
/// Instead you execute the static method and then it will be done within a very short period
/// </summary>
public class GameObjectUtil : ServicesAndManagers.SingletonMonoBehaviour<GameObjectUtil>
{
    #region UIElementDestroyer generic Methods
    public static void DestroyChildren(RectTransform transform)
    {
        // Enumerating a Transform walks only its direct children. Grandchildren go with their
        // parent.
        foreach (Transform element in transform)
        {
            // Unity's Destroy takes effect at the end of the frame, so the loop over the children
            // is not disturbed.
            DestroyInternal(element.gameObject);
        }
    }

    public static void DestroyChildren(Transform transform)
    {
        foreach (Transform element in transform)
        {
            DestroyInternal(element.gameObject);
        }
    }

    public static void DestroyObject(RectTransform transform)
    {
        DestroyInternal(transform.gameObject);
    }

    public static void DestroyObject(List<RectTransform> transforms)
    {
        foreach (RectTransform element in transforms)
        {
            DestroyInternal(element.gameObject);
        }
    }

    public static void DestroyObject(Transform transform)
    {
        DestroyInternal(transform.gameObject);
    }

    public static void DestroyObject(List<Transform> transforms)
    {
        foreach (Transform element in transforms)
        {
            DestroyInternal(element.gameObject);
        }
    }

    public static void DestroyObject(GameObject gameObjectToDestoy)
    {
        DestroyInternal(gameObjectToDestoy);
    }

    public static void DestroyObject(List<GameObject> gameObjects)
    {
        foreach (GameObject element in gameObjects)
        {
            DestroyInternal(element);
        }
    }

    private static void DestroyInternal(GameObject go)
    {
        RunActionWhenInstanceExists(() =>
        {
            // Instance is read inside the queued call, not when DestroyInternal is entered.
            Instance.DestroyInternalWithInstance(go);
        });
    }

    private void DestroyInternalWithInstance(GameObject go)
    {
        Destroy(go);
    }
    #endregion

    #region UIElementInstantiator generic methods

    /// <summary>
    /// There is a single instance of UIElementDestoryer because the UI Methods have to be executed in the main thread. Thus
    /// we provide it with a static method for ease.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj"></param>
    /// <param name="parent"></param>
    public static void InstantiateObject<T>(T obj, Transform parent, Action<T> getObjAction = null) where T : MonoBehaviour
    {
        RunActionWhenInstanceExists(() =>
        {
            // The clone only exists inside this callback, so callers receive it through
            // getObjAction rather than a return value.
            T newObject = Instance.InstantiateObjectInternalWithInstance(obj, parent);
            // A null callback is allowed when the caller does not need the new object.
            if(getObjAction != null)
            {
                getObjAction(newObject);
            }
        });
    }

    private T InstantiateObjectInternalWithInstance<T>(T obj, Transform parent) where T : MonoBehaviour
    {
        return Instantiate(obj, parent);
    }
    #endregion
}
