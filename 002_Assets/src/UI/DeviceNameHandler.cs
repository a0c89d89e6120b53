/*
 * Maps pedal hardware ids and wheelbase types to display names entered in two inspector lists on a
 * scene singleton. The static lookups read those lists through Instance, scan them in order and
 * return the first matching entry's name, or null when nothing matches. GetDeviceName picks one of
 * the lookups from a SimDeviceType and casts its generic argument to that lookup's key type.
 */
using UnityEngine;
using ServicesAndManagers;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.DataObjects;

namespace UI
{
    public class DeviceNameHandler : SingletonMonoBehaviour<DeviceNameHandler>
    {
        [SerializeField] private System.Collections.Generic.List<HumanFriendlyPedalName> pedalNames;
        [SerializeField] private System.Collections.Generic.List<HumanFriendlyWheelbaseName> wheelbaseNames;
        
        public static string GetPedalName(RenroTorPedal pedal)
        {
            // Hard cast: throws InvalidCastException if the pedal's identifier is not a
            // RenroTorPedalIdentifier.
            RenroTorPedalIdentifier renroTorPedalIdentifier = (RenroTorPedalIdentifier)pedal.GetDeviceIdentifier();
            
            return GetPedalName(renroTorPedalIdentifier.PedalHardwareId);
        }

        public static string GetPedalName(RenroTorPedalHardwareId hardwareId)
        {
            // Linear scan in list order, so with duplicate ids the earliest entry wins.
            foreach (HumanFriendlyPedalName humanFriendlyPedalName in Instance.pedalNames)
            {
                if (humanFriendlyPedalName.IsDevice(hardwareId))
                {
                    return humanFriendlyPedalName.GetName();
                }
            }

            return null;
        }
        
        public static string GetWheelbaseName(WheelbaseHardwareType wheelbaseType)
        {
            foreach (HumanFriendlyWheelbaseName humanFriendlyWheelbaseName in Instance.wheelbaseNames)
            {
                if (humanFriendlyWheelbaseName.IsDevice(wheelbaseType))
                {
                    return humanFriendlyWheelbaseName.GetName();
                }
            }

            return null;
        }

        /// <summary>
        /// Returns exactly what GetPedalName returns for the same id.
        /// </summary>
        public static string GetPedalClassName(RenroTorPedalHardwareId hardwareId)
        {
            return GetPedalName(hardwareId);
        }
        
        public static string GetDeviceName<T>(SimDeviceType deviceType, T upgradeEnum)
        {
            if (deviceType == SimDeviceType.Wheelbase)
            {
                // The cast goes through object and unboxes, so a value whose boxed type does not
                // unbox to WheelbaseHardwareType throws InvalidCastException.
                return GetWheelbaseName((WheelbaseHardwareType)(object) upgradeEnum);
            }
            if (deviceType == SimDeviceType.Pedal)
            {
                return GetPedalName((RenroTorPedalHardwareId)(object) upgradeEnum);
            }
            
            // Device types other than wheelbase and pedal give an empty string, unlike the null
            // the lookups return for an unknown id.
            return "";
        }
    }
    
    /// <summary>
    /// One inspector row: IsDevice matches on Equals against the stored id, and GetName hands back
    /// the paired text.
    /// </summary>
    [System.Serializable]
    public class HumanFriendlyPedalName
    {
        [SerializeField] private RenroTorPedalHardwareId hardwareId;
        [SerializeField] private string name;

        public bool IsDevice(RenroTorPedalHardwareId hardwareIdToCheck)
        {
            return hardwareId.Equals(hardwareIdToCheck);
        }

        public string GetName()
        {
            return name;
        }
    }
    
    /// <summary>
    /// Wheelbase counterpart of the pedal row, matching by Equals on the stored enum value.
    /// </summary>
    [System.Serializable]
    public class HumanFriendlyWheelbaseName
    {
        [UnityEngine.Serialization.FormerlySerializedAs("wheelbaseType")] [SerializeField] private WheelbaseHardwareType wheelbaseType;
        [SerializeField] private string name;

        public bool IsDevice(WheelbaseHardwareType wheelbaseTypeToCheck)
        {
            return wheelbaseType.Equals(wheelbaseTypeToCheck);
        }

        public string GetName()
        {
            return name;
        }
    }
}
