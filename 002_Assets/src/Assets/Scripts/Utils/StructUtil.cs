/*
 * Converts structs to and from byte arrays by marshalling through unmanaged memory or pinned
 * arrays, and offers a raw-copy path for unmanaged types. The checked overloads log null or short
 * arrays through ErrorInformer and leave results default or unchanged.
 */
using System;
using System.Runtime.InteropServices;
using Race_Hub_Scripts.Services;
using UnityEngine;

public static class StructUtil {
  
  public static byte[] Serialize<T>(T sourceStruct, uint fixedSize=0) where T : struct {
    int objsize = Marshal.SizeOf(typeof(T));
    // fixedSize pads or cuts the output: a 6-byte struct with fixedSize 8 gives 8 bytes ending in
    // two zeros, and with fixedSize 4 only its first 4 bytes.
    int structSize = fixedSize == 0 ? objsize : (int)fixedSize;
    byte[] returnArr = new byte[structSize];

    // The unmanaged buffer is sized to the struct and freed in finally even if marshalling throws.
    IntPtr ptr = Marshal.AllocHGlobal(objsize);

    try {
      // Passing false is correct here because the buffer is fresh and holds no earlier structure
      // to release.
      Marshal.StructureToPtr(sourceStruct, ptr, false);
      int sizeToCopy = Math.Min(objsize, structSize);
      Marshal.Copy(ptr, returnArr, 0, sizeToCopy);
    }
    finally {
      Marshal.FreeHGlobal(ptr);
    }

    return returnArr;
  }

  public static void Serialize<T>(T sourceStruct, byte[] destArray, uint fixedSize=0) where T : struct {
    int objsize = Marshal.SizeOf(typeof(T));

    if (destArray == null) {
      ErrorInformer.AddErrorMessage("Given array is null, cannot serialize struct.");
      return;
    }

    int structSize = fixedSize == 0 ? objsize : (int)fixedSize;

    // A too-small destination is logged but still receives a truncated copy; bytes past the copied
    // length are left untouched.
    if ((fixedSize == 0 && destArray.Length < objsize) || destArray.Length < fixedSize || destArray.Length < objsize) {
      ErrorInformer.AddErrorMessage($"Given array is too small to hold the struct. Required: {structSize} bytes, Available: {destArray.Length} bytes. Data will be truncated.");
    }
    
    IntPtr ptr = Marshal.AllocHGlobal(objsize);

    try {
      Marshal.StructureToPtr(sourceStruct, ptr, false);
      // Copies the smallest of the struct size, the fixed size and the array length.
      int sizeToCopy = Math.Min(objsize, Math.Min(structSize, destArray.Length));
      Marshal.Copy(ptr, destArray, 0, sizeToCopy);
    }
    finally {
      Marshal.FreeHGlobal(ptr);
    }
  }

  public static T Deserialize<T>(byte[] array, uint startIndex=0) where T : struct {
    if (array == null) {
      ErrorInformer.AddErrorMessage(("Source array cannot be null | array"));
      return default;
    }

    int start = startIndex != 0 ? (int)startIndex : 0;

    int requiredSize = Marshal.SizeOf(typeof(T));

    // A 10-byte array with a 4-byte struct and start 7 fails because 7 + 4 > 10. On failure the
    // default struct is returned, and callers cannot tell it apart from a real all-zero value.
    if (start >= array.Length || start + requiredSize > array.Length) {
      ErrorInformer.AddErrorMessage($"Not enough data in array. Required: {requiredSize} bytes, Available: {array.Length - start} bytes");
      return default;
    }

    GCHandle handle = default;
    try {
      // Pinning keeps the collector from moving the array while PtrToStructure reads from its
      // address.
      handle = GCHandle.Alloc(array, GCHandleType.Pinned);
      return Marshal.PtrToStructure<T>(IntPtr.Add(handle.AddrOfPinnedObject(), start));
    }
    finally {
      if (handle.IsAllocated) {
        handle.Free();
      }
    }
  }
  

  public static void Deserialize<T>(byte[] array, ref T existingStruct, int startIndex=0) where T : struct {
    if (array == null) {
      ErrorInformer.AddErrorMessage(("Source array cannot be null | array"));
      return;
    }

    // Negative starts are treated as 0; on any failure existingStruct keeps its prior value.
    if (startIndex < 0) {
      startIndex = 0;
    }

    int start = startIndex != 0 ? startIndex : 0;

    int requiredSize = Marshal.SizeOf(typeof(T));;

    if (start >= array.Length || start + requiredSize > array.Length) {
      ErrorInformer.AddErrorMessage($"Not enough data in array. Required: {requiredSize} bytes, Available: {array.Length - start} bytes");
      return;
    }

    GCHandle handle = default;
    try {
      handle = GCHandle.Alloc(array, GCHandleType.Pinned);
      IntPtr gcBufferPtr = IntPtr.Add(handle.AddrOfPinnedObject(), start);
      existingStruct = Marshal.PtrToStructure<T>(gcBufferPtr);
    }
    finally {
      if (handle.IsAllocated)
        handle.Free();
    }
  }

  /// <summary>
  /// Copies raw bytes with no marshalling, so the bytes must already be in T's in-memory layout;
  /// only unmanaged T is accepted.
  /// </summary>
  public static unsafe void DeserializeBlittable<T>(byte[] array, ref T existingStruct, int startIndex = 0) where T : unmanaged {
    if (array == null) {
      ErrorInformer.AddErrorMessage("Source array cannot be null | array");
      return;
    }

    if (startIndex < 0)
      startIndex = 0;

    int requiredSize = sizeof(T);

    if (startIndex >= array.Length || startIndex + requiredSize > array.Length) {
      ErrorInformer.AddErrorMessage($"Not enough data in array. Required: {requiredSize} bytes, Available: {array.Length - startIndex} bytes");
      return;
    }

    fixed (byte* src = &array[startIndex]) {
      fixed (T* dest = &existingStruct) {
        Buffer.MemoryCopy(src, dest, requiredSize, requiredSize);
      }
    }
  }


  public static byte[] Serialize<T>(T[] s, uint fixedSize=0) where T : struct {
    int structSize = Marshal.SizeOf(typeof(T));
    // Each element is serialized on its own and placed at i times the element size. A nonzero
    // fixedSize smaller than the total makes Array.Copy throw, and a larger one leaves zero
    // padding at the end.
    byte[] returnArr = fixedSize == 0 ? new byte[structSize*s.Length] : new byte[fixedSize];
    for (int i = 0; i < s.Length; i++) {
      byte[] transUnit = Serialize(s[i]);
      Array.Copy(transUnit, 0, returnArr, i*structSize, transUnit.Length);
    }
    return returnArr;
  }
}
