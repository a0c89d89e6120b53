/*
 * Controls the shared tooltip panel: its text, pivot, position and maximum width. Text arrives
 * through the LocalizedString's StringChanged event, subscribed at Start or through
 * ToolTipLocalizationEventAdd. Positioning sets the screen position first. A coroutine then waits
 * for the end of the frame and moves the panel back inside the main canvas.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Localization;

public class ToolTipHandler : MonoBehaviour
{
    public RectTransform toolTipRectTransform;
    public LayoutElementWithMaxValues layoutElementWithMaxValues;
    public LocalizedString toolTipLocalizedString;
    public TextMeshProUGUI toolTipText;

    private void Start()
    {
        ToolTipLocalizationEventAdd();
    }

    public void SetToolTipString(LocalizedString LocalizedString)
    {
        toolTipLocalizedString = LocalizedString;
    }
    public void ToolTipLocalizationEventAdd()
    {
        // Each call adds another handler, so repeated calls without the matching remove update the
        // text several times per change.
        toolTipLocalizedString.StringChanged += UpdateToolTipString;
    }
    public void ToolTipLocalizationEventRemove()
    {
        toolTipLocalizedString.StringChanged -= UpdateToolTipString;
    }
    public void UpdateToolTipString(string s)
    {
        toolTipText.text = s;
    }
    public void SetToolTipPosition(Vector3 UiPosition)
    {
        // z is forced to 0 whatever the input.
        toolTipRectTransform.position = new Vector3(UiPosition.x, UiPosition.y, 0);
        CoroutineHandler.StartCoroutineExternalWithAction(MoveToolTipIfOutOfBounds());
    }
    System.Collections.IEnumerator MoveToolTipIfOutOfBounds()
    {
        // Waits so the layout has sized the panel before its rect is read.
        yield return new WaitForEndOfFrame();

        Vector3 pos = toolTipRectTransform.localPosition;
        Rect rect = toolTipRectTransform.rect;
        Vector2 pivot = toolTipRectTransform.pivot;
        RectTransform mainCanvasRect = UI.MainCanvasService.GetMainCanvasRectTransform();
        Vector2 bl;
        float canvasWidth = mainCanvasRect.rect.width;
        float canvasHeight = mainCanvasRect.rect.height;
        // Bottom-left corner from the pivot. Example: x 10, width 200, pivot 0.5 gives bl.x -90,
        // so x becomes 100 and the left edge sits at 0.
        bl.x = (int)pos.x - (int)(rect.width * pivot.x);
        bl.y = (int)pos.y - (int)(rect.height * pivot.y);
        if (bl.x < 0)
        {
            pos.x = 0 + rect.width * pivot.x;
        }
        else if (bl.x + (int)rect.width > canvasWidth)
        {
            pos.x = canvasWidth - rect.width * pivot.x;
        }

        // Same clamp vertically, against the canvas height.
        if (bl.y < 0)
        {
            pos.y = 0 + rect.height * pivot.y;
        }
        else if (bl.y + (int)rect.height > canvasHeight)
        {
            pos.y = canvasHeight - rect.height * pivot.y;
        }

        toolTipRectTransform.localPosition = pos;
    }

    public void SetToolTipPivot(Vector2 pivot)
    {
        toolTipRectTransform.pivot = pivot;
        // Resets the position so the panel starts at the origin until SetToolTipPosition runs.
        toolTipRectTransform.position = Vector3.zero;
    }
    public void SetToolTipPivotLeftTop()
    {
        SetToolTipPivot(new Vector2(0, 1));
    }

    public void SetToolTipPivotLeftBottom()
    {
        SetToolTipPivot(new Vector2(0, 0));
    }

    public void SetToolTipPivotRightTop()
    {
        SetToolTipPivot(new Vector2(1, 1));
    }

    public void SetToolTipPivotRightBottom()
    {
        SetToolTipPivot(new Vector2(1, 0));
    }

    public void SetToolTipPivotCenterBottom()
    {
        SetToolTipPivot(new Vector2(0.5f, 0));
    }

    public void SetToolTipPivotCenterTop()
    {
        SetToolTipPivot(new Vector2(0.5f, 1));
    }

    public void SetMaxWidth(float maxWidth)
    {
        layoutElementWithMaxValues.maxWidth = maxWidth;
    }
}
