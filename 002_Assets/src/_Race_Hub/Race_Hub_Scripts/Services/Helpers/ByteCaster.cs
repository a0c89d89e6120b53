/*
 * Converts between structs and raw byte arrays through the interop marshaler, and compares buffer
 * prefixes. GetBytes marshals a value into temporary unmanaged memory and copies it out.
 * GetStructure pins an array and reads a struct from its first bytes. TryGetStructure wraps
 * GetStructure and reports failure as false instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;

namespace Race_Hub_Scripts.Services.Helpers
{
    public static class ByteCaster
    {
        /// <summary>
        /// The array length is the marshaled size of the value, as reported by Marshal.SizeOf, and
        /// not its managed size.
        /// </summary>
        public static byte[] GetBytes<T>(T str)
        {
            int size = Marshal.SizeOf(str);
            byte[] arr = new byte[size];

            IntPtr ptr = Marshal.AllocCoTaskMem(size);
            GCHandle h1 = GCHandle.Alloc(ptr, GCHandleType.Pinned);
            GCHandle h2 = GCHandle.Alloc(str, GCHandleType.Pinned);
            GCHandle h3 = GCHandle.Alloc(arr, GCHandleType.Pinned);

            try
            {
                // The value is marshaled into the unmanaged block and then copied byte for byte
                // into arr. The finally block frees the block and all three handles, even when
                // marshaling throws.
                Marshal.StructureToPtr(str, ptr, true);
                Marshal.Copy(ptr, arr, 0, size);
                return arr;
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
                h1.Free();
                h2.Free();
                h3.Free();
            }
        }

        public static bool TryGetStructure<T>(this byte[] bytes, out T structure) where T : struct
        {
            try
            {
                // The length is checked here first, so a short array returns false without
                // GetStructure logging an error message.
                if (bytes == null || bytes.Length < Marshal.SizeOf(typeof(T)))
                {
                    structure = default;
                    return false;
                }
                // Any exception thrown while marshaling is caught below and turned into false with
                // a default structure.
                structure = bytes.GetStructure<T>();
                return true;
            }
            catch
            {
                structure = default;
                return false;
            }
        }

        public static T GetStructure<T>(this byte[] bytes) where T : struct
        {
            if (bytes == null)
            {
                ErrorInformer.AddErrorMessage($"Source byte array cannot be null | bytes");
                return default;
            }

            // Check if we have enough bytes for the structure
            int structSize = Marshal.SizeOf(typeof(T));
            // Only the first structSize bytes are read; any bytes after them are ignored.
            if (bytes.Length < structSize)
            {
                ErrorInformer.AddErrorMessage($"Byte array too small for structure. Required: {structSize} bytes, Available: {bytes.Length} bytes | bytes");
                return default;
            }

            // Pinning stops the garbage collector from moving the array while PtrToStructure reads
            // through its raw address.
            GCHandle h1 = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            IntPtr ptr = h1.AddrOfPinnedObject();
            try
            {
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                h1.Free();
            }
        }

        /// <summary>
        /// Only the first length bytes are compared. If either buffer is null or shorter than
        /// length, the result is false. A length of 0 gives true for any two non-null buffers.
        /// </summary>
        public static bool BuffersEqual(byte[] buffer1, byte[] buffer2, int length)
        {
            if (buffer1 == null || buffer2 == null)
                return false;

            if (buffer1.Length < length || buffer2.Length < length)
                return false;

            return buffer1.Take(length).SequenceEqual(buffer2.Take(length));
        }
    }
}
