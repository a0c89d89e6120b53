/*
 * Holds an inspector-serialized default pedal profile with the identifier and GUID text of its
 * device. Reading ProfileXML writes the identifier's class and manufacturer and the parsed GUID
 * onto the stored profile before returning it.
 */
using System;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.XML.Pedals;

using UnityEngine;

[System.Serializable]
public class PedalDefaultProfileXmlContainer
{
    [SerializeField]
    private RenroTorPedalIdentifier identifier;
    [SerializeField]
    public string guidStr;
    [SerializeField]
    private RenroTorPedalProfileXML profileXML;
    public RenroTorPedalProfileXML ProfileXML 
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
    public Guid Guid => Guid.Parse(this.guidStr);
    /// <summary>
    /// A device name N yields the file name "Base N Profile.xml", whatever the parameter is called.
    /// </summary>
    public string GetDefaultFileName(RenroTorPedal steeringWheel)
    {
        return "Base "+steeringWheel.GetDeviceName()+" Profile.xml";
    }
}
