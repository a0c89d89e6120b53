/*
 * Wraps one context menu entry. Its setters switch the icon on or off and set the interactable
 * state, and the two text setters also activate their label, so a label appears only once text is
 * given.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ContextButtonWrapper : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private TextMeshProUGUI textNormal;
    [SerializeField] private TextMeshProUGUI textSubtle;
    [SerializeField] public Button contextButton;
    [SerializeField] public RectTransform rect;
    #region Universal Setup Options
    public void SetIconState(bool state)
    {
        icon.gameObject.SetActive(state);
    }

    public void SetTextNormal(string newString)
    {
        textNormal.gameObject.SetActive(true);
        textNormal.SetText(newString);
    }
    public void SetTextSubtle(string newString)
    {
        textSubtle.gameObject.SetActive(true);
        textSubtle.text = newString;
    }
    public void SetButtonState(bool State)
    {
        contextButton.interactable = State;
    }
    #endregion
}
