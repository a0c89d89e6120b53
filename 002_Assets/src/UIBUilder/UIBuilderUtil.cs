/*
 * Turns UI builder pivot and anchor enums into the normalized values that RectTransform uses, and
 * creates frames from the prefab matching a layout group. Anchor helpers return a min/max pair for
 * one axis each, and SetAnchorsOnRect recombines the two pairs into anchorMin and anchorMax.
 */
using Race_Hub_Scripts.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class UIBuilderUtil
{
    public static float GetPivotX(UIBuilderPivotX pivotX)
    {
        // -1 stays as the result for any enum value without a case, outside the normal 0 to 1
        // range.
        float x = -1;

        switch (pivotX)
        {
            case UIBuilderPivotX.Center:
                x = 0.5f;
                break;
            case UIBuilderPivotX.Left:
                x = 0f;
                break;
            case UIBuilderPivotX.Right:
                x = 1f;
                break;
        }

        return x;
    }

    public static float GetPivotY(UIBuilderPivotY pivotY)
    {
        // Top maps to 1 because RectTransform's y axis grows upward.
        float y = -1;

        switch (pivotY)
        {
            case UIBuilderPivotY.Center:
                y = 0.5f;
                break;
            case UIBuilderPivotY.Top:
                y = 1f;
                break;
            case UIBuilderPivotY.Bottom:
                y = 0f;
                break;
        }

        return y;
    }

    /// <summary>
    /// The returned vector holds the vertical min in x and max in y, not screen coordinates;
    /// Stretch gives 0 and 1 so the rect spans the parent's height.
    /// </summary>
    public static Vector2 GetAnchorY(UIBuilderAnchorY AnchorY)
    {
        float x = 0;
        float y = 0;

        switch (AnchorY)
        {
            case UIBuilderAnchorY.Center:
                x = 0.5f;
                y = 0.5f;
                break;
            case UIBuilderAnchorY.Top:
                x = 1f;  
                y = 1f;
                break;
            case UIBuilderAnchorY.Bottom:
                x = 0f;
                y = 0f;
                break;
            case UIBuilderAnchorY.Stretch:
                x = 0;
                y = 1f;
                break;
        }

        return new Vector2(x, y);
    }

    /// <summary>
    /// Same min/max packing for the horizontal axis: Left (0,0), Center (0.5,0.5), Right (1,1),
    /// Stretch (0,1).
    /// </summary>
    public static Vector2 GetAnchorX(UIBuilderAnchorX AnchorX)
    {
        float x = 0;
        float y = 0;

        switch (AnchorX)
        {
            case UIBuilderAnchorX.Center:
                x = 0.5f;
                y = 0.5f;
                break;
            case UIBuilderAnchorX.Right:
                x = 1;
                y = 1f;
                break;
            case UIBuilderAnchorX.Left:
                x = 0f;
                y = 0f;
                break;
            case UIBuilderAnchorX.Stretch:
                x = 0;
                y = 1f;
                break;
        }

        return new Vector2(x, y);
    }

    public static void SetAnchorsOnRect(RectTransform rectTransform, UIBuilderAnchorX anchorX, UIBuilderAnchorY anchorY)
    {
        Vector2 x = GetAnchorX(anchorX);
        Vector2 y = GetAnchorY(anchorY);
        // Min and max are regrouped per axis; for example Left and Top give (0,0) and (1,1), so
        // anchorMin and anchorMax are both (0,1), the parent's top-left corner. Stretch on both
        // axes gives (0,0) to (1,1), filling the parent.
        rectTransform.anchorMin = new Vector2(x.x, y.x);
        rectTransform.anchorMax = new Vector2(x.y, y.y);
    }

    public static UIBuilderFrame InstantiateNewFrame(Transform parent, UIBuilderLayoutGroup layoutGroupType = UIBuilderLayoutGroup.Vertical, string frameName = "")
    {
        GameObject prefab = null;

        //Depending on which layout type we are using, get diffrent prefabs.
        switch (layoutGroupType)
        {
            case UIBuilderLayoutGroup.Horizontal:
                prefab = UIBuilderSerializedVars.GetUIBuilderFramePrefabHorLayout();
                break;
            case UIBuilderLayoutGroup.Vertical:
                prefab = UIBuilderSerializedVars.GetUIBuilderFramePrefabVerLayout();
                break;
            case UIBuilderLayoutGroup.Grid:
                prefab = UIBuilderSerializedVars.GetUIBuilderFramePrefabGridLayout();
                break;
            case UIBuilderLayoutGroup.None:
                prefab = UIBuilderSerializedVars.GetUIBuilderFramePrefab();
                break;
        }

        GameObject go = GameObject.Instantiate(prefab, parent);

        if (frameName == null)
            frameName = string.Empty;

        // A non-empty name is appended in quotes, so "Header" gives a name like
        // "FramePrefab(Clone) 'Header'"; null and empty leave Unity's clone name as is.
        if (frameName != string.Empty)
            go.name += " '" + frameName + "'";

        // The UIBuilderFrame must be on the prefab's root object, or this returns null.
        return go.GetComponent<UIBuilderFrame>();
    }
}
