/*
 * Holds an inspector-serialized default handbrake profile with the identifier and GUID text of its
 * device. Reading ProfileXML writes the identifier's class and manufacturer and the parsed GUID
 * onto the stored profile before returning it.
 */
using System;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.XML.Handbrake;
using UnityEngine;

[System.Serializable]
public class HandbrakeDefaultProfileXmlContainer
{
    [SerializeField]
    private RenroTorPedalIdentifier identifier;
    [SerializeField]
    public string guidStr;
    [SerializeField]
    private RenroTorHandbrakeProfileXML profileXML;
    public RenroTorHandbrakeProfileXML ProfileXML 
    {
        get
        {
            profileXML.DeviceClass = identifier.DeviceClass;
            profileXML.DeviceManufacturer = identifier.DeviceManufacturer;
            profileXML.guid = this.Guid;
            return profileXML;
        }
    }
    public RenroTorPedalIdentifier Identifier => identifier;
    /// <summary>
    /// Parsed again on every read. Text that is not a valid GUID makes Guid.Parse throw, and the
    /// ProfileXML getter throws with it.
    /// </summary>
    public Guid Guid => Guid.Parse(this.guidStr);
    public string GetDefaultFileName(RenroTorHandbrake handbrake)
    {
        return "Base "+handbrake.GetDeviceName()+" Profile.xml";
    }
}
