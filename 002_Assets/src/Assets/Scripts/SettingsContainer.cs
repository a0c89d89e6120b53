/*
 * Serializable snapshot of the app's settings. It holds a version string and one list of key/value
 * pairs for each value type, each keyed by its own settings enum.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

[Serializable]
public class SettingsContainer
{
    public string RaceHubVersion;
    /// <summary>
    /// Every list starts empty on construction. Nothing here stops the same key from appearing
    /// twice in one list.
    /// </summary>
    public List<SerializableKeyValuePair<RaceHubSettingsBool, bool>> BoolSettings = new List<SerializableKeyValuePair<RaceHubSettingsBool, bool>>();
    /// <summary>
    /// Enum settings are stored as plain int, so the enum type of each value is not recorded.
    /// </summary>
    public List<SerializableKeyValuePair<RaceHubSettingsEnum, int>> EnumSettings = new List<SerializableKeyValuePair<RaceHubSettingsEnum, int>>();
    public List<SerializableKeyValuePair<RaceHubSettingsFloat, float>> FloatSettings = new List<SerializableKeyValuePair<RaceHubSettingsFloat, float>>();
    public List<SerializableKeyValuePair<RaceHubSettingsInt, int>> IntSettings = new List<SerializableKeyValuePair<RaceHubSettingsInt, int>>();
    public List<SerializableKeyValuePair<RaceHubSettingsString, string>> StringSettings = new List<SerializableKeyValuePair<RaceHubSettingsString, string>>();
    public List<SerializableKeyValuePair<RaceHubSettingsVector4, Vector4>> VectorSettings = new List<SerializableKeyValuePair<RaceHubSettingsVector4, Vector4>>();
}
