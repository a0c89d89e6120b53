using System;

namespace Race_Hub_Scripts.Utils
{
    /// <summary>
    /// Util class for analog class.
    /// </summary>
    public static class AnalogUtilPIC
    {
        /// <summary>
        /// The one-indexed.
        /// </summary>
        private static int ONE_INDEXED = 1;

        /// <summary>
        /// The zero-indexed.
        /// </summary>
        private static int ZERO_INDEXED = 0;

        /// <summary>
        /// Creates a command package consisting of command instructions along with pin index.
        /// </summary>
        /// <param name="indexing">Specifies whether pin input is zero-indexed or one-indexed.</param>
        /// <param name="pinNum">The pin number.</param>
        /// <param name="commands">The commands to include in the command package.</param>
        /// <returns>Command package consisting of command instructions along with pin index.</returns>
        private static byte[] CreateCommandPackage(int indexing, int pinNum, params byte[] commands)
        {
            if (pinNum < indexing || commands == null || commands.Length == 0)
            {
                return null;
            }

            byte[] packet = new byte[commands.Length];
            for (int i = 0; i < commands.Length; i++)
            {
                packet[i] = commands[i];
            }

            return packet;
        }

        /// <summary>
        /// Splits a 16-bit value into an array of two-bytes.
        /// </summary>
        /// <param name="value">The 16-bit value to split.</param>
        /// <returns>Array of two-bytes.</returns>
        private static byte[] Convert16BitToBytes(UInt16 value)
        {
            var highByte = (byte)(value >> 8);
            var lowByte = (byte)(value & 0xFF);

            return new byte[] { highByte, lowByte };
        }

        public static byte[] CreateGetAnalogmodeDataPackage(int pinNum)
        {
            return CreateCommandPackage(ONE_INDEXED,
                pinNum,
                0x02,
                0x31,
                0x06, 
                (byte)pinNum);

        }
        /// <summary>
        /// Creates a command package that sets the pin to an analog mode.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        public static byte[] CreateSetAnalogDataPackage(int pinNum, int mode)
        {
            return CreateCommandPackage(ONE_INDEXED,
                pinNum,
                0x02,
                0x30,
                0x06,
                (byte)pinNum,
                (byte)mode);
        }

        /// <summary>
        /// Creates a command package to read the analog signal strengths of the pins that are set to analog mode.
        /// </summary>
        /// <returns>Command package.</returns>
        public static byte[] CreateGetAnalogInputsDataPackage()
        {
            return CreateCommandPackage(ZERO_INDEXED,
                0x00,
                0x02,
                0x31,
                0x10,
                0x03);
        }

        public static byte[] CreateGetAnalogInputExtendedDataPackage()
        {
            return CreateCommandPackage(ZERO_INDEXED,
                0x00,
                0x02,
                0x31,
                0x10,
                0x04);
        }
        /// <summary>
        /// Creates a command package to read the upper calibration value of a pin.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateGetCalibrationMaxDataPackage(int pinNum)
        {
            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x31,
                0x03,
                (byte)pinNum);
        }

        /// <summary>
        /// Creates a command package to read the lower calibration value of a pin.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateGetCalibrationMinDataPackage(int pinNum)
        {
            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x31,
                0x04,
                (byte)pinNum);
        }

        /// <summary>
        /// Creates a command package to read the upper deadzone value of a pin.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateGetDeadzoneMaxDataPackage(int pinNum)
        {
            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x31,
                0x0B,
                (byte)pinNum);
        }

        /// <summary>
        /// Creates a command package to read the lower deadzone value of a pin.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateGetDeadzoneMinDataPackage(int pinNum)
        {
            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x31,
                0x0C,
                (byte)pinNum);
        }

        /// <summary>
        /// Creates a command package to read the calibrations and deadzone values of a pin.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateGetCalibrationsAndDeadzonesDataPackage(int pinNum)
        {
            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x31,
                0x0D,
                (byte)pinNum);
        }

        /// <summary>
        /// Creates a command package to set the upper calibration value of a pin.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateSetCalibrationMaxDataPackage(int pinNum, ushort value)
        {
            byte[] valueBytes = Convert16BitToBytes(value);

            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x30,
                0x03,
                (byte)pinNum,
                valueBytes[0],
                valueBytes[1]);
        }

        /// <summary>
        /// Creates a command package to set the lower calibration value of a pin.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateSetCalibrationMinDataPackage(int pinNum, ushort value)
        {
            byte[] valueBytes = Convert16BitToBytes(value);

            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x30,
                0x04,
                (byte)pinNum,
                valueBytes[0],
                valueBytes[1]);
        }

        /// <summary>
        /// Creates a command package to set the upper deadzone value of a pin.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateSetDeadzoneMaxDataPackage(int pinNum, ushort value)
        {
            byte[] valueBytes = Convert16BitToBytes(value);

            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x30,
                0x0B,
                (byte)pinNum,
                valueBytes[0],
                valueBytes[1]);
        }

        /// <summary>
        /// Creates a command package to set the lower deadzone value of a pin.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateSetDeadzoneMinDataPackage(int pinNum, ushort value)
        {
            byte[] valueBytes = Convert16BitToBytes(value);

            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x30,
                0x0C,
                (byte)pinNum,
                valueBytes[0],
                valueBytes[1]);
        }

        /// <summary>
        /// Creates a command package to set the upper and lower calibration and deadzone values, and curve active state.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <param name="calibrationMax">The calibration maximum.</param>
        /// <param name="calibrationMin">The calibration minimum.</param>
        /// <param name="deadzoneMax">The deadzone maximum.</param>
        /// <param name="deadzoneMin">The deadzone minimum.</param>
        /// <param name="responseCurveActive">If true, the response curve is active.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateSetCalibrationsAndDeadzonesDataPackage(int pinNum,
            ushort calibrationMax,
            ushort calibrationMin,
            ushort deadzoneMax,
            ushort deadzoneMin,
            bool responseCurveActive)
        {
            byte[] calibrationMaxBytes = Convert16BitToBytes(calibrationMax);
            byte[] calibrationMinBytes = Convert16BitToBytes(calibrationMin);
            byte[] deadzoneMaxBytes = Convert16BitToBytes(deadzoneMax);
            byte[] deadzoneMinBytes = Convert16BitToBytes(deadzoneMin);


            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x30,
                0x0D,
                (byte)pinNum,
                calibrationMaxBytes[0],
                calibrationMaxBytes[1],
                calibrationMinBytes[0],
                calibrationMinBytes[1],
                deadzoneMaxBytes[0],
                deadzoneMaxBytes[1],
                deadzoneMinBytes[0],
                deadzoneMinBytes[1],
                Convert.ToByte(responseCurveActive));
        }

        /// <summary>
        /// Creates a command package to set the value for a curve point of a pin.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <param name="valueCurveIndex">The value curve index.</param>
        /// <param name="valueOutput">The value output.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateSetResponseCurveValueDataPackage(int pinNum, int valueCurveIndex, int valueOutput)
        {
            if (valueOutput < 0)
                valueOutput = 0;
            else if (valueOutput > 100)
                valueOutput = 100;

            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x30,
                0x0F,
                (byte)pinNum,
                (byte)valueCurveIndex,
                (byte)valueOutput);
        }

        /// <summary>
        /// Creates a command package to retrieve chunk of the response curve data of a pin.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="chunkSize">Size of the chunk.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateGetResponseCurveChunkValuesDataPackage(int pinNum, int startIndex, int chunkSize)
        {
            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x31,
                0x0F,
                (byte)pinNum,
                (byte)startIndex,
                (byte)chunkSize);
        }

        /// <summary>
        /// Creates a command package to set response curve active state of a pin.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <param name="active">If true, the response curve is active.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateSetResponseCurveActiveStateDataPackage(int pinNum, bool active)
        {
            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x30,
                0x0E,
                (byte)pinNum,
                Convert.ToByte(active));
        }

        /// <summary>
        /// Creates a command package to get the response curve active state of a pin.
        /// </summary>
        /// <param name="pinNum">The pin number.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateGetResponseCurveActiveStateDataPackage(int pinNum)
        {
            return CreateCommandPackage(ZERO_INDEXED,
                pinNum,
                0x02,
                0x31,
                0x0E,
                (byte)pinNum);
        }

        /// <summary>
        /// Creates a command package to set the sensitivity of the analog pins.
        /// </summary>
        /// <param name="sensitivity">The sensitivity value.</param>
        /// <returns>Command package.</returns>
        public static byte[] CreateSetAnalogSensitivityDataPackage(byte sensitivity)
        {
            return CreateCommandPackage(ZERO_INDEXED,
                ZERO_INDEXED,
                0x02,
                0x30,
                0x01,
                sensitivity);
        }

        public static byte[] CreateGetPeripheralConnectionStateDataPackage()
        {
            return CreateCommandPackage(ZERO_INDEXED,
                ZERO_INDEXED,
                0x02,
                0x42);
        }
    }
}
