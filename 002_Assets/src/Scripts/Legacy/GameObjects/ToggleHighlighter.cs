/*
 * Colors a toggle's label and shows its selection line to reflect selection, hover and a disabled
 * state. The base color comes from the configured color style at Start, the highlight color
 * replaces it while the toggle is on, and hover only tints unselected labels. After
 * DisableHighlight, disableToggle blocks every later change until it is cleared from outside.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class ToggleHighlighter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Toggle toggleBtn;
    public TextMeshProUGUI textField;
    public Color startColor;
    public Color highlightColor = Color.white;
    public Color disableColor;
    public UIColorObjectSetGenericTextSingle uIColor;
    public bool disableToggle;
    public Image selectionLineImage;
    private ColorStyleNames colorStyleNames;

    void Start()
    {
        colorStyleNames = uIColor.colorToSet;
        // Any startColor set in the inspector is overwritten here.
        startColor = ColorStyleUtil.GetColorFromStyle(colorStyleNames, ColorStyleOffsets.NONE);
        ShowSelectedItemBar(toggleBtn.isOn);
    }

    public void ShowSelectedItemBar(bool toggleBool)
    {
        if (disableToggle) { return; }
        if (toggleBool)
        {
            textField.color = highlightColor;
            selectionLineImage.enabled = true;
        }
        else
        {
            textField.color = startColor;
            selectionLineImage.enabled = false;
        }
    }
    public void DisableHighlight()
    {
        disableToggle = true;
        textField.color = disableColor;
        selectionLineImage.enabled = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Selected or disabled toggles keep their color while hovered.
        if (toggleBtn.isOn || disableToggle) { return; }
        textField.color = highlightColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (toggleBtn.isOn || disableToggle) { return; }
        textField.color = startColor;
    }
}
