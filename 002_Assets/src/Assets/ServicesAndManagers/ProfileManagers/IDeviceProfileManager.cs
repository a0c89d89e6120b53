/*
 * Common surface of the handbrake and pedal profile managers, so callers can add, look up, list
 * and save profiles by GUID without knowing the device type.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.MelteNo.XML;

namespace ServicesAndManagers.ProfileManagers
{
    public interface IDeviceProfileManager
    {
        bool AutoImport { get; }
        bool AutoImportComplete { get; }
        public bool DestroyOnAwake { get; set; }
        void AddProfile(IRenroTorDeviceProfileXML profile, string path, bool triggerEvent = true);
        IRenroTorDeviceProfileXML GetProfileGeneric(Guid guid);
        IEnumerable<IRenroTorDeviceProfileXML> GetAllProfilesGeneric();
        void SaveProfile(Guid profileId);
    }
}
