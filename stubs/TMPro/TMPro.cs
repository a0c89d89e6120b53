// Stand-in for TextMesh Pro (namespace TMPro: TMP_Text, TextMeshProUGUI, TMP_InputField, TMP_Dropdown,
// TMP_FontAsset and their enums). Nothing is drawn: texts keep their text and settings, the input field
// validates and limits what is typed, the dropdown keeps its options and value, and they fire their events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64 }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100
    }

    public class TMP_FontAsset : ScriptableObject { }

    public struct TMP_LineInfo
    {
        public int visibleCharacterCount;
        public int lastVisibleCharacterIndex;
    }

    public class TMP_TextInfo
    {
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[1];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;

        public virtual string text { get => m_text; set => m_text = value ?? string.Empty; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public float lineSpacing { get; set; }
        public TMP_TextInfo textInfo { get; private set; } = new TMP_TextInfo();

        public void SetText(string sourceText) => text = sourceText;

        public void ForceMeshUpdate() => textInfo = GetTextInfo(m_text);

        /// <summary>Lays the text out in lines as TMP does with no wrapping (visible = not white space).</summary>
        public TMP_TextInfo GetTextInfo(string text)
        {
            text ??= string.Empty;
            var lines = new List<TMP_LineInfo>();
            var start = 0;
            foreach (var line in text.Split('\n'))
            {
                var lastVisible = start;
                for (var i = 0; i < line.Length; i++)
                    if (!char.IsWhiteSpace(line[i])) lastVisible = start + i;
                lines.Add(new TMP_LineInfo
                {
                    visibleCharacterCount = line.Count(c => !char.IsWhiteSpace(c)),
                    lastVisibleCharacterIndex = lastVisible
                });
                start += line.Length + 1;
            }
            return new TMP_TextInfo { lineInfo = lines.ToArray() };
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public OnValidateInput onValidateInput { get; set; }
        public int characterLimit { get; set; }
        /// <summary>
        /// contentType is stored but never applied, so with IntegerNumber a letter is still added,
        /// unlike TMP, which filters typed characters by content type.
        /// </summary>
        public ContentType contentType { get; set; }
        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool sendCallback)
        {
            value ??= string.Empty;
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        /// <summary>A character typed by the user: validated, limited, then added.</summary>
        public void Append(char input)
        {
            if (!isFocused || !IsInteractable()) return;
            // There is no caret here, so the validator always gets the text length as the
            // character index and the character is always added at the end, whereas TMP passes the
            // caret position and inserts there.
            if (onValidateInput != null) input = onValidateInput(m_Text, m_Text.Length, input);
            if (input == '\0') return;
            if (characterLimit > 0 && m_Text.Length >= characterLimit) return;
            text = m_Text + input;
        }

        public void ActivateInputField()
        {
            if (!IsInteractable()) return;
            // Focus is taken at once, while TMP only marks the field to be activated and sets
            // isFocused on a later frame update.
            isFocused = true;
        }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            onDeselect.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value; }

        public int value { get => m_Value; set => Set(value, true); }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool sendCallback)
        {
            var v = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void AddOptions(List<string> options)
        {
            m_Options.AddRange(options.Select(o => new OptionData(o)));
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }
    }
}
