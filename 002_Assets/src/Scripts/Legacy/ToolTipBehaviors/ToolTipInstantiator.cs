/*
 * Shows the shared tooltip after the pointer rests on this element for timeToShowToolTip seconds.
 * Pointer enter sets mouseOver and registers a focus-loss action. LateUpdate then accumulates time
 * and, once the delay is reached, fills the shared panel with this element's text, width and
 * position and activates it. Any mouse movement or a held left button resets the timer and hides
 * the panel. Pointer exit or focus loss clears mouseOver and hides it. Only the DEFAULT behaviour
 * is handled, and the panel comes from ToolTipHolder, which must have started first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using TMPro;
using Race_Hub_Scripts.Services;


public class ToolTipInstantiator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public RectTransform toolTipInstantiatorRect;
    public Image toolTipInstantiatorImage;
    public float timeToShowToolTip = 1f;
    public float timeToShowToolTipCurrent;
    public bool showOnMouseOver = true;
    public bool mouseOver;
    public Vector3 toolTipOffset = new Vector3(0, 4, 0);
    private Vector3 mousePositionOnToolTipEnable;
    private Vector3 mousePositionLast;
    public LocalizedString toolTipLocalizedString;
    public float maxWidth = 200;
    public bool toolTipEnabled = true;
    public float cursorHeight = 0;
    public bool SetToolTipBelowCursor = false;
    public bool buttonNameToolTip = false;
    public ToolTipBehavior toolTipBehavior = ToolTipBehavior.DEFAULT;

    void Start()
    {
        // Only the alpha is zeroed, so the image turns invisible while keeping its color channels.
        toolTipInstantiatorImage.color = new Color(toolTipInstantiatorImage.color.r, toolTipInstantiatorImage.color.g, toolTipInstantiatorImage.color.b, 0);
    }
    void LateUpdate()
    {
        // Skips timing and movement checks entirely on frames flagged as not needing graphics
        // updates.
        if(Optimization.GraphicsOptimization.graphicsUpdateNotNeeded) return;
        if (mouseOver)
        {
            CountTimeToShowToolTip();
            CheckMouseMovement();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!showOnMouseOver) { return; }
        // Registered so that losing focus while hovering hides the tooltip; removed again on exit.
        Optimization.GraphicsOptimization.AddFocusLossAction(DisableMouseOver);
        EnableMouseOver();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!showOnMouseOver) { return; }
        Optimization.GraphicsOptimization.RemoveFocusLossAction(DisableMouseOver);
        DisableMouseOver();
    }
    public void OnPointerMoveCheck()
    {
        timeToShowToolTipCurrent = 0;
    }
    private void DisableMouseOver()
    {
        if (!showOnMouseOver) { return; }
        mouseOver = false;
        timeToShowToolTipCurrent = 0;
        HideToolTip();
    }
    private void EnableMouseOver()
    {
        if (!showOnMouseOver) { return; }
        mouseOver = true;
    }
    private void CheckMouseMovement()
    {
        switch (toolTipBehavior)
        {
            case ToolTipBehavior.DEFAULT:
                CheckMouseMovementDefault();
                break;
        }
    }
    private void CheckMouseMovementDefault()
    {
        // mousePositionLast is only written while hovering, so the first frame after entering may
        // compare against an old position and reset the timer.
        if (mousePositionLast != Input.mousePosition)
        {
            timeToShowToolTipCurrent = 0;
            if (ToolTipHolder.GetToolTipInstance().gameObject.activeSelf)
            {
                ToolTipHolder.GetToolTipInstance().gameObject.SetActive(false);
            }
        }
        // Holding the left button ends the hover until the pointer enters again.
        if (Input.GetMouseButton(0))
        {
            timeToShowToolTipCurrent = 0;
            ToolTipHolder.GetToolTipInstance().gameObject.SetActive(false);
            DisableMouseOver(); // Looks logical but this method checks if showOnMouseOver is enabled.
        }
        mousePositionLast = Input.mousePosition;
    }

    private void CountTimeToShowToolTip()
    {
        if (!toolTipEnabled)
        {
            timeToShowToolTipCurrent = 0;
            return;
        }
        // Example: with the 1 s default at 60 fps, about 60 frames pass before the panel is shown.
        if (timeToShowToolTipCurrent < timeToShowToolTip)
        {
            timeToShowToolTipCurrent += Time.deltaTime;
        }
        else
        {
            // The active check keeps the panel from being reconfigured every frame once shown.
            if (!ToolTipHolder.GetToolTipInstance().gameObject.activeSelf)
            {
                ShowToolTip();
                mousePositionOnToolTipEnable = Input.mousePosition;
            }
        }
    }
    private void SetToolTipOffset(Vector3 offset)
    {
        toolTipOffset = offset;
    }


    public void ShowToolTip()
    {
        if (!toolTipEnabled)
        {
            return;
        }
        switch (toolTipBehavior)
        {
            case ToolTipBehavior.DEFAULT:
                ShowToolTipDefault();
                break;
        }
    }

    private void ShowToolTipDefault()
    {
        if(!toolTipEnabled){ //This check is probably not needed
            return;
        }

        if (ToolTipHolder.GetToolTipInstance() == null)
        {
            ErrorInformer.AddErrorMessage("ToolTip instance doesn't exist! Are you doing this before Start or something?");
            return;
        }
        if (ToolTipHolder.GetToolTipInstance() == null)
        {
            ErrorInformer.AddErrorMessage("ToolTip handler doesn't exist! Are you doing this before Start or something?");
            return;
        }
        GetTextField getTextField = this.GetComponent<GetTextField>();
        // Without a localized string, falls back to the text of a GetTextField on the same object.
        if (toolTipLocalizedString == null && getTextField != null)
        {
            getTextField.GetStringName();
            buttonNameToolTip = true;
        }
        if (toolTipLocalizedString != null)
        {
            ToolTipHolder.GetToolTipInstance().SetToolTipString(toolTipLocalizedString);
            // Each show adds another subscription on the shared panel's string.
            ToolTipHolder.GetToolTipInstance().ToolTipLocalizationEventAdd();
        }
        if (buttonNameToolTip)
        {
            // buttonNameToolTip stays true once set, so later shows keep using the button label.
            ToolTipHolder.GetToolTipInstance().UpdateToolTipString(getTextField.buttonName);
        }
        ToolTipHolder.GetToolTipInstance().SetMaxWidth(maxWidth);
        // Example: maxWidth 200 and a string over 100 characters widen the panel to 300.
        if (toolTipLocalizedString != null && toolTipLocalizedString.GetLocalizedString().Length > 100)
        {
            ToolTipHolder.GetToolTipInstance().SetMaxWidth(maxWidth*1.5f);
        }
        if (SetToolTipBelowCursor)
        {
            Vector3 offset = toolTipOffset;
            // Example: offset (0,4,0) and cursorHeight 20 give (0,-24,0), with the panel hanging
            // from its top centre below the cursor.
            offset.Set(offset.x,-offset.y - cursorHeight,offset.z);
            ToolTipHolder.GetToolTipInstance().SetToolTipPivotCenterTop();
            ToolTipHolder.GetToolTipInstance().SetToolTipPosition(Input.mousePosition+offset);
        }
        else
        {
            ToolTipHolder.GetToolTipInstance().SetToolTipPivotCenterBottom();
            // Otherwise the panel sits above this element, its bottom centre at the element's
            // position plus the offset.
            ToolTipHolder.GetToolTipInstance().SetToolTipPosition(transform.position + toolTipOffset);
        }
        ToolTipHolder.GetToolTipInstance().transform.localScale = Vector3.one;
        ToolTipHolder.GetToolTipInstance().gameObject.SetActive(true);
    }
    public void HideToolTip()
    {
        ToolTipHolder.GetToolTipInstance().gameObject.SetActive(false);
    }
}
