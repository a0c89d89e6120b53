/*
 * Builds LED color command packages: a prefix, a command code, then fixed and color bytes, which
 * CreateCommandPackage copies into a new array. It also has a helper that splits a 16-bit value
 * into two bytes.
 */
using System;
using System.Drawing;

namespace Race_Hub_Scripts.Utils
{
    public static class LEDUtilPIC
    {
        private const byte ledPrefix = 2;
        private const byte LEDSetRGB = 18;
        private const byte Get = 19;

        private static byte[] CreateCommandPackage(params byte[] commands)
        {
            if (commands == null || commands.Length == 0) return null;
            var package = new byte[commands.Length];

            for (int i = 0; i < commands.Length; i++)
            {
                package[i] = commands[i];
            }

            return package;
        }

        private static byte[] Convert16BitToBytes(UInt16 value)
        {
            // Puts the high byte first, the reverse of ToByteShiftedByteArray in ArrayUtil, so
            // 0x1234 gives {0x12, 0x34}.
            return new byte[] {(byte)(value >> 8), (byte)(value & 0xFF)};
        }

        public static byte[] CreateSetRGBDataPackage(Color color, int onlySaveRGB)
        {
            // Produces 7 bytes. Alpha is not sent, and onlySaveRGB keeps only its low 8 bits.
            return CreateCommandPackage(
                ledPrefix,
                LEDSetRGB,
                5,
                color.R,
                color.G,
                color.B,
                (byte)onlySaveRGB
            );
        }

        public static byte[] CreateGetRGBBrightnessDataPackage()
        {
            // Produces a fixed 4-byte package.
            return CreateCommandPackage(
                ledPrefix,
                Get,
                6,
                5
            );
        }
    }
}
