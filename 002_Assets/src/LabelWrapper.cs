/*
 * Text control that shows a localized or directly set string in a TextMeshPro label and can
 * optionally act as a validated input field. The constructor registers handlers for Color, string
 * and LocalizedString data and queues ControlStart. ControlStart applies the style color and the
 * font settings from FontHandlerUtil, then applies the localized text in a post-ready late update
 * unless a plain string has already arrived. With _makeIntoInputField set, typed characters are
 * filtered against allowedRanges and every value change is published as a setString interaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using Race_Hub_Scripts.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using UI;

public class LabelWrapper : ControlWrapper
{
    [SerializeField] private RectTransform _rect;

    [SerializeField] public LocalizedString _LocalizedString;

    private string _labelNodeName = "label";
    [SerializeField] private TextType _textType = TextType.Normal;
    [SerializeField] private TextMeshProUGUI _label;
    [SerializeField] private ColorStyleNames color;

    [SerializeField] private bool _makeIntoInputField;
    [ConditionalField(nameof(_makeIntoInputField))]
    [SerializeField] private TMP_InputField _inputfield;
    [ConditionalField(nameof(_makeIntoInputField))]
    [SerializeField] private ImageWrapper _inputUnderline;
    [ConditionalField(nameof(_makeIntoInputField))]
    [SerializeField] private LabelWrapper _warningText;
    [ConditionalField(nameof(_makeIntoInputField))]
    [SerializeField] private int _inputFieldCharacterLimit;
    [ConditionalField(nameof(_makeIntoInputField))]
    [SerializeField] private int _textsize;
    [SerializeField] private string stringCulture = string.Empty;

    [Header("Allowed Character Hex Ranges")] [SerializeField]
    private List<CharacterHexRange> allowedRanges = new();

    /// <summary>
    /// Set once a plain string value arrives, so the deferred localized text does not overwrite it;
    /// nothing in this class clears it again.
    /// </summary>
    private bool usingStringManually;

    /// <summary>
    /// The handlers are registered at construction; ControlStart is queued as a start action rather
    /// than called here.
    /// </summary>
    private LabelWrapper()
    {
        SubscribeToDataStateChange<Color>(UpdateControlWithColorInternal);
        SubscribeToDataStateChange<string>(UpdateControlWithStringInternal);
        SubscribeToDataStateChange<LocalizedString>(UpdateControlWithLocalizedStringInternal);

        AddStartAction(ControlStart);
    }

    private void ControlStart()
    {
        ColorStyleUtil.GetColorFromStyleWithAction(labelColor =>
        {
            // The check runs inside the callback, so the style lookup still happens, but a label
            // styled NONE keeps its current color.
            if (color == ColorStyleNames.NONE) return;
            UpdateControlWithValue(labelColor);
        }, color);

        FontHandlerUtil.SetLabelProperties(this, _textType);

        // If the lookup throws, the exception is logged together with the label's path instead of
        // propagating.
        PostReadyUtil.AddPostReadyActionLateUpdate(() =>
        {
            try
            {
                if (!usingStringManually) ApplyLabelText(_LocalizedString.GetLocalizedString());
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorWithTrace("LabelWrapper: Error updating text on: " + GetPath() +
                                                " because of localized string error:");
                ErrorInformer.AddErrorWithTrace(e.Message);
            }
        });

        // For a plain label a missing _inputfield is logged; otherwise the field is disabled so
        // the text cannot be edited.
        if (_makeIntoInputField)
        {
            SetupInputField();
            return;
        }
        if (_inputfield == null)
        {
            ErrorInformer.AddErrorWithTrace("InputField is null");
            return;
        }
        _inputfield.enabled = false;
    }

    private void SetupInputField()
    {
        _inputfield.enabled = true;
        // onValidateInput runs for each typed character, and the onValueChanged listener publishes
        // every change, not only confirmed input. _inputfield, _inputUnderline and _warningText
        // must all be assigned here.
        _inputfield.onValidateInput += ValidateInput;
        _inputfield.onValueChanged.AddListener(InputConfirmed);
        _inputUnderline.gameObject.SetActive(true);
        _warningText.gameObject.SetActive(true);
        _inputfield.characterLimit = _inputFieldCharacterLimit;
    }

    private void InputConfirmed(string inputString)
    {
        PublishUserInteractionWithValue(UIHandlerInteraction.setString,inputString);
    }

    /// <summary>
    /// The character is accepted if any range contains it, and the warning is cleared. Otherwise
    /// the warning shows the character and '\0' is returned, which TMP_InputField does not insert.
    /// An empty allowedRanges list rejects every character.
    /// </summary>
    private char ValidateInput(string text, int charIndex, char addedChar)
    {
        foreach (var charRange in allowedRanges)
            if (charRange.Contains(addedChar))
            {
                _warningText._label.SetText("");
                return addedChar;
            }

        _warningText._label.SetText($"Invalid characters: {addedChar}");
        return '\0';
    }

    private void ApplyLabelText(string text)
    {
        // Falls back to a TextMeshProUGUI on this object, then on its children, and caches
        // whatever it finds in _label; only if both lookups fail is the text dropped with an
        // error.
        if (!_label)
        {
            ErrorInformer.AddErrorMessage("Labelwrapper: Warning - Label is null at: " + GetPath() +
                                          " Trying to find one in this");
            _label = GetComponent<TextMeshProUGUI>();
            if (!_label)
            {
                ErrorInformer.AddErrorMessage("Labelwrapper: Warning - Label is still null at: " + GetPath() +
                                              " Trying to find one in children");
                _label = GetComponentInChildren<TextMeshProUGUI>();
            }

            if (!_label)
            {
                ErrorInformer.AddErrorWithTrace("LabelWrapper: No label attached to control at: " + GetPath());
                return;
            }
        }


        _label.text = text;
    }

    private void UpdateControlWithColorInternal(Color value)
    {
        // Uses _label directly, without the fallback lookup that ApplyLabelText performs.
        _label.color = value;
    }

    private void UpdateControlWithStringInternal(string value)
    {
        usingStringManually = true;
        ApplyLabelText(value);
    }

    private void UpdateControlWithLocalizedStringInternal(LocalizedString value)
    {
        // Stores the new LocalizedString for later refreshes and applies it at once, even if a
        // plain string was set earlier; usingStringManually is left unchanged.
        _LocalizedString = value;
        try
        {
            ApplyLabelText(_LocalizedString.GetLocalizedString());
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorMessage(
                "LabelWrapper: Error on " + GetPath() + " when updating text: " + e.Message);
        }
    }

    protected override bool SelfTest()
    {
        // Returns on the first missing reference, so each run logs at most one message.
        if (_LocalizedString == null)
        {
            ErrorInformer.AddErrorMessage("Label Selftest: LabelWrapper is missing localized string");
            return false;
        }

        if (_label is null)
        {
            ErrorInformer.AddErrorMessage("Label Selftest: LabelWrapper is missing label");
            return false;
        }

        return true;
    }

    public void SetLabelSettings(FontHandler settings)
    {
        // Called by FontHandlerUtil. After the font metrics change, the mesh and the layout under
        // _rect are rebuilt immediately so sizes are correct in the same frame.
        _label.font = settings.font;
        _label.fontSize = settings.fontSize;
        _label.lineSpacing = settings.lineSpacing;
        _label.ForceMeshUpdate();
        LayoutRebuilder.ForceRebuildLayoutImmediate(_rect);
    }
}
