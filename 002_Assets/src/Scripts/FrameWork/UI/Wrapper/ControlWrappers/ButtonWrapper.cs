/*
 * Binds a Unity Button to UI data-state updates and reports presses. It runs in one of two modes
 * chosen by supportDataLists: single mode drives one label and one image, and list mode drives the
 * parallel slots in _dataLists. Handlers for each value type are registered in the constructor,
 * and setup is deferred to the start action. Single values in list mode are wrapped into one-item
 * lists, so only the first slot changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using Race_Hub_Scripts.Services;
using Scripts.UI.LEDConfiguration;
using UI;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class ButtonWrapper : ControlWrapper
{
    [SerializeField] public Button _button;
    [SerializeField] private bool supportDataLists;
    [SerializeField, ConditionalField(nameof(supportDataLists), true)]
    private ImageWrapper _buttonImage;
    [SerializeField, ConditionalField(nameof(supportDataLists), true)]
    private Sprite _buttonSprite;
    [SerializeField] private float _spriteScale;
    [SerializeField, ConditionalField(nameof(supportDataLists), true)] public LabelWrapper _label;
    [SerializeField, ConditionalField(nameof(supportDataLists), false)]
    private ButtonWrapperDataLists _dataLists;
    /// <summary>
    /// Last bool received through the data state; GetSelectedState reports it.
    /// </summary>
    private bool _selected;
    [SerializeField] private UIInteractionStateHandler _uiInteractionStateHandler;
    [SerializeField] private ColorStyleTintHandlerManual _colorStyleTintHandler;

    [SerializeField] private LocalizedString ButtonText;

    private ButtonWrapper()
    {
        // Registered in the constructor so the handlers exist before any data state is applied;
        // each handler is keyed by its value type.
        SubscribeToDataStateChange<LocalizedString>(UpdateControlWithLocalizedStringInternal);
        SubscribeToDataStateChange<bool>(UpdateControlWithBoolInternal);
        SubscribeToDataStateChange<string>(UpdateControlWithStringInternal);
        SubscribeToDataStateChange<Texture2D>(UpdateControlWithTextureInternal);
        SubscribeToDataStateChange<Sprite>(UpdateControlWithSpriteInternal);
        SubscribeToDataStateChange<List<string>>(UpdateControlWithStringListInternal);
        SubscribeToDataStateChange<List<Texture2D>>(UpdateControlWithTextureListInternal);
        SubscribeToDataStateChange<List<Sprite>>(UpdateControlWithSpriteListInternal);
        SubscribeToDataStateChange<List<Color>>(UpdateControlWithColorListInternal);
        SubscribeToDataStateChange<List<List<string>>>(OnNewStringList);

        // Queued rather than run here, so the wiring happens when the object starts and serialized
        // fields are already populated.
        AddStartAction(ControlStart);
    }

    private void ControlStart()
    {
        if (_button != null)
            _button.onClick.AddListener(ButtonPressed);

        if (_uiInteractionStateHandler != null)
            _uiInteractionStateHandler.Init(this, _colorStyleTintHandler);
        
        // Pushes the serialized ButtonText through the same path as incoming data, so the label
        // shows it before any data arrives.
        UpdateControlWithLocalizedStringInternal(ButtonText);
        // In list mode a null serialized sprite is skipped so it does not overwrite the sprite
        // list with a single null entry.
        if (!supportDataLists || _buttonSprite != null)
            UpdateControlWithSpriteInternal(_buttonSprite);
        
        if (_buttonImage != null)
            _buttonImage.UpdateControlWithValue(_spriteScale);
    }

    public override bool GetSelectedState() => _selected;

    private void UpdateControlWithBoolInternal(bool value)
    {
        _selected = value;
        // Listeners are notified on every bool, even when the value has not changed.
        selectedStateChangedActions.RunActions(_selected);
    }

    private void UpdateControlWithStringInternal(string value)
    {
        if (supportDataLists)
        {
            // Wraps the value so it reaches the first label slot only; the other labels keep their
            // text.
            var listValue = new List<string> {value};
            UpdateControlWithStringListInternal(listValue);
        }
        else
        {
            if (_label != null)
                _label.UpdateControlWithValue(value);
        }
    }
    
    private void UpdateControlWithStringListInternal(List<string> values)
    {
        if (!supportDataLists)
            return;

        // Pairs values with labels by index up to the shorter count. For example, 3 strings and 2
        // labels update labels 0 and 1 and drop the third string.
        for (int i = 0; i < Math.Min(values.Count, _dataLists._labels.Count); i++)
        {
            _dataLists._labels[i].UpdateControlWithValue(values[i]);
        }
    }

    private void UpdateControlWithLocalizedStringInternal(LocalizedString value)
    {
        if (supportDataLists)
        {
            var listValue = new List<LocalizedString> {value};
            UpdateControlWithLocalizedStringListInternal(listValue);
        }
        else
        {
            ButtonText = value;
            if (_label != null)
                _label.UpdateControlWithValue(value);
        }
    }

    private void UpdateControlWithLocalizedStringListInternal(List<LocalizedString> values)
    {
        if (!supportDataLists)
            return;

        // Keeps the first entry as ButtonText, so the value set here is the one applied to the
        // label.
        ButtonText = values[0];
        for (int i = 0; i < Math.Min(values.Count, _dataLists._labels.Count); i++)
        {
            _dataLists._labels[i].UpdateControlWithValue(values[i]);
        }
    }

    private void UpdateControlWithTextureInternal(Texture2D value)
    {
        if (supportDataLists)
        {
            var listValue = new List<Texture2D> {value};
            UpdateControlWithTextureListInternal(listValue);
        }
        else
        {
            if (_buttonImage != null)
                _buttonImage.UpdateControlWithValue(value);
        }
    }

    private void UpdateControlWithTextureListInternal(List<Texture2D> values)
    {
        if (!supportDataLists)
            return;

        for (int i = 0; i < Math.Min(values.Count, _dataLists._buttonImages.Count); i++)
        {
            _dataLists._buttonImages[i].UpdateControlWithValue(values[i]);
        }
    }
    
    private void UpdateControlWithSpriteInternal(Sprite value)
    {
        if (supportDataLists)
        {
            var listValue = new List<Sprite> {value};
            UpdateControlWithSpriteListInternal(listValue);
        }
        else
        {
            // A null sprite does not replace the stored sprite, but it is still passed to the
            // image, which clears what is displayed.
            if (value != null) _buttonSprite = value;

            if (_buttonImage != null)
                _buttonImage.UpdateControlWithValue(value);
        }
    }

    private void UpdateControlWithSpriteListInternal(List<Sprite> values)
    {
        if (!supportDataLists)
            return;

        // Replaces the stored sprite list with the incoming list, not a copy of it.
        _dataLists._buttonSprites = values;
        for (int i = 0; i < Math.Min(values.Count, _dataLists._buttonImages.Count); i++)
        {
            _dataLists._buttonImages[i].UpdateControlWithValue(values[i]);
        }
    }

    private void UpdateControlWithColorListInternal(List<Color> values)
    {
        // Applies one colour to each image slot by index, up to the shorter count.
        for (int i = 0; i < Math.Min(values.Count, _dataLists._buttonImages.Count); i++)
        {
            _dataLists._buttonImages[i].UpdateControlWithValue(values[i]);
        }
    }
    
    /// <summary>
    /// Each button takes the row of the shared table at its own index. With index 2 and a table of
    /// two rows, nothing happens.
    /// </summary>
    private void OnNewStringList(List<List<string>> stringList)
    {
        if (stringList.IsNullOrEmpty()) return;
        
        int idx = GetIndex();
        
        if (stringList.Count <= idx || stringList[idx] == null) return;
            
        // The row is a List<string>, so it takes the string-list path to the label slots.
        this.UpdateControlWithValue(stringList[idx]);

        for (int j = 0; j < Mathf.Min(stringList[idx].Count,_dataLists._labels.Count); j++)
        {
            // Only turns labels on for non-empty strings; labels for empty entries keep their
            // current active state.
            if(!stringList[idx][j].IsNullOrEmpty())
                _dataLists._labels[j].gameObject.SetActive(true);
        }
    }

    private void ButtonPressed()
    {
        // The plain press is always published; the indexed press also tells listeners which button
        // in a group was pressed.
        PublishUserInteraction(UIHandlerInteraction.Press);
        
        int idx = GetIndex();
        if(idx >= 0)
            PublishUserInteractionWithValue(UIHandlerInteraction.Press, idx);
    }

    protected override bool SelfTest()
    {
        // Collects every missing reference before returning, so a single run reports all of the
        // problems.
        bool succeed = true;

        if (supportDataLists)
        {
            if (_dataLists == null || _dataLists._buttonImages == null || _dataLists._buttonSprites == null || _dataLists._labels == null)
            {
                ErrorInformer.AddErrorMessage("Button Selftest: ButtonWrapper is missing data lists");
                succeed = false;
            }
        }
        else
        {
            if (_colorStyleTintHandler == null)
            {
                ErrorInformer.AddErrorMessage("Button Selftest: ButtonWrapper is missing tint handler");
                succeed = false;
            }

            if (_button == null)
            {
                ErrorInformer.AddErrorMessage("Button Selftest: ButtonWrapper is missing button");
                succeed = false;
            }

            if (Identifier == UIIdentifier.None)
            {
                ErrorInformer.AddErrorMessage(
                    "Button Selftest: ButtonWrapper identifier is NONE, this button won't do anything when pressed.");
                succeed = false;
            }
        }

        return succeed;
    }
}
