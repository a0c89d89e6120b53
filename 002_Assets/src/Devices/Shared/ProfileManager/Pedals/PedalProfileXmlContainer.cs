/*
 * Pairs a pedal profile with its file path, both set once in the constructor. Unity serialization
 * skips these private fields because they lack SerializeField.
 */
using UnityEngine;

using Race_Hub_Scripts.MelteNo.XML.Pedals;

[System.Serializable]
public class PedalProfileXmlContainer
{
    private RenroTorPedalProfileXML _profileXML;
    private string _profilePath;
    public RenroTorPedalProfileXML ProfileXML => _profileXML;
    public string ProfilePath => _profilePath;
    public PedalProfileXmlContainer(RenroTorPedalProfileXML profileXML, string profilePath)
    {
        _profileXML = profileXML;
        _profilePath = profilePath;
    }
}
