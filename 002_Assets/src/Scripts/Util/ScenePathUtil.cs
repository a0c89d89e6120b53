using UnityEngine;

public static class ScenePathUtil
{
    //The names from the root down to the transform, e.g. "Canvas/MainMenu/Button"
    public static string GetTransformScenePath(Transform transform)
    {
        if (transform == null)
            return string.Empty;
        string path = transform.name;
        for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            path = parent.name + "/" + path;
        return path;
    }
}
