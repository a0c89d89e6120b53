// Stand-in for Unity's GPU readback (UnityEngine.Rendering: AsyncGPUReadback, AsyncGPUReadbackRequest).
// There is no GPU here: a readback completes at once, copying the texture's own pixels (a render texture's stay
// blank, as nothing draws into it) into the destination array.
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
            if (!request.hasError && (object)output is NativeArray<Color32> colors)
            {
                var pixels = src.Pixels32();
                for (int i = 0; i < colors.Length && i < pixels.Length; i++) colors[i] = pixels[i];
            }
            callback?.Invoke(request);
            return request;
        }
    }
}
