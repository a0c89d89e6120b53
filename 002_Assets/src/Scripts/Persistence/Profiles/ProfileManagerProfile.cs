/*
 * Generic profile that carries an id, a name, three typed lists of settings keyed by enum member
 * names, and a list-of-T plus single-K payload, all serialized through JsonUtility. Setters scan
 * the matching list and update the first entry with that name or append a new one. Getters scan
 * the same way, and on a miss they log through ErrorInformer and return a fallback instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

[System.Serializable]
public class ProfileManagerProfile<T, K> where T : class where K : class
{
    [SerializeField]
    public string id;
    [SerializeField]
    public string name = "Default";
    /// <summary>
    /// Keys are enum names from ToString, and lookups are linear scans. The AddOrUpdate methods
    /// never append a second entry for a name already present.
    /// </summary>
    [SerializeField]
    public List<SerializableKeyValuePair<string, bool>> boolKeys = new List<SerializableKeyValuePair<string, bool>>();
    [SerializeField]
    public List<SerializableKeyValuePair<string, int>> intKeys = new List<SerializableKeyValuePair<string, int>>();
    [SerializeField]
    public List<SerializableKeyValuePair<string, string>> stringKeys = new List<SerializableKeyValuePair<string, string>>();
    [SerializeField]
    private List<T> _profileSerializables;
    [SerializeField]
    private K _profileSerializablesSingle;

    /// <summary>
    /// Every constructed profile starts with a new random GUID string as its id.
    /// </summary>
    public ProfileManagerProfile()
    {
        this.id = Guid.NewGuid().ToString();
    }

    public string ToJson()
    {
        return JsonUtility.ToJson(this, true);
    }
    /// <summary>
    /// Stores the caller's list reference, so later changes to that list show up in the profile and
    /// in its JSON.
    /// </summary>
    public void ReplaceSerializables(List<T> newSerializables)
    {
        _profileSerializables = newSerializables;
    }

    public void ReplaceSerializablesSingle(K newSerializablesSingle)
    {
        _profileSerializablesSingle = newSerializablesSingle;
    }
    public List<T> GetSerializables()
    {
        return _profileSerializables;
    }

    public K GetSerializablesSingle()
    {
        return _profileSerializablesSingle;
    }

    /// <summary>
    /// Names are compared, not numeric values. Storing A.Foo and then reading B.Foo of another enum
    /// type returns the state stored for A.Foo.
    /// </summary>
    public void AddOrUpdateBoolKey<KEnum>(KEnum identifier, bool state) where KEnum : Enum
    {
        string enumString = identifier.ToString();
        foreach (var boolKeyPair in boolKeys)
        {
            if (boolKeyPair.Key != enumString) continue;
            // Assigning through the foreach variable compiles only if SerializableKeyValuePair is
            // a reference type, so the entry inside the list is changed.
            boolKeyPair.Value = state;
            return;
        }

        boolKeys.Add(new SerializableKeyValuePair<string, bool>()
        {
            Key = identifier.ToString(),
            Value = state
        });
    }
    /// <summary>
    /// A missing key is logged and defaultValue is returned. A stored false and a missing key with
    /// the default false look the same to the caller.
    /// </summary>
    public bool GetBoolKey<KEnum>(KEnum identifier, bool defaultValue = false) where KEnum : Enum
    {
        string enumString = identifier.ToString();
        foreach (var boolKeyPair in boolKeys)
        {
            if(boolKeyPair.Key == enumString) return boolKeyPair.Value;
        }

        ErrorInformer.AddErrorWithTrace($"no valid enum key for {identifier} in {nameof(GetBoolKey)}");
        return defaultValue;
    }

    public void AddOrUpdateIntKey<KEnum>(KEnum identifier, int value) where KEnum : Enum
    {
        string enumString = identifier.ToString();
        foreach (var intKeyPair in intKeys)
        {
            if (intKeyPair.Key != enumString) continue;
            intKeyPair.Value = value;
            return;
        }

        intKeys.Add(new SerializableKeyValuePair<string, int>()
        {
            Key = identifier.ToString(),
            Value = value
        });
    }

    /// <summary>
    /// No success flag is returned. Unless the caller passes its own default, Int32.MinValue marks
    /// a missing key, for example a profile saved before the key existed.
    /// </summary>
    public int TryGetIntKey<KEnum>(KEnum identifier, int defaultValue = Int32.MinValue) where KEnum : Enum
    {
        string enumString = identifier.ToString();
        foreach (var intKeyPair in intKeys)
        {
            if (intKeyPair.Key == enumString) return intKeyPair.Value;
        }

        ErrorInformer.AddErrorWithTrace($"no valid enum key for {identifier} in {nameof(TryGetIntKey)}");
        return defaultValue;
    }

    public void AddOrUpdateStringKey<KEnum>(KEnum identifier, string value) where KEnum : Enum
    {
        string enumString = identifier.ToString();
        foreach (var stringKeyPair in stringKeys)
        {
            if (stringKeyPair.Key != enumString) continue;
            stringKeyPair.Value = value;
            return;
        }

        stringKeys.Add(new SerializableKeyValuePair<string, string>()
        {
            Key = identifier.ToString(),
            Value = value
        });
    }

    /// <summary>
    /// After logging, a missing key yields string.Empty. An entry stored with a null value comes
    /// back as null.
    /// </summary>
    public string TryGetStringKey<KEnum>(KEnum identifier) where KEnum : Enum
    {
        string enumString = identifier.ToString();
        foreach (var stringKeyPair in stringKeys)
        {
            if (stringKeyPair.Key == enumString) return stringKeyPair.Value;
        }

        ErrorInformer.AddErrorWithTrace($"no valid enum key for {identifier} in {nameof(TryGetStringKey)}");
        return string.Empty;
    }
}
