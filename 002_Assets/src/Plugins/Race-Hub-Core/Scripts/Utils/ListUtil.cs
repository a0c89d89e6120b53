/*
 * List helpers for moving an element, unpacking a 32-bit bitfield into booleans with the least
 * significant bit first, and creating lists pre-filled with default values or with the distinct
 * values of an enum.
 */
using System;
using System.Collections.Generic;

namespace Race_Hub_Scripts.Utils
{
    public static class ListUtil
    {
        private const int BitCountUint = 32;
        
        /// <summary>
        /// newIndex counts positions after the removal, so moving index 0 to 2 in [a, b, c] gives
        /// [b, c, a].
        /// </summary>
        public static void MoveItem<T>(this List<T> list, int oldIndex, int newIndex) {
            var item = list[oldIndex];
            list.RemoveAt(oldIndex);
            list.Insert(newIndex, item);
        }
        
        public static List<bool> BitfieldToBooleans(uint bitfield)
        {
            var bits = CreatePopulatedList<bool>(BitCountUint);
            for (int i = 0; i < bits.Count; i++)
            {
                // Bit i lands at index i, so 5 gives true, false, true, followed by 29 false.
                bits[i] = Convert.ToBoolean((bitfield >> i) & 1);
            }
            return bits;
        }
        
        public static void BitfieldToBooleans(uint bitfield, List<bool> bits, int offset = 0)
        {
            // Pads with false until indices offset through offset+31 exist. Entries outside that
            // window keep their values.
            while (bits.Count < BitCountUint + offset)
            {
                bits.Add(false);
            }
            
            for (int i = 0; i < BitCountUint; i++)
            {
                bits[i + offset] = Convert.ToBoolean((bitfield >> i) & 1);
            }
        }

        public static List<T> CreatePopulatedList<T>(int size)
        {
            var list = new List<T>(size);
            for (int i = 0; i < size; i++)
            {
                // default is null for reference types and zero or false for value types.
                list.Add(default);
            }
            
            return list;
        }

        public static List<T> CreatePopulatedListOfEnums<T>() where T : Enum
        {
            var list = new List<T>();
            foreach (var o in Enum.GetValues(typeof(T)))
            {
                // Enum.GetValues returns one entry per name, so names that share a value would
                // otherwise appear more than once.
                if (!list.Contains((T)o))
                {
                    list.Add((T)o);
                }
            }

            return list;
        }
    }
}
