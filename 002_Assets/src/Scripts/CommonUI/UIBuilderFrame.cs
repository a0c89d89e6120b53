/*
 * MonoBehaviour on each builder frame prefab that wraps the frame's serialized RectTransform,
 * LayoutElement, ContentSizeFitter and LayoutGroup behind small setters used by UIBuilder. Each
 * setter writes straight to one of those components, so a later call overrides an earlier one on
 * the same property. An optional lifetime, started by SetLifetimeSeconds, counts down in Update
 * and destroys the frame's GameObject when it runs out.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBuilderFrame : MonoBehaviour
{
    [SerializeField]
    private RectTransform rectTransform;
    [SerializeField]
    private LayoutElement layoutElement;
    [SerializeField]
    private ContentSizeFitter contentSizeFitter;
    [SerializeField]
    private LayoutGroup layoutGroup;
    [SerializeField]
    private UIBuilderLayoutGroup layoutGroupType;

    /// <summary>
    /// Seconds left before the frame destroys itself. It is counted down only while lifeTimeEnabled
    /// is true.
    /// </summary>
    private float frameLifetime;
    private bool lifeTimeEnabled;

    private void Update()
    {
        if(lifeTimeEnabled)
        {
            frameLifetime -= Time.deltaTime;

            // The elapsed time is subtracted each frame, so a lifetime of 0 or less destroys the
            // frame on the next Update.
            if(frameLifetime <= 0)
            {
                Destroy(gameObject);
            }
        }
    }

    public void SetPos(int posX, int posY)
    {
        rectTransform.anchoredPosition = new Vector2(posX, posY);
    }

    public void SetSize(int x, int y)
    {
        rectTransform.sizeDelta = new Vector2(x, y);
    }

    public LayoutGroup GetLayoutGroup()
    {
        // Returns the stored group cast to the type the frame was set up with. For None, or when
        // the stored component is of a different kind, the result is null, so callers that cast
        // must check for it.
        switch (layoutGroupType)
        {
            case UIBuilderLayoutGroup.Horizontal:
                return layoutGroup as HorizontalLayoutGroup;
            case UIBuilderLayoutGroup.Vertical:
                return layoutGroup as VerticalLayoutGroup;
            case UIBuilderLayoutGroup.Grid:
                return layoutGroup as GridLayoutGroup;
        }
        return default;

    }

    public void SetAnchor(UIBuilderAnchorX anchorX, UIBuilderAnchorY anchorY)
    {
        // Each helper returns a pair for one axis: its x goes to anchorMin and its y to anchorMax.
        var anchorVectorX = UIBuilderUtil.GetAnchorX(anchorX);
        var anchorVectorY = UIBuilderUtil.GetAnchorY(anchorY);

        rectTransform.anchorMin = new Vector2(anchorVectorX.x, anchorVectorY.x);
        rectTransform.anchorMax = new Vector2(anchorVectorX.y, anchorVectorY.y);
    }

    //sets the frame to stretch to cover the whole mother-frame
    public void SetFullStretch()
    {
        //see ui-elements stretch https://docs.unity3d.com/Manual/UIE-anchors-pivot.html
        contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
        // Ignoring layout keeps a parent layout group from moving or resizing the frame, and zero
        // offsets make it match the parent's rect.
        SetIgnoreLayoutState(true);
        SetAnchor(UIBuilderAnchorX.Stretch, UIBuilderAnchorY.Stretch);
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.offsetMin = Vector2.zero;
    }

    public void SetStretchOffset(int offsetTop, int offsetRight, int offsetBottom, int offsetLeft)
    {
        //see ui-elements stretch https://docs.unity3d.com/Manual/UIE-anchors-pivot.html
        SetAnchor(UIBuilderAnchorX.Stretch, UIBuilderAnchorY.Stretch);
        // Unity keeps right and top in offsetMax and left and bottom in offsetMin, so the four
        // sides are regrouped into these two vectors.
        Vector2 offsetMax = new Vector2(
            offsetRight,
            offsetTop
            );
        Vector2 offsetMin = new Vector2(
            offsetLeft, 
            offsetBottom);

        rectTransform.offsetMax = offsetMax;
        rectTransform.offsetMin = offsetMin;
    }

    public void SetPivot(UIBuilderPivotX pivotX, UIBuilderPivotY pivotY)
    {
        float pivotVectorX = UIBuilderUtil.GetPivotX(pivotX);
        float pivotVectorY = UIBuilderUtil.GetPivotY(pivotY);

        rectTransform.pivot = new Vector2(pivotVectorX, pivotVectorY);
    }


    public void SetContentSizeConstraints(ContentSizeFitter.FitMode horizontalFit, ContentSizeFitter.FitMode verticalFit)
    {
        contentSizeFitter.horizontalFit = horizontalFit;
        contentSizeFitter.verticalFit = verticalFit;
    }

    public void SetContentSizeFitterState(bool state)
    {
        contentSizeFitter.enabled = state;
    }

    /// <summary>
    /// Writes both minimums at once; the single-axis setters below change one and leave the other.
    /// </summary>
    public void SetMinSize(int minWidth, int minHeight)
    {
        layoutElement.minWidth = minWidth;
        layoutElement.minHeight = minHeight;
    }

    public void SetPreferredWidth(int width)
    {
        layoutElement.preferredWidth = width;
    }

    public void SetPreferredHeight(int height)
    {
        layoutElement.preferredHeight = height;
    }

    public void SetMinWidth(int width)
    {
        layoutElement.minWidth = width;
    }

    public void SetMinHeight(int height)
    {
        layoutElement.minHeight = height;
    }

    public void SetIgnoreLayoutState(bool ignoreLayout)
    {
        layoutElement.ignoreLayout= ignoreLayout;
    }

    /// <summary>
    /// attaches any prefab to a frame as its child
    /// </summary>
    /// <param name="prefab"></param>
    /// <returns></returns>
    public GameObject AddPrefabToFrame(GameObject prefab)
    {
        return Instantiate(prefab, transform);
    }

    public void SetLifetimeSeconds(float lifetime)
    {
        // Calling again restarts the countdown from the new value. Nothing in this class turns the
        // flag off again.
        lifeTimeEnabled = true;
        frameLifetime = lifetime;
    }
}
