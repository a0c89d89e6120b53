/*
 * Destroys every child of this object, and optionally the object itself, whenever Start, OnEnable
 * or OnDisable runs with its matching flag set.
 */
using UnityEngine;

public class DestroyChildren : MonoBehaviour
{
    public bool destroyChildrenOnStart;
    public bool destroyChildrenOnEnable;
    public bool destroyChildrenOnDisable;
    public bool destroyParentToo;


    void Start()
    {
        if(destroyChildrenOnStart) DestroyChildrenNow();
    }

    void OnEnable()
    {
        if(destroyChildrenOnEnable) DestroyChildrenNow();
    }

    void OnDisable()
    {
        if(destroyChildrenOnDisable) DestroyChildrenNow();
    }

    void DestroyChildrenNow()
    {
        foreach (Transform child in transform)
        {
            // Destroy is deferred to frame end, so the loop sees all children.
            Destroy(child.gameObject);
        }

        if (destroyParentToo)
        {
            Destroy(gameObject);
        }
    }
}
