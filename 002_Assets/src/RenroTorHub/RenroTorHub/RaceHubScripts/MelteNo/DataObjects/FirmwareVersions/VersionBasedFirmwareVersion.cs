/*
 * Represents a firmware version as a System.Version, built from an online string, from device
 * response structures or from unsigned numbers whose build field carries a debug flag in its top
 * bit. CompareAndSetUpdateState ranks this version against a reference and stores the resulting
 * UpdateState. Equals and the CompareTo overloads support equality tests and sorting. Bad
 * comparison input is logged through ErrorInformer and gives Unknown, and a failed parse gives
 * null.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SoftwareUpdate;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;

namespace Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions
{
    public class VersionBasedFirmwareVersion : IFirmwareVersion, IEquatable<IFirmwareVersion>, IComparable<IFirmwareVersion>, IComparable<VersionBasedFirmwareVersion>
    {
        public string FirmwareString { get; }
        public string PresentableString => GetPresentableStringFromVersion();
        public UpdateState UpdateState { get; private set; } = UpdateState.Unknown;
        public bool Updateable { get; set; }
        public bool IsDebugVersion { get; set; }

        public Version Version { get; private set; }

        public VersionBasedFirmwareVersion()
        {
        }
        
        /// <summary>
        /// Takes the debug flag from bit 31 of Build and keeps the Version value exactly as given.
        /// </summary>
        public VersionBasedFirmwareVersion(Version version)
        {
            Version = version;
            IsDebugVersion = Convert.ToBoolean((version.Build >> 31) & 1);
        }

        public VersionBasedFirmwareVersion(string firmwareString)
        {
            FirmwareString = firmwareString;
        }

        /// <summary>
        /// Bit 31 of build marks a debug firmware and is cleared before use, so 0x80000005 gives
        /// IsDebugVersion true and build 5. Major and minor are cast to int and made positive, so
        /// 0xFFFFFFFF becomes -1 and then 1; 0x80000000 casts to int.MinValue, for which Math.Abs
        /// throws OverflowException.
        /// </summary>
        public VersionBasedFirmwareVersion(uint major = 0, uint minor = 0, uint build = 0)
        {
            IsDebugVersion = Convert.ToBoolean((build >> 31) & 1u);
            if (IsDebugVersion)
            {
                build &= 0x7fffffff;
            }
            
            Version = new Version(Math.Abs((int)major), Math.Abs((int)minor), Math.Abs((int)build));
        }

        /// <summary>
        /// Requires an exact type match, then delegates to the Version overload with the
        /// reference's Version.
        /// </summary>
        public UpdateState CompareAndSetUpdateState(IFirmwareVersion other)
        {
            if (other.GetType() != typeof(VersionBasedFirmwareVersion))
            {
                ErrorInformer.AddMessageWithTrace(
                    "Incorrect Firmware version object type for comparison", 
                    Environment.StackTrace);
                return UpdateState.Unknown;
            }

            var otherVersion = (VersionBasedFirmwareVersion) other;
            return CompareAndSetUpdateState(otherVersion.Version);
        }

        /// <summary>
        /// Earlier than the reference gives OutDated, equal gives Official and later gives Beta,
        /// stored and returned. A null reference is logged and returns Unknown without changing the
        /// stored state.
        /// </summary>
        public UpdateState CompareAndSetUpdateState(Version other)
        {
            if (other == null)
            {
                ErrorInformer.AddMessageWithTrace(
                    "Version was null",
                    Environment.StackTrace);
                return UpdateState.Unknown;
            }
            
            var comparison = Version.CompareTo(other);
            if (comparison < 0)
            {
                UpdateState = UpdateState.OutDated;
                return UpdateState.OutDated;
            }

            if (comparison == 0)
            {
                UpdateState = UpdateState.Official;
                return UpdateState.Official;
            }

            UpdateState = UpdateState.Beta;
            return UpdateState.Beta;
        }

        public void SetUpdateState(UpdateState newState)
        {
            UpdateState = newState;
        }
        
        private string GetPresentableStringFromVersion()
        {
            // Version prints only its defined components, so "1.2" shows as "1.2".
            return Version.ToString();
        }

        /// <summary>
        /// Version.TryParse accepts two to four dot-separated numbers; anything else returns null.
        /// The raw string becomes FirmwareString, and IsDebugVersion stays false.
        /// </summary>
        public static VersionBasedFirmwareVersion FromOnlineString(string str)
        {
            if (str == null)
            {
                return null;
            }

            if (!Version.TryParse(str, out var resultVersion))
            {
                return null;
            }
            
            return new VersionBasedFirmwareVersion(str)
            {
                Version = resultVersion
            };
        }
        
        /// <summary>
        /// Uses the parameterless constructor, so the debug bit is not examined, IsDebugVersion
        /// stays false and FirmwareString is null.
        /// </summary>
        public static VersionBasedFirmwareVersion FromFirmwareVersionStruct(USB_FIRMWARE_VERSION_RESP dataStruct)
        {
            var version = new Version(
                dataStruct.Version.MAJOR,
                dataStruct.Version.MINOR,
                dataStruct.Version.BUILD);

            return new VersionBasedFirmwareVersion
            {
                Version = version
            };
        }
        
        /// <summary>
        /// Goes through the unsigned constructor, so bit 31 of BUILD sets IsDebugVersion and is
        /// stripped from the build number.
        /// </summary>
        public static VersionBasedFirmwareVersion FromFirmwareVersionStruct(FW_VERSION_STRUCT_UINT dataStruct)
        {
            return new VersionBasedFirmwareVersion(dataStruct.MAJOR, dataStruct.MINOR, dataStruct.BUILD);
        }
        
        #region Equality and Sorting
        public bool Equals(IFirmwareVersion other)
        {
            if (other == null || other.GetType() != GetType())
            {
                return false;
            }

            var otherVersion = (VersionBasedFirmwareVersion) other;
            return 
                Version.Major == otherVersion.Version.Major && 
                Version.Minor == otherVersion.Version.Minor && 
                Version.Build == otherVersion.Version.Build &&
                Version.Revision == otherVersion.Version.Revision;
        }
        
        /// <summary>
        /// Orders by Version, where undefined parts sort below zero, then by ordinal
        /// FirmwareString, then non-debug before debug; a null other sorts this instance after it.
        /// </summary>
        public int CompareTo(VersionBasedFirmwareVersion other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }

            if (ReferenceEquals(null, other))
            {
                return 1;
            }
            
            var versionComparison = Comparer<Version>.Default.Compare(Version, other.Version);
            if (versionComparison != default)
            {
                return versionComparison;
            }
            
            var versionStringComparison = string.Compare(FirmwareString, other.FirmwareString, StringComparison.Ordinal);
            if (versionStringComparison != default)
            {
                return versionStringComparison;
            }
            
            var debugVersionComparison = IsDebugVersion.CompareTo(other.IsDebugVersion);
            if (debugVersionComparison != default)
            {
                return debugVersionComparison;
            }
            
            return Comparer<Version>.Default.Compare(Version, other.Version);
        }

        /// <summary>
        /// A null or differently typed argument fails the pattern match and throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(IFirmwareVersion other)
        {
            if (other is VersionBasedFirmwareVersion otherDate)
            {
                return CompareTo(otherDate);
            }

            throw new ArgumentException("Object must be of type VersionBasedFirmwareVersion");
        }
        #endregion
    }
}
