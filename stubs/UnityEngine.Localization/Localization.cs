// Stand-in for Unity's Localization package (UnityEngine.Localization: LocalizedString, Locale, LocaleIdentifier;
// .Settings: LocalizationSettings; .Tables: StringTable, StringTableEntry, TableReference, TableEntryReference;
// .Components: LocalizeStringEvent; .Metadata is imported, nothing of it called). A LocalizedString reads its entry from the string table of its collection
// for the selected locale and formats it with its arguments; with no such table or entry it gives its key.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        [SerializeField] private string m_Code;
        public string Code => m_Code ?? string.Empty;

        public LocaleIdentifier(string code) { m_Code = code; }

        public bool Equals(LocaleIdentifier other) => string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is LocaleIdentifier other && Equals(other);
        public override int GetHashCode() => Code.ToLowerInvariant().GetHashCode();
        public static bool operator ==(LocaleIdentifier a, LocaleIdentifier b) => a.Equals(b);
        public static bool operator !=(LocaleIdentifier a, LocaleIdentifier b) => !a.Equals(b);
        public override string ToString() => Code;
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
    }

    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        [SerializeField] private TableReference m_TableReference;
        [SerializeField] private TableEntryReference m_TableEntryReference;
        private ChangeHandler _stringChanged;

        public LocalizedString() { }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            m_TableReference = tableReference;
            m_TableEntryReference = entryReference;
        }

        public TableReference TableReference { get => m_TableReference; set { m_TableReference = value; RefreshString(); } }
        public TableEntryReference TableEntryReference { get => m_TableEntryReference; set { m_TableEntryReference = value; RefreshString(); } }
        public IList<object> Arguments { get; set; }
        public bool IsEmpty => m_TableReference.ReferenceType == TableReference.Type.Empty || m_TableEntryReference.ReferenceType == TableEntryReference.Type.Empty;

        /// <summary>Added handlers get the current string at once and again whenever it changes, as in Unity.</summary>
        public event ChangeHandler StringChanged
        {
            add
            {
                _stringChanged += value;
                value(GetLocalizedString());
            }
            remove => _stringChanged -= value;
        }

        /// <summary>Removes the string's local variables; this stand-in keeps none (smart-string variables are not used).</summary>
        public void Clear() { }

        public bool RefreshString()
        {
            if (_stringChanged == null) return false;
            _stringChanged(GetLocalizedString());
            return true;
        }

        public string GetLocalizedString() => GetLocalizedString(Arguments?.ToArray());

        public string GetLocalizedString(params object[] arguments)
        {
            var entry = LocalizationSettings.FindEntry(m_TableReference, m_TableEntryReference);
            // A missing table or entry gives the bare key here, where Unity by default gives a
            // no-translation message naming the key and the table.
            var format = entry?.Value ?? m_TableEntryReference.ToString();
            if (arguments == null || arguments.Length == 0) return format;
            try
            {
                return string.Format(format, arguments);
            }
            catch (FormatException)
            {
                return format;
            }
        }

        public override string ToString() => $"{m_TableReference}/{m_TableEntryReference}";
    }
}

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        public enum Type { Empty, Guid, Name }

        [SerializeField] private string m_TableCollectionName;
        public string TableCollectionName => m_TableCollectionName ?? string.Empty;
        /// <summary>
        /// Every non-empty name counts as a Name reference; Unity reads a string that starts with
        /// "GUID:" as a Guid reference instead.
        /// </summary>
        public Type ReferenceType => string.IsNullOrEmpty(m_TableCollectionName) ? Type.Empty : Type.Name;

        public static implicit operator TableReference(string tableCollectionName) => new TableReference { m_TableCollectionName = tableCollectionName };
        public override string ToString() => TableCollectionName;
    }

    [Serializable]
    public struct TableEntryReference
    {
        public enum Type { Empty, Name, Id }

        [SerializeField] private string m_Key;
        public string Key => m_Key;
        public Type ReferenceType => string.IsNullOrEmpty(m_Key) ? Type.Empty : Type.Name;

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };
        public override string ToString() => m_Key ?? string.Empty;
    }

    public class StringTableEntry
    {
        public string Key { get; }
        public string Value { get; set; }

        internal StringTableEntry(string key, string value)
        {
            Key = key; Value = value;
        }
    }

    public class StringTable : ScriptableObject
    {
        private readonly Dictionary<string, StringTableEntry> _entries = new Dictionary<string, StringTableEntry>();

        public string TableCollectionName { get; set; }
        public LocaleIdentifier LocaleIdentifier { get; set; }
        public ICollection<StringTableEntry> Values => _entries.Values;

        public StringTableEntry AddEntry(string key, string localized)
        {
            var entry = new StringTableEntry(key, localized);
            _entries[key] = entry;
            return entry;
        }

        public StringTableEntry GetEntry(string key) => _entries.TryGetValue(key, out var e) ? e : null;
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        private static readonly List<StringTable> StringTables = new List<StringTable>();
        private static Locale _selectedLocale;

        /// <summary>
        /// Setting the locale only stores it: no LocalizedString or LocalizeStringEvent is told, so
        /// shown strings keep the old language until RefreshString is called, whereas Unity
        /// refreshes every LocalizedString that has handlers when the selected locale changes.
        /// </summary>
        public static Locale SelectedLocale { get => _selectedLocale; set => _selectedLocale = value; }

        /// <summary>Makes a string table available, as the project's localization tables are in Unity.</summary>
        public static void AddStringTable(StringTable table) => StringTables.Add(table);

        internal static StringTableEntry FindEntry(TableReference table, TableEntryReference entry)
        {
            if (table.ReferenceType == TableReference.Type.Empty || entry.ReferenceType == TableEntryReference.Type.Empty) return null;
            var st = StringTables.FirstOrDefault(t => t.TableCollectionName == table.TableCollectionName &&
                                                      (_selectedLocale == null || t.LocaleIdentifier == _selectedLocale.Identifier));
            if (st == null) return null;
            return st.GetEntry(entry.Key);
        }
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        [Serializable] public class UnityEventString : UnityEvent<string> { }

        [SerializeField] private LocalizedString m_StringReference = new LocalizedString();
        [SerializeField] private UnityEventString m_UpdateString = new UnityEventString();

        public UnityEventString OnUpdateString { get => m_UpdateString; set => m_UpdateString = value; }

        public LocalizedString StringReference
        {
            get => m_StringReference;
            set
            {
                if (isActiveAndEnabled && m_StringReference != null) m_StringReference.StringChanged -= UpdateString;
                m_StringReference = value;
                if (isActiveAndEnabled && m_StringReference != null) m_StringReference.StringChanged += UpdateString;
            }
        }

        public void RefreshString()
        {
            if (m_StringReference != null) UpdateString(m_StringReference.GetLocalizedString());
        }

        protected virtual void UpdateString(string value) => m_UpdateString.Invoke(value);

        protected virtual void OnEnable()
        {
            if (m_StringReference != null) m_StringReference.StringChanged += UpdateString;
        }

        protected virtual void OnDisable()
        {
            if (m_StringReference != null) m_StringReference.StringChanged -= UpdateString;
        }
    }
}

namespace UnityEngine.Localization.Metadata
{
    internal interface IMetadata { }
}
