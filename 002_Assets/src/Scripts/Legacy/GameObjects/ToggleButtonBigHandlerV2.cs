/*
 * Holds a toggle, its highlighter, label and enum key, read by ToggleGroupHandler.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Race_Hub_Scripts.Services;

public class ToggleButtonBigHandlerV2 : MonoBehaviour
{
    public Toggle toggleButton;
    public ToggleHighlighter toggleHighlighter;
    public TextMeshProUGUI textField;
    public System.Enum enumType;
}
