using System.Collections.Generic;
using UnityEngine;

namespace Mediators
{
    /// <summary>
    /// One source device and the targets it may switch to. The list may include the source itself,
    /// which the dropdown shows as the no-upgrade option.
    /// </summary>
    [System.Serializable]
    ///<summary>
    /// This class contains device class information for available mode upgrades
    /// Drag the desired device class into the upgrades list 
    ///</summary>
    public class DeviceUpgradeRestriction<T>
    {
        /// This is the original hardware this device is expected to be.
        [SerializeField]
        private T deviceEnum;

        /// This is the list of device classes this enum can be upgraded to.
        [SerializeField]
        private List<T> upgradableTo;

        /// <summary>
        /// Getter for the valid upgrades of this device
        /// </summary>
        public List<T> GetValidUpgrades()
        {
            // This returns the serialized list itself, so changes made by a caller alter this
            // restriction.
            return upgradableTo;
        }

        /// <summary>
        /// Checks whether the given device type is the one this restriction controls
        /// </summary>
        public bool IsDeviceEnum(T deviceEnumToCompare)
        {
            // Equals is called on the argument, so a null reference-type argument throws.
            return(deviceEnumToCompare.Equals(deviceEnum));
        }
    }
}
