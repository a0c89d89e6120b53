/*
 * The same grouping of device ids, gamepad collection numbers and name as
 * DeviceIdAndGamepadCollections, but keyed by HidPidVidHolder ids. Here Copy delegates the whole
 * clone to DeepCopier.
 */
using System.Collections.Generic;

namespace Race_Hub_Scripts.MelteNo.Manager
{
    public record WinDeviceIdAndGamepadCollections
    {
        public WinDeviceIdAndGamepadCollections(DataObjects.HidPidVidHolder[] deviceIds, List<int> gamepadCollectionNumbers, string deviceName)
        {
            this.deviceIds = deviceIds;
            this.gamepadCollectionNumbers = gamepadCollectionNumbers;
            this.deviceName = deviceName;
        }
        
        /// <summary>
        /// This single-id constructor leaves deviceName null.
        /// </summary>
        public WinDeviceIdAndGamepadCollections(DataObjects.HidPidVidHolder deviceId, List<int> gamepadCollectionNumbers)
        {
            this.deviceIds = new DataObjects.HidPidVidHolder[]{ deviceId };
            this.gamepadCollectionNumbers = gamepadCollectionNumbers;
        }
        
        public WinDeviceIdAndGamepadCollections Copy()
        {
            return DeepCopy.DeepCopier.Copy(this);
        } 
        
        public readonly DataObjects.HidPidVidHolder[] deviceIds;
        public readonly List<int> gamepadCollectionNumbers;
        public readonly string deviceName;
    }    
}
