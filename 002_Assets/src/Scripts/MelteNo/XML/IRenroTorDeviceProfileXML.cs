/*
 * A device profile kept as XML: default file name, profile type, guid, saved versions and a check
 * of its values.
 */
using System;

namespace Race_Hub_Scripts.MelteNo.XML
{
    public interface IRenroTorDeviceProfileXML
    {
        string DefaultFileName { get; }
        Type ProfileType { get; }
        Guid guid { get; set; }
        string RaceHubVersion { get; set; }
        string FirmwareVersion { get; set; }
        bool ValidateValues(string path = null);
    }
}
