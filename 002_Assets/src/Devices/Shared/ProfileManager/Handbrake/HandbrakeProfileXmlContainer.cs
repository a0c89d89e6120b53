/*
 * Pairs a handbrake profile with its file path. Both are fixed in the constructor and read-only
 * afterwards. The fields lack SerializeField, so Unity serialization skips them despite the
 * Serializable attribute.
 */
using UnityEngine;

using Race_Hub_Scripts.MelteNo.XML.Handbrake;


[System.Serializable]
public class HandbrakeProfileXmlContainer
{
    private RenroTorHandbrakeProfileXML _profileXML;
    private string _profilePath;
    public RenroTorHandbrakeProfileXML ProfileXML => _profileXML;
    public string ProfilePath => _profilePath;
    public HandbrakeProfileXmlContainer(RenroTorHandbrakeProfileXML profileXML, string profilePath)
    {
        _profileXML = profileXML;
        _profilePath = profilePath;
    }
}
