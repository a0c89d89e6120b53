/*
 * Holds an inspector-serialized default shifter profile with its device identifier and GUID text.
 * Reading ProfileXML writes the identifier's class and manufacturer and the parsed GUID onto the
 * stored profile before returning it.
 */
using System;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.Devices.Shifter;
using Race_Hub_Scripts.MelteNo.XML.Shifter;
using UnityEngine;

[System.Serializable]
public class ShifterDefaultProfileXmlContainer
{
    [SerializeField]
    private RenroTorDeviceIdentifier identifier;
    [SerializeField]
    public string guidStr;
    [SerializeField]
    private RenroTorShifterProfileXML profileXML;
    public RenroTorShifterProfileXML ProfileXML 
    {
        get
        {
            // Each read rewrites these three fields on the stored profile, so any values set on
            // them elsewhere are replaced by the identifier's and guidStr's.
            profileXML.DeviceClass = identifier.DeviceClass;
            profileXML.DeviceManufacturer = identifier.DeviceManufacturer;
            profileXML.guid = this.Guid;
            return profileXML;
        }
    }
    public RenroTorDeviceIdentifier Identifier => identifier;
    public Guid Guid => Guid.Parse(this.guidStr);
    public string GetDefaultFileName(RenroTorShifter shifter)
    {
        return "Base "+shifter.GetDeviceName()+" Profile.xml";
    }
}
