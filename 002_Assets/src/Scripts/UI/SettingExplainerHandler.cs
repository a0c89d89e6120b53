/*
 * Fills a title label and a text label from two LocalizedStrings, and shows only the input object
 * that matches the selected input type while hiding the other two. Start does both once. After
 * that, assigning SettingExplainerInputType re-runs the show step, and SetTitle or
 * SetLocalizedStrings swap the strings and rewrite the labels. Each label gets the string that
 * GetLocalizedString resolves at the moment of the call.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// A setting with its title and explaining text, and the one input (slider, toggle button or dropdown) that sets it.
/// </summary>
public class SettingExplainerHandler : MonoBehaviour
{
    public LocalizedString title;
    public LocalizedString text;
    [SerializeField] private TextMeshProUGUI titleLabel;
    [SerializeField] private TextMeshProUGUI textLabel;
    [SerializeField] private SettingExplainerInputType settingExplainerInputType = SettingExplainerInputType.SLIDER;
    public GameObject sliderObject;
    public GameObject toggleButtonObject;
    public DropDownMenuHandler dropdownObject;

    //Shows the input of the type and hides the others
    public SettingExplainerInputType SettingExplainerInputType
    {
        get => settingExplainerInputType;
        set
        {
            settingExplainerInputType = value;
            ShowInput();
        }
    }

    private void Start()
    {
        ShowInput();
        ApplyTexts();
    }

    public void SetTitle(LocalizedString newTitle)
    {
        title = newTitle;
        ApplyTexts();
    }

    public void SetLocalizedStrings(LocalizedString newTitle, LocalizedString newText)
    {
        title = newTitle;
        text = newText;
        ApplyTexts();
    }

    private void ShowInput()
    {
        // An unassigned input is skipped, and a type that matches none of the three leaves every
        // assigned input hidden.
        if (sliderObject != null) sliderObject.SetActive(settingExplainerInputType == SettingExplainerInputType.SLIDER);
        if (toggleButtonObject != null) toggleButtonObject.SetActive(settingExplainerInputType == SettingExplainerInputType.TOGGLEBUTTON);
        if (dropdownObject != null) dropdownObject.gameObject.SetActive(settingExplainerInputType == SettingExplainerInputType.DROPDOWN);
    }

    private void ApplyTexts()
    {
        // A missing label or string only skips that one label, so title and text are filled
        // independently.
        if (titleLabel != null && title != null) titleLabel.text = title.GetLocalizedString();
        if (textLabel != null && text != null) textLabel.text = text.GetLocalizedString();
    }
}
