/*
 * Fills a calibration warning's title and message from localized strings each time the object is
 * enabled, skipping any string left empty. SetUsesBar swaps the message between the bar and no-bar
 * variants, and SetShowMessageBody shows or hides the message text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class CalibrationWarningMessageHandler : MonoBehaviour
{
    public GameObject textBodyObject;
    public bool textBodyObjectNeeded = false;
    public VerticalLayoutGroup verticalLayoutGroup;
    public int BottomPaddingIfTextObjectNeeded;
    public LocalizedString titleLocalizedString;
    public LocalizedString messageLocalizedString;
    public LocalizedString noBarMessageLocalizedString;

    public TextMeshProUGUI titleText;
    public TextMeshProUGUI messageText;

    private void OnEnable()
    {
        TextBodyObjectNeededCheck();
    }

    /// <summary>
    /// Only the title and message are refreshed here. The no-bar message appears only through
    /// SetUsesBar(false), and re-enabling the object restores the bar message when that string is
    /// set.
    /// </summary>
    private void TextBodyObjectNeededCheck()
    {
        if (!titleLocalizedString.IsEmpty)
        {
            titleText.text = titleLocalizedString.GetLocalizedString();
        }

        if (!messageLocalizedString.IsEmpty)
        {
            messageText.text = messageLocalizedString.GetLocalizedString();
        }
    }

    public void SetShowMessageBody(bool value)
    {
        messageText.gameObject.SetActive(value);
    }

    public void SetUsesBar(bool value)
    {
        if (value == true)
        {
            messageText.text = messageLocalizedString.GetLocalizedString();
        }
        else
        {
            messageText.text = noBarMessageLocalizedString.GetLocalizedString();
        }
    }
}
