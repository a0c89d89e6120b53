/*
 * Enum helpers for converting enum values to numbers, finding an enum type by name, parsing
 * strings, joining enum names into one string, and mapping a pedal calibration mode to the
 * matching pedal feature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.MelteNo.DataObjects.Pedals;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;

namespace Race_Hub_Scripts.Utils
{
    public static class EnumUtil
    {
        /// <summary>
        /// Convert enum to byte.
        /// </summary>
        /// <typeparam name="T">Enum type.</typeparam>
        /// <param name="value">Value to convert.</param>
        public static byte EnumToByte<T>(T value) where T : Enum
        {
            // Unboxing to byte works only when the enum's underlying type is byte; for any other
            // type it throws InvalidCastException.
            return (byte)(object) value;
        }
        
        /// <summary>
        /// Convert enum to int.
        /// </summary>
        /// <typeparam name="T">Enum type.</typeparam>
        /// <param name="value">Value to convert.</param>
        public static int EnumToInt<T>(this T value) where T : Enum
        {
            // Byte-backed enums are unboxed as byte and then widened. Any other underlying type is
            // unboxed as int, which throws unless that type is exactly int.
            if (Enum.GetUnderlyingType(typeof(T)) == typeof(byte))
            {
                return (byte)(object) value;
            }
            
            return (int)(object)value;
        }

        public static Type GetEnumType(string enumName)
        {
            // Returns the first enum with this full name in the order GetAssemblies lists the
            // assemblies, or null when none matches.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = asm.GetType(enumName);
                if (type != null && type.IsEnum)
                {
                    return type;
                }
            }
            return null;
        }

        public static T ToEnum<T>(this string value)
        {
            // Parsing ignores case and throws ArgumentException for an unknown name.
            return (T) Enum.Parse(typeof(T), value, true);
        }
        
        public static string GetStringFromEnums(IEnumerable<Enum> enums) {
            // Names are joined with no separator, so values named A and B give "AB"; an empty
            // input gives an empty string.
            return enums.Aggregate(string.Empty, (current, value) => current + value);
        }
        
        public static string GetStringFromEnums(params Enum[] enums) {
            return GetStringFromEnums(enums.AsEnumerable());
        }

        public static PedalFeatureType PedalCalibrationModeToPedalFeature(PedalCalibrationModeType calibrationMode)
        {
            switch (calibrationMode)
            {
                case PedalCalibrationModeType.Manual:
                    return PedalFeatureType.CalibrationModeManual;
                case PedalCalibrationModeType.Automatic:
                    return PedalFeatureType.CalibrationModeAutomatic;
                default:
                    // Any mode other than Manual and Automatic throws.
                    throw new ArgumentOutOfRangeException(nameof(calibrationMode), calibrationMode, null);
            }
        }
    }
}
