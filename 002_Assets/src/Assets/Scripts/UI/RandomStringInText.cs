/*
 * Shows a random localized string from a StringTable each time the object is enabled, without
 * repeating one until all have been shown. Awake fills strings from the table only when the
 * table's locale matches the selected locale. OnEnable draws from one list and moves the pick to
 * the other, switching lists when the source empties.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UI
{
    public class RandomStringInText : MonoBehaviour
    {
        public StringTable stringTable;
        public TextMeshProUGUI text;
        public List<string> strings = new List<string>();
        public List<string> strings2 = new List<string>();

        private bool stringList;

        private void Awake()
        {
            // With no selected locale, strings stays as set in the inspector.
            if (LocalizationSettings.SelectedLocale == null)
            {
                return;
            }
            if (stringTable.LocaleIdentifier == LocalizationSettings.SelectedLocale.Identifier)
            {
                foreach (StringTableEntry entry in stringTable.Values)
                {
                    strings.Add(entry.Value);
                }
            }
        }

        void OnEnable()
        {
            // stringList chooses the source pool: true draws from strings2 and refills strings,
            // false does the reverse.
            if (stringList)
            {
                // Random.Range with integers excludes the upper bound, so the index is always
                // valid for a non-empty list.
                var systemRandomString = Random.Range(0, strings2.Count);
                text.text = strings2[systemRandomString];
                strings.Add(strings2[systemRandomString]);
                strings2.RemoveAt(systemRandomString);
                if(strings2.Count == 0)
                {
                    stringList = !stringList;
                }
                return;
            }
            
            {
                // An empty pool leaves the text unchanged.
                if (strings.Count == 0)
                {
                    return;
                }
                var systemRandomString = Random.Range(0, strings.Count);
                
                text.text = strings[systemRandomString];
                strings2.Add(strings[systemRandomString]);
                strings.RemoveAt(systemRandomString);
                // Emptying the pool flips to the other list, which now holds every shown string.
                // Example: three strings give three distinct picks, then the next three come from
                // strings2.
                if(strings.Count == 0)
                {
                    stringList = !stringList;
                }
            }
        }
    }
}
