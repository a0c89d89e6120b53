/*
 * Holds references to a button's image, text, localization event and tooltip, so other scripts can
 * reach them through GetComponent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class ButtonSerializedValues : MonoBehaviour
{
    public Image buttonImage;
    public TextMeshProUGUI buttonText;
    public LocalizeStringEvent buttonLocalizationEvent;
    public ToolTipInstantiator buttonToolTip;
}
