/*
 * Pairs a shifter profile with its file path, both set once in the constructor. The private fields
 * lack SerializeField, so Unity serialization skips them.
 */
using UnityEngine;

using Race_Hub_Scripts.MelteNo.XML.Shifter;


[System.Serializable]
public class ShifterProfileXmlContainer
{
    private RenroTorShifterProfileXML _profileXML;
    private string _profilePath;
    public RenroTorShifterProfileXML ProfileXML => _profileXML;
    public string ProfilePath => _profilePath;
    public ShifterProfileXmlContainer(RenroTorShifterProfileXML profileXML, string profilePath)
    {
        _profileXML = profileXML;
        _profilePath = profilePath;
    }
}
