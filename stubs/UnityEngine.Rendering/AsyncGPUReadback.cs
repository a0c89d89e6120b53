// Stand-in for Unity's GPU readback (UnityEngine.Rendering: AsyncGPUReadback, AsyncGPUReadbackRequest).
// There is no GPU here: nothing is rendered into a render texture, so a readback completes at once without
// error and leaves the destination array as it was.
using System;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        public bool done { get; internal set; }
        public bool hasError { get; internal set; }
    }

    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest RequestIntoNativeArray<T>(ref NativeArray<T> output, Texture src, int mipIndex,
            TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback = null) where T : struct
        {
            var request = new AsyncGPUReadbackRequest { done = true, hasError = src == null || !output.IsCreated };
            callback?.Invoke(request);
            return request;
        }
    }
}
