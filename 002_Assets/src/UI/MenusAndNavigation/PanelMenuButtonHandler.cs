/*
 * Highlights a menu button: when the pointer enters a button that isn't selected, its hover line
 * takes the hover style color.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PanelMenuButtonHandler : MonoBehaviour
{
    public ColorStyleNames lineActiveColor;
    public ColorStyleNames lineHoverColor;
    public ColorStyleNames transparentColor;

    public Image lineActive;
    public Image lineHover;
    
    public bool selected;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!selected)
        {
            lineHover.color = ColorStyleUtil.GetColorFromStyle(lineHoverColor);
        }

    }
}
