/*
 * Shows game data as text in a TextMeshPro label. The text is either a formatted number or the
 * first non-empty string among the data identifiers. Time strings are trimmed when the label
 * cannot show them in full, and an empty result is replaced by a default text. Setup must run
 * before DataUpdated because it finds the label and builds the number format.
 */
using System.Collections.Generic;
using System.Globalization;
using MyBox;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Display
{
    public class DisplayLayoutElementText : DisplayLayoutElementBase
    {
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private bool getRawNumber;
        [SerializeField] private int decimals = 0;
        [FormerlySerializedAs("useDataMultiplierForFloat")] [SerializeField] private bool useDataMultiplierForRawNumber;
        [ConditionalField(nameof(useDataMultiplierForRawNumber))]
        [SerializeField]  private float dataMultiplier;
        [SerializeField] private bool isTime = false;
        [SerializeField] private string defaultTimeText = "--:--.---";
        [SerializeField] private string defaultText = "N/A";

        /// <summary>
        /// Standard .NET numeric format built from decimals in Setup; "N0" selects the rounded,
        /// culture-invariant path.
        /// </summary>
        private string decimalString = "N0";

        /// <summary>
        /// Separators that should not be left hanging at the visible end of a trimmed time.
        /// </summary>
        private readonly List<string> timeEndCharacterBlacklist = new List<string>() {".", ",", ":", ";"};

        protected override void DataUpdated()
        {
            if (data.Count == 0)
            {
                return;
            }

            string str;
            if (getRawNumber)
            {
                str = GetRawNumberString();
            }
            else
            {
                string gameDataText = null;
                // Identifiers are tried in order, and the first non-empty string is used.
                foreach (var gameDataIdentifier in data)
                {
                    gameDataText = GameDataMediator.GetGameDataString(gameDataIdentifier, dataFromDictionary);
                    if (MyString.NotNullOrEmpty(gameDataText))
                        break;
                }
                str = isTime ? ValidateTimeString(gameDataText) : gameDataText;
            }
            // In time mode, an empty or missing input comes back as an empty string and so shows
            // defaultTimeText.
            if (str == string.Empty)
            {
                str = isTime ? defaultTimeText : defaultText;
            }

            text.text = str;
        }

        private string GetRawNumberString()
        {
            // Only the first identifier is read, and the multiplier is applied before formatting.
            float dataValueFloat = GameDataMediator.GetGameDataFloat(data[0]);
            bool useDecimals = decimalString != "N0";
            if (useDataMultiplierForRawNumber)
            {
                dataValueFloat *= dataMultiplier;
            }
            // N formats use the current culture with group separators; for example, 1234.567 with
            // decimals 2 reads "1,234.57" in an English culture.
            if (useDecimals)
            {
                return dataValueFloat.ToString(decimalString);
            }
            // Without decimals, the value is rounded and written without group separators, so
            // 1234.6 becomes "1235".
            dataValueFloat = Mathf.Round(dataValueFloat);
            return dataValueFloat.ToString(CultureInfo.InvariantCulture);
        }

        private string ValidateTimeString(string timeString)
        {
            if (timeString.IsNullOrEmpty())
            {
                return string.Empty;
            }

            // Lays the string out in the label to find the last character that is visible on the
            // first line.
            int lastVisibleCharacterIndex = text.GetTextInfo(timeString).lineInfo[0].lastVisibleCharacterIndex;
            // An index of 0 is treated as though the string is visible up to its last character.
            if (lastVisibleCharacterIndex == 0)
            {
                if (timeString.Length > 0)
                {
                    lastVisibleCharacterIndex = timeString.Length - 1;
                }
                else
                {
                    return string.Empty;
                }
            }
            
            // If the first line shows every character, nothing is cut.
            if (text.textInfo.lineInfo[0].visibleCharacterCount >= timeString.Length)
            {
                return timeString;
            }

            string endChar = timeString[lastVisibleCharacterIndex].ToString();
            // Example: "1:23.456" with the last visible character at index 4, which is the ".",
            // becomes "1:23". Any other end character leaves the string unchanged.
            if (timeEndCharacterBlacklist.Contains(endChar))
            {
                timeString = timeString[..lastVisibleCharacterIndex];
            }
            return timeString;
        }

        protected override void Setup()
        {
            if (text == null)
            {
                text = GetComponent<TextMeshProUGUI>();
                if (text == null)
                {
                    ErrorInformer.AddErrorWithTrace($"{nameof(DisplayLayoutElementText)}- No text element found, disabling gameObject");
                    gameObject.SetActive(false);
                }
            }

            // For example, decimals 3 gives "N3".
            decimalString = "N" + decimals.ToString();
        }

        public override void SetColor(Color color)
        {
            text.color = color;
        }

        public override Color GetColor()
        {
            return text.color;
        }

        public string GetCurrentTextString()
        {
            return text.text;
        }
    }
}
