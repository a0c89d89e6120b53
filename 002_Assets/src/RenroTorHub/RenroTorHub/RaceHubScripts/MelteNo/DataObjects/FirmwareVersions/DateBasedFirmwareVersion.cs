/*
 * Represents a firmware version identified by a build timestamp, taken either from a
 * fixed-position timestamp string reported by a device or from a date string read online. The
 * factory methods fill Date. CompareAndSetUpdateState then ranks that date against a reference
 * version and stores the result. Equals and the CompareTo overloads support equality tests and
 * sorting. Problems are logged through ErrorInformer rather than thrown, except in CompareTo with
 * a version of another type.
 */
using System;
using System.Globalization;
using System.Linq;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SoftwareUpdate;

namespace Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions
{
    public class DateBasedFirmwareVersion : IFirmwareVersion, IEquatable<IFirmwareVersion>, IComparable<IFirmwareVersion>, IComparable<DateBasedFirmwareVersion>
    {
        public string FirmwareString { get; }
        public string PresentableString => GetPresentableStringFromDate();
        public UpdateState UpdateState { get; private set; } = UpdateState.Unknown;
        public bool Updateable { get; set; }
        public bool IsDebugVersion { get; set; }

        public DateTime Date { get; private set; }

        /// <summary>
        /// Earlier than the reference date gives OutDated, equal gives Official and later gives
        /// Beta; the result is stored in UpdateState and returned. The type check needs an exact
        /// match, so any other type, subclasses included, leaves UpdateState unchanged and returns
        /// Unknown.
        /// </summary>
        public UpdateState CompareAndSetUpdateState(IFirmwareVersion other)
        {
            if (other.GetType() != typeof(DateBasedFirmwareVersion))
            {
                ErrorInformer.AddMessageWithTrace(
                    "Incorrect Firmware version object type for comparison", 
                    Environment.StackTrace);
                return UpdateState.Unknown;
            }

            var otherVersion = (DateBasedFirmwareVersion) other;

            var comparison = Date.CompareTo(otherVersion.Date);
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
        
        public DateBasedFirmwareVersion()
        {
            
        }

        public DateBasedFirmwareVersion(string firmwareString)
        {
            FirmwareString = firmwareString;
        }

        public DateBasedFirmwareVersion(DateTime date)
        {
            Date = date;
        }

        /// <summary>
        /// Reads fixed character positions as UTC: month abbreviation at 0 to 2, day at 4 and 5,
        /// year at 7 to 10, hour at 11 and 12, minute at 14 and 15, second at 17 and 18.
        /// </summary>
        public static DateBasedFirmwareVersion FromSTMDateTimeMacro(string firmwareString)
        {
            if (firmwareString == null)
            {
                return null;
            }

            var version = new DateBasedFirmwareVersion(firmwareString);

            // A short string, a non-numeric field or an unknown month throws here. The exception
            // is logged and the version is still returned, with its raw string kept and Date left
            // at DateTime.MinValue; FromOnlineFile instead returns null on failure.
            try
            {
                version.Date = new DateTime(
                    Convert.ToInt32(firmwareString.Substring(7, 4)), 
                    GetMonthIntFromSTMMacroString(firmwareString), 
                    Convert.ToInt32(firmwareString.Substring(4, 2)), 
                    Convert.ToInt32(firmwareString.Substring(11, 2)),
                    Convert.ToInt32(firmwareString.Substring(14, 2)),
                    Convert.ToInt32(firmwareString.Substring(17, 2)), 
                    DateTimeKind.Utc);
            }
            catch (Exception e)
            {
                ErrorInformer.AddException(e);
            }

            return version;
        }

        public static DateBasedFirmwareVersion FromOnlineFile(string fileString)
        {
            if (fileString == null)
            {
                return null;
            }

            var version = new DateBasedFirmwareVersion(fileString);
            
            try
            {
                // Invariant culture keeps the parse independent of the user's locale.
                version.Date = DateTime.Parse(fileString, DateTimeFormatInfo.InvariantInfo);
            }
            catch (Exception e)
            {
                ErrorInformer.AddErrorMessage("Error during parsing of online firmware date string: " + fileString);
                ErrorInformer.AddErrorMessage(e.Message);
                return null;
            }
            
            return version;
        }
        
        private string GetPresentableStringFromDate()
        {
            // No format provider is given, so the month abbreviation follows the current culture.
            return Date.ToString("MMM dd yyyy HH:mm:ss");
        }

        public void SetUpdateState(UpdateState newState)
        {
            UpdateState = newState;
        }

        /// <summary>
        /// Matches the first three characters case-insensitively against the invariant month
        /// abbreviations and adds one, so a string starting with "sep" gives 9. An unrecognised
        /// prefix gives 0, which makes the DateTime constructor throw.
        /// </summary>
        public static int GetMonthIntFromSTMMacroString(string firmwareString)
        {
            return Array.IndexOf(CultureInfo.InvariantCulture.DateTimeFormat.AbbreviatedMonthNames
                    .Select(str => str.ToLower()).ToArray(), 
                firmwareString.Substring(0, 3).ToLower()) + 1;
        }

        #region Equality and Sorting
        /// <summary>
        /// Only Date is compared, so versions with equal dates but different debug flags or raw
        /// strings are equal here while CompareTo still orders them.
        /// </summary>
        public bool Equals(IFirmwareVersion other)
        {
            if (other == null || other.GetType() != GetType())
            {
                return false;
            }

            return Date.Equals(((DateBasedFirmwareVersion) other).Date);
        }

        /// <summary>
        /// Orders by Date, then non-debug before debug, then by ordinal raw string; a null other
        /// sorts this instance after it.
        /// </summary>
        public int CompareTo(DateBasedFirmwareVersion other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }

            if (ReferenceEquals(null, other))
            {
                return 1;
            }
            
            var dateComparison = Date.CompareTo(other.Date);
            if (dateComparison != default)
            {
                return dateComparison;
            }
            
            var debugVersionComparison = IsDebugVersion.CompareTo(other.IsDebugVersion);
            if (debugVersionComparison != default)
            {
                return debugVersionComparison;
            }
            
            return string.Compare(FirmwareString, other.FirmwareString, StringComparison.Ordinal);
        }

        /// <summary>
        /// A null or differently typed argument fails the pattern match and throws
        /// ArgumentException.
        /// </summary>
        public int CompareTo(IFirmwareVersion other)
        {
            if (other is DateBasedFirmwareVersion otherDate)
            {
                return CompareTo(otherDate);
            }

            throw new ArgumentException("Object must be of type DateBasedFirmwareVersion");
        }

        #endregion
        
    }
}
