/*
 * Array helpers for slicing 2D arrays, converting between bytes and ints, unpacking bitfields,
 * bounded copying and slicing, and checking that a device's reply to a hard-ID request matches a
 * pattern derived from that request. Slicing and copying report bad bounds through ErrorInformer
 * and then return null or do nothing, instead of throwing. CheckHardIdReturnDataForMatch gets its
 * expected bytes from ConvertToHardIdReturnPattern, which reads both the request and the hardID
 * table. ForEach is an eager extension that returns its input for chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Services;

namespace Race_Hub_Scripts.Utils
{
    public static class ArrayUtil
    {
        public static T[] GetColumn<T> (T[,] TwoDArray, int columnNumber)
        {
            // Dimension 0 counts rows, so a column takes one element from each row; columnNumber
            // must be below GetLength(1).
            return Enumerable.Range(0, TwoDArray.GetLength(0)).Select(x => TwoDArray[x, columnNumber]).ToArray();
        }

        public static T[] GetRow<T> (T[,] TwoDArray, int rowNumber)
        {
            // Dimension 1 counts columns, so a row takes one element from each column; rowNumber
            // must be below GetLength(0).
            return Enumerable.Range(0, TwoDArray.GetLength(1)).Select(x => TwoDArray[rowNumber, x]).ToArray();
        }

        public static byte[] IntToByte(int[] intArr)
        {
            var byteArr = new byte[intArr.Length];
            for (int i = 0; i < intArr.Length; i++)
            {
                // The cast keeps only the low 8 bits, so 300 becomes 44 and -1 becomes 255.
                byteArr[i] = (byte)intArr[i];
            }

            return byteArr;
        }
        
        public static int[] ByteToInt(byte[] byteArr)
        {
            var intArr = new int[byteArr.Length];
            for (int i = 0; i < byteArr.Length; i++)
            {
                intArr[i] = byteArr[i];
            }

            return intArr;
        }

        /// <summary>
        /// Writes each value low byte first, so {0x1234} becomes {0x34, 0x12}. The output is twice
        /// the input length.
        /// </summary>
        public static byte[] ToByteShiftedByteArray(this ushort[] arr)
        {
            var bytes = new byte[arr.Length * 2];
            for (int i = 0; i < arr.Length; i++)
            {
                bytes[i * 2] = (byte)arr[i];
                bytes[i * 2 + 1]  = (byte)(arr[i] >> 8);
            }
            return bytes;
        }

        /// <summary>
        /// Uses the same bit order as the list version in ListUtil: bit i goes to index i, so 5
        /// sets indices 0 and 2.
        /// </summary>
        public static bool[] BitfieldToBooleans(uint bitfield)
        {
            var bits = new bool[32];
            for (int i = 0; i < bits.Length; i++)
            {
                bits[i] = Convert.ToBoolean((bitfield >> i) & 1);
            }
            return bits;
        }

        public static T[] PopulateWithDefault<T>(this T[] arr) where T : new()
        {
            for (int i = 0; i < arr.Length; i++)
            {
                // Every slot gets its own new instance and loses its old value. The same array is
                // returned so calls can be chained.
                arr[i] = new T();
            }
            return arr;
        }

        public static T[] CreateArrayAndPopulateWithDefault<T>(int length) where T : new()
        {
            var arr = new T[length];
            arr.PopulateWithDefault();
            return arr;
        }
        
        /// <summary>
        /// Get a subarray from the array.
        /// </summary>
        /// <param name="arr">The array to get from</param>
        /// <param name="startIndex">Inclusive index</param>
        /// <param name="endIndex">Exclusive index</param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T[] SubArray<T>(this T[] arr, int startIndex, int endIndex)
        {
            // The bounds are checked in this order, and any failure logs a message with the stack
            // trace and returns null, so callers must handle null. An empty result comes only from
            // equal indices below arr.Length; a startIndex equal to arr.Length is rejected even
            // when endIndex equals it too.
            if (endIndex < startIndex)
            {
                ErrorInformer.AddMessageWithTrace("EndIndex lower that startIndex - this is not allowed", Environment.StackTrace);
                return null;
            }

            if (startIndex < 0)
            {
                ErrorInformer.AddMessageWithTrace("StartIndex less than 0 - this is not allowed", Environment.StackTrace);
                return null;
            }

            if (endIndex < 0)
            {
                ErrorInformer.AddMessageWithTrace("EndIndex less than 0 - this is not allowed", Environment.StackTrace);
                return null;
            }

            if (startIndex >= arr.Length)
            {
                ErrorInformer.AddMessageWithTrace("StartIndex too large - this is not allowed", Environment.StackTrace);
                return null;
            }

            if (endIndex > arr.Length)
            {
                ErrorInformer.AddMessageWithTrace("EndIndex too large - this is not allowed", Environment.StackTrace);
                return null;
            }
            
            // With arr {a, b, c, d}, startIndex 1 and endIndex 3 give size 2 and the result {b,
            // c}.
            var size = endIndex - startIndex;
            var subArr = new T[size];
            for (int i = 0; i < size; i++)
            {
                subArr[i] = arr[i + startIndex];
            }
            return subArr;
        }

        public static void Set<T>(this T[] self, T[] values, int startIndex = 0)
        {
            // When the values do not fit, the target is left untouched and only a message is
            // logged; copying 3 values at index 2 into a 4-element array is refused.
            if (startIndex + values.Length > self.Length)
            {
                ErrorInformer.AddMessageWithTrace("Given values array is too large to copy into this array.", Environment.StackTrace);
                return;
            }
            
            Array.Copy(values, 0, self, startIndex, values.Length);
        }

        public static bool SequenceEquals<T>(T[] a, T[] b)
        {
            // A T[] always has rank 1, so the rank and length tests reduce to comparing lengths
            // before the element-by-element comparison with default equality. Null arrays throw.
            return a.Rank == b.Rank && Enumerable.Range(0, a.Rank).All(d => a.GetLength(d) == b.GetLength(d)) && a.Cast<T>().SequenceEqual(b.Cast<T>());
        }
        
        /// <summary>
        /// Lookup table that ConvertToHardIdReturnPattern indexes with byte 4 of the outgoing
        /// request. Its length of 60 limits that byte to 0 through 59.
        /// </summary>
        public static byte[] hardID = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// Null buffers return false, and requests shorter than 64 bytes also end as false, either
        /// through this length check or through the null pattern.
        /// </summary>
        public static bool CheckHardIdReturnDataForMatch(byte[] outBuffer, byte[] inBuffer)
        {
            if (outBuffer == null || inBuffer == null) return false;
            if (outBuffer.Length < 63) return false;
            var expectedInBufPattern = ConvertToHardIdReturnPattern(outBuffer);
            // The reply must hold at least 65 bytes. Those bytes must equal the pattern exactly,
            // and anything past them is ignored.
            if (expectedInBufPattern == null || inBuffer.Length < expectedInBufPattern.Length) return false;
            for (int i = 0; i < expectedInBufPattern.Length; i++)
            {
                if (expectedInBufPattern[i] != inBuffer[i]) return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the 65-byte reply expected for a request by picking bytes from fixed positions of
        /// the request. Returns null when the request is shorter than 64 bytes.
        /// </summary>
        private static byte[] ConvertToHardIdReturnPattern(byte[] arr)
        {
            // arr[4] becomes tmp[5], the index into hardID, so it is checked against the table
            // bounds before use.
            if (arr.Length < 64 || arr[4] > hardID.Length - 1) return null;
            
            var hardIdReturnData = new byte[65];
            var tmp = new byte[65];
            // Copies the request one position to the right, so tmp[i] equals arr[i - 1] and tmp[0]
            // stays 0. The positions read below are in this shifted frame.
            for (int i = 1; i < hardIdReturnData.Length; i++)
            {
                tmp[i] = arr[i - 1];
            }

            // Byte 0 is fixed and bytes 1 to 63 are taken from fixed request positions, some of
            // them more than once. Byte 64 is never assigned and stays 0.
            hardIdReturnData[0] = 0x02;
            hardIdReturnData[1] = tmp[9];
            hardIdReturnData[2] = tmp[47];
            hardIdReturnData[3] = tmp[12];
            hardIdReturnData[4] = tmp[2];
            hardIdReturnData[5] = tmp[15];
            hardIdReturnData[6] = tmp[52];
            hardIdReturnData[7] = tmp[32];
            // This is the only byte that comes from the hardID table instead of from the request.
            hardIdReturnData[8] = hardID[tmp[5]];
            hardIdReturnData[9] = tmp[42];
            hardIdReturnData[10] = tmp[23];
            hardIdReturnData[11] = tmp[33];
            hardIdReturnData[12] = tmp[21];
            hardIdReturnData[13] = tmp[11];
            hardIdReturnData[14] = tmp[11];
            hardIdReturnData[15] = tmp[32];
            hardIdReturnData[16] = tmp[42];
            hardIdReturnData[17] = tmp[25];
            hardIdReturnData[18] = tmp[62];
            hardIdReturnData[19] = tmp[61];
            hardIdReturnData[20] = tmp[22];
            hardIdReturnData[21] = tmp[34];
            hardIdReturnData[22] = tmp[45];
            hardIdReturnData[23] = tmp[44];
            hardIdReturnData[24] = tmp[43];
            hardIdReturnData[25] = tmp[41];
            hardIdReturnData[26] = tmp[44];
            hardIdReturnData[27] = tmp[51];
            hardIdReturnData[28] = tmp[51];
            hardIdReturnData[29] = tmp[52];
            hardIdReturnData[30] = tmp[50];
            hardIdReturnData[31] = tmp[32];
            hardIdReturnData[32] = tmp[17];
            hardIdReturnData[33] = tmp[24];
            hardIdReturnData[34] = tmp[18];
            hardIdReturnData[35] = tmp[51];
            hardIdReturnData[36] = tmp[6];
            hardIdReturnData[37] = tmp[8];
            hardIdReturnData[38] = tmp[21];
            hardIdReturnData[39] = tmp[29];
            hardIdReturnData[40] = tmp[42];
            hardIdReturnData[41] = tmp[48];
            hardIdReturnData[42] = tmp[44];
            hardIdReturnData[43] = tmp[36];
            hardIdReturnData[44] = tmp[62];
            hardIdReturnData[45] = tmp[61];
            hardIdReturnData[46] = tmp[23];
            hardIdReturnData[47] = tmp[28];
            hardIdReturnData[48] = tmp[32];
            hardIdReturnData[49] = tmp[34];
            hardIdReturnData[50] = tmp[36];
            hardIdReturnData[51] = tmp[33];
            hardIdReturnData[52] = tmp[14];
            hardIdReturnData[53] = tmp[12];
            hardIdReturnData[54] = tmp[51];
            hardIdReturnData[55] = tmp[59];
            hardIdReturnData[56] = tmp[55];
            hardIdReturnData[57] = tmp[43];
            hardIdReturnData[58] = tmp[32];
            hardIdReturnData[59] = tmp[20];
            hardIdReturnData[60] = tmp[30];
            hardIdReturnData[61] = tmp[40];
            hardIdReturnData[62] = tmp[50];
            hardIdReturnData[63] = tmp[8];
            return hardIdReturnData;
        }
        
        /// <summary>
        /// Runs the action on every item at once, then returns the same sequence object rather than
        /// a copy. Chaining more LINQ onto a lazy source enumerates it a second time.
        /// </summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            foreach(T item in enumeration)
            {
                action(item);
            }
            return enumeration;
        }

    }
}
