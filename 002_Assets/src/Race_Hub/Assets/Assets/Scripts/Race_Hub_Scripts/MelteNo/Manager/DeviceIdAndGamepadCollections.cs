/*
 * Groups the ids one device answers to with the gamepad collection numbers it exposes and an
 * optional display name. The fields are readonly, but the array and list can still be changed.
 * Copy rebuilds both containers so that edits to the copy's list or array slots leave the source
 * untouched.
 */
using System.Collections.Generic;

namespace Race_Hub_Scripts.MelteNo.Manager
{
    public record DeviceIdAndGamepadCollections
    {
        public DeviceIdAndGamepadCollections(DataObjects.PidVidHolder[] deviceIds, List<int> gamepadCollectionNumbers, string deviceName)
        {
            this.deviceIds = deviceIds;
            this.gamepadCollectionNumbers = gamepadCollectionNumbers;
            this.deviceName = deviceName;
        }
        
        /// <summary>
        /// This single-id constructor never assigns deviceName, so it stays null.
        /// </summary>
        public DeviceIdAndGamepadCollections(DataObjects.PidVidHolder deviceId, List<int> gamepadCollectionNumbers)
        {
            this.deviceIds = new DataObjects.PidVidHolder[]{ deviceId };
            this.gamepadCollectionNumbers = gamepadCollectionNumbers;
        }

        /// <summary>
        /// Both deviceIds and gamepadCollectionNumbers must be non-null here, or AddRange or the
        /// Length read throws. Each id element is assigned as it is rather than passed through
        /// DeepCopier, and deviceName is passed along unchanged.
        /// </summary>
        public DeviceIdAndGamepadCollections Copy()
        {
            List<int> gamepadCollectionsNumbers = new List<int>();
            gamepadCollectionsNumbers.AddRange(gamepadCollectionNumbers);
            DataObjects.PidVidHolder[] ids = new DataObjects.PidVidHolder[deviceIds.Length];
            for (int i = 0; i < deviceIds.Length; i++)
            {
                DataObjects.PidVidHolder id = deviceIds[i];
                ids[i] = id;
            }
            return new DeviceIdAndGamepadCollections(ids, gamepadCollectionsNumbers, deviceName);
        } 
        
        public readonly DataObjects.PidVidHolder[] deviceIds;
        public readonly List<int> gamepadCollectionNumbers;
        public readonly string deviceName;
    }    
}
