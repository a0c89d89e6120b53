/*
 * Exposes the parts of a context menu prefab: the title label, the parent for option buttons, and
 * the rect used for click-outside tests and canvas checks.
 */
using UnityEngine;
using TMPro;

public class ContextMenuWrapper : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private GameObject optionButtonParent;
    [SerializeField] private RectTransform contentAreaRect;

    public void SetTitleText(string text)
    {
        titleText.text = text;
    }
    public GameObject GetParent()
    {
        return optionButtonParent;
    }
    public RectTransform GetContentAreaRect()
    {
        return contentAreaRect;
    }
}
