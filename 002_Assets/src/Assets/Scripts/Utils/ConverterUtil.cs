/*
 * Static conversion helpers. They scale by percentages, read and set single bits addressed by an
 * enum's numeric value, and convert between Unity colors, System.Drawing colors, byte arrays and
 * packed 16-bit formats. They also map an HID input range to a normalization preset. The bit
 * helpers report bad positions through ErrorInformer, and the array converters log and return when
 * lengths differ.
 */
using System;
using System.Drawing;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.Utils;
using Unity.Collections;
using UnityEngine;

public static class ConverterUtil {
  
  public static int MultiplyWithIntegerPercentage(int value, int percentage) {
    // Scales by a whole-number percent and truncates toward zero, so value 200 at 25 gives 50 and
    // value 7 at 50 gives 3.
    return (int)((percentage / 100.0f) * value);
  }

  public static bool BitShiftAndConvertToBool<T>(uint value, T bitshiftAmount) where T : Enum {
    // Uses the enum's numeric value as a bit index, and indices outside 0..31 are logged and read
    // as false. For value 0b1010, an enum value of 1 returns true and 2 returns false.
    int valueToBitshift = bitshiftAmount.EnumToInt();
    if (valueToBitshift >= 32) {
      ErrorInformer.AddMessageWithTrace($"Enum value is too large: {valueToBitshift}. Max size is {32}", Environment.StackTrace);
      return false;
    }

    if (valueToBitshift < 0) {
      ErrorInformer.AddMessageWithTrace("Enum value is negative. This is not allowed when bit shifting", Environment.StackTrace);
      return false;
    }

    return Convert.ToBoolean((value >> valueToBitshift) & 1u);
  }

  public static uint SetBitInFieldFromEnum<T>(bool value, T enumVal, uint bitfield) where T : Enum {
    int enumAsInt = enumVal.EnumToInt();
    if (enumAsInt >= 32) {
      ErrorInformer.AddMessageWithTrace($"Enum value is too large: {enumAsInt}. Max size is {32}", Environment.StackTrace);
    }

    if (enumAsInt < 0) {
      ErrorInformer.AddMessageWithTrace("Enum value is negative. This is not allowed when bit shifting", Environment.StackTrace);
    }

    // Flips the bit with XOR only when the stored bit differs from the wanted value, so repeating
    // a call leaves the field unchanged; field 0b0100 with enum value 2 and value false gives 0.
    bool fieldValue = BitShiftAndConvertToBool<T>(bitfield, enumVal);
    if (value != fieldValue) {
      bitfield ^= 1u << enumAsInt;

    }
    return bitfield;
  }

  public static System.Drawing.Color SetLeastSignificantBitsToZero(System.Drawing.Color color, byte bitCount) {
    // Clears the lowest bitCount bits of each channel, alpha included; bitCount 3 yields mask
    // 0xF8, so R 0xFF becomes 0xF8, and a count of 8 or more clears every channel.
    byte mask = 0xFF; 
    for (int i = 0; i < bitCount; i++) {
      mask &= (byte)~(1 << i);
    }

    return System.Drawing.Color.FromArgb(
      (byte)(color.A & mask), 
      (byte)(color.R & mask),
      (byte)(color.G & mask),
      (byte)(color.B & mask)
    );
  }
  
  
  /// <summary>
  /// Format 0-100%.
  /// If value is not in range 0-100 its capped.
  /// So given 22.55, result would contain an integer part of 22 aka 22%. And a decimal part of 0.55, which
  /// has a hidden × 100 so its 55%.
  /// Unless is0To100Range is set, the given pedalValue is multiplied ×100 BECAUSE the firmware / device takes
  /// pedaldata a 0-10000 uint16 and divides it by 100.
  /// </summary>
  /// <param name="val">Value given from 0-100%</param>
  public static ushort ToUshortWithPercent(this float val, bool is0To100Range=false, bool clampOverride = false)
  {
    val = clampOverride ? val : Mathf.Clamp(val, 0, 100);
    // The factor is 100 unless is0To100Range is set, in which case it is 1.
    val *= 1 + Convert.ToInt32(!is0To100Range) * 99;
    // In the 0-100 form the integer percent goes into the high byte and the first two decimals
    // into the low byte, so 22.5 gives 22 << 8 plus 50, which is 5682. Otherwise 22.5 has already
    // become 2250.
    return is0To100Range ? (ushort)(((ushort)val << 8) + (ushort)((val - (int)val) * 100)) : (ushort)val;
  }
  
  public static System.Drawing.Color ConvertUnityColorToSystemColor(UnityEngine.Color unityColor) {
    // Channels are scaled by 255 and truncated, so 0.5 becomes 127; FromArgb takes alpha first.
    return System.Drawing.Color.FromArgb(
      (byte)(unityColor.a*255), 
      (byte)(unityColor.r*255), 
      (byte)(unityColor.g*255), 
      (byte)(unityColor.b*255)
    );
  }
  
  public static UnityEngine.Color ConvertSystemColorToUnityColor(System.Drawing.Color systemColor) {
    return new UnityEngine.Color(
      systemColor.R/255.0f, 
      systemColor.G/255.0f, 
      systemColor.B/255.0f, 
      systemColor.A/255.0f
    );
  }

  public static byte[] ConvertUnityColorToBytes(UnityEngine.Color unityColor) {
    // Bytes come out in R, G, B, A order, each truncated from the channel times 255.
    return new byte[]{
      (byte)(unityColor.r*255), 
      (byte)(unityColor.g*255), 
      (byte)(unityColor.b*255), 
      (byte)(unityColor.a*255)
    };
  }

  public static ushort ConvertUnityColorToRgb565(UnityEngine.Color color) {
    // Blue is scaled to 16 bits and keeps its top five bits, green lands in bits 5-10 and red in
    // the low five; a pure blue of 1.0 gives 0xF800.
    return (ushort)((((int)(color.b * 0xffff)) & 0xf800)
                    |(((int)(color.g * 0x07ff)) & 0x07e0)
                    |(((int)(color.r * 0x001f))));
  }
  
  public static void ConvertUnityColorArrToRgb565Arr(NativeArray<UnityEngine.Color> colors, UInt16[] convertedColors, int[] indexMap) {
    // On a length mismatch it logs and returns with convertedColors untouched.
    if (convertedColors.Length != colors.Length) {
      ErrorInformer.AddErrorWithTrace($"Size of color arr ({colors.Length}) does not match given result array size ({convertedColors.Length})");
      return;
    }

    for (int i = 0; i < colors.Length; i++) {
      UnityEngine.Color color = colors[i];
      convertedColors[i] = (ushort)((((int)(color.b * 0xffff)) & 0xf800)
                                    |(((int)(color.g * 0x07ff)) & 0x07C0)
                                    |(((int)(color.r * 0x001f))));
    }

  }

  public static void ConvertUnityColor32ArrToRgb555ArrWithIndexMap(NativeArray<Color32> colors, UInt16[] convertedColors, int[] indexMap) {
    if (convertedColors.Length != colors.Length) {
      ErrorInformer.AddErrorWithTrace($"Size of color arr ({colors.Length}) does not match given result array size ({convertedColors.Length})");
      return;
    }

    for (int i = 0; i < colors.Length; i++) {
      // Output slot i takes the color at indexMap[i], so indexMap reorders the source and must
      // hold a valid index for every slot. Each channel keeps its top five bits, with blue in bits
      // 11-15, green in 6-10 and red in 0-4, so Color32(255, 0, 0) packs to 0x001F.
      Color32 color = colors[indexMap[i]];
      convertedColors[i] = (ushort)(((color.b >> 3) << 11) | ((color.g >> 3) << 6) | (color.r >> 3));
    }
  }
  public static ushort ConvertUnityColorToRgb555(UnityEngine.Color color) {
    // Here red takes the top five bits and green sits under mask 0x07C0, bits 6-10.
    return (ushort)((((int)(color.r * 0xffff)) & 0xf800)
                    |(((int)(color.g * 0x07ff)) & 0x07C0)
                    |(((int)(color.b* 0x003f))));
  }
  
  public static void ConvertUnityColorArrToRgb555Arr(System.Collections.Generic.List<UnityEngine.Color> colors, UInt16[] convertedColors) {
    
    int count = colors.Count;
    if (convertedColors.Length != count) {
      ErrorInformer.AddErrorWithTrace($"Size of color arr ({count}) does not match given result array size ({convertedColors.Length})");
      return;
    }

    for (int i = 0; i < count; i++) {
      UnityEngine.Color color = colors[i];
      convertedColors[i] = (ushort)((((int)(color.r * 0xffff)) & 0xf800)
                                    |(((int)(color.g * 0x07ff)) & 0x07C0)
                                    |(((int)(color.b * 0x003f))));
    }

  }

  public static PresetNormalizationRange ConvertHIDInputRangeToPresetNormalizationRange(HIDInputRangeType hidInputRange) {

    // Both listed HID ranges map to the 16-bit preset; any other value throws
    // ArgumentOutOfRangeException.
    return hidInputRange switch {
      HIDInputRangeType.UINT8 => PresetNormalizationRange.UINT16BIT,
      HIDInputRangeType.UINT16 => PresetNormalizationRange.UINT16BIT,
      _ => throw new ArgumentOutOfRangeException(nameof(hidInputRange), hidInputRange, null)
    };
  }
}
