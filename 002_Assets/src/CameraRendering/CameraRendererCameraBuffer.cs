using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace CameraRendering
{
    //The goal of this class is to do the buffer allocation only once every time a new image needs to be saved.
    //This should reduce memory allocation slightly, but this separation of buffers can also be used to queue up image data is there is multiple devices to render and process.
    public class CameraRendererCameraBuffer
    {
        /// <summary>
        /// One flag per slot. GetNativeArray sets it, and the readback callback or ClearBusyFlags
        /// clears it.
        /// </summary>
        public bool[] arrayBusy = new bool[2];
        [NativeDisableContainerSafetyRestriction] NativeArray<Color32> nativeArray0;
        [NativeDisableContainerSafetyRestriction] NativeArray<Color32> nativeArray1;
        /// <summary>
        /// Handed out for any index other than 0 or 1.
        /// </summary>
        [NativeDisableContainerSafetyRestriction] NativeArray<Color32> nativeArrayDump;

        public bool nativeArraysSetup = false;
    
        /// <summary>
        /// Persistent allocations outlive frames and are released only in OnApplicationQuit.
        /// </summary>
        public void Setup(int arraySize)
        {
            nativeArray0 = new NativeArray<Color32>(arraySize, Allocator.Persistent);
            nativeArray1 = new NativeArray<Color32>(arraySize, Allocator.Persistent);
            nativeArrayDump = new NativeArray<Color32>(arraySize, Allocator.Persistent);
            nativeArraysSetup = true;
        }
    
        /// <summary>
        /// Slot 0 is preferred. The result is -1 when both slots are busy.
        /// </summary>
        public int GetCurrentlyAvailableArray()
        {
            if (!arrayBusy[0])
            {
                return 0;
            }
            else if (!arrayBusy[1])
            {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Returns by ref because AsyncGPUReadback.RequestIntoNativeArray takes the array by ref.
        /// Calling this claims the slot.
        /// </summary>
        public ref NativeArray<Color32> GetNativeArray(int index)
        {
            if (index == 0)
            {
                arrayBusy[0] = true;
                return ref nativeArray0;
            }
            else if (index == 1)
            {
                arrayBusy[1] = true;
                return ref nativeArray1;
            }
            return ref nativeArrayDump;
        }

        public void ClearBusyFlags()
        {
            for (int i = 0; i < arrayBusy.Length; i++)
            {
                arrayBusy[i] = false;
            }
        }

        public void OnApplicationQuit()
        {
            nativeArray0.Dispose();
            nativeArray1.Dispose();
            nativeArrayDump.Dispose();
        }
    }
}
