/*
 * Pairs a device profile with the file path it is exported back to; both are set once in the
 * constructor and only read afterwards, and the profile managers store one per GUID.
 */
using System;
using Race_Hub_Scripts.MelteNo.XML;
using UnityEngine;

namespace ServicesAndManagers.ProfileManagers
{
    [Serializable]
    public class DeviceProfileXmlContainer<T> where T : IRenroTorDeviceProfileXML
    {
        private T _profileXML;
        private string _profilePath;
        public T ProfileXML { get { return _profileXML; } }
        
        public string ProfilePath { get { return _profilePath; } }

        public DeviceProfileXmlContainer(T profileXML, string profilePath)
        {
            this._profileXML = profileXML;
            this._profilePath = profilePath;
        }
    }
}
