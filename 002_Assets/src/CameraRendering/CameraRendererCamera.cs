/*
 * Wraps one Unity camera and its target RenderTexture. It renders on demand and then copies the
 * pixels back from the GPU asynchronously into one of two preallocated buffers. A sync-skip
 * counter lets the camera render only on every Nth request, with a separate interval for low-spec
 * mode. Finished readbacks, and the last buffer index again while rendering is disallowed, are
 * passed to the registered listeners as the camera plus a buffer index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Race_Hub_Scripts.Services;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;

namespace CameraRendering
{
    //Class is serializable, because we want to drag Unity Cameras into the prefab to have a list of all possible cameras.
    [Serializable]
    public class CameraRendererCamera
    {
        [SerializeField] private Camera camera;
        [SerializeField] private bool renderAllowed = true;
        [SerializeField] public RenderTexture renderTexture;
        [SerializeField] public CameraRendererCameraIdentifier identifier;

        public CameraRendererCameraBuffer buffer = new CameraRendererCameraBuffer();

        public bool RenderAllowed
        {
            get
            {
                return renderAllowed;
            }
        }
        
        public RenderMethod renderMode;
        private int lastBufferIndex = 0;
        private Coroutine renderCoroutine;
        List<Action<CameraRendererCamera, int>> asyncRenderActions = new List<Action<CameraRendererCamera, int>>();

        [SerializeField] private int syncSkip; //!< How many syncs need to happen before rendering.
        [SerializeField] private int syncSkipLowImpact = 2; //!< Amount of syncs before rendering when doing low impact rendering.
        private int syncSkipCurrent = 0; //!< The current sync, always between 0 and the sync count - 1.
        public int SyncSkip
        {
            get
            {
                // The setting is read on every access, so switching low-spec mode takes effect on
                // the next request.
                if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.LowSpecRenderingMode))
                {
                    return syncSkipLowImpact;
                }
                return syncSkip;
            }
        }

        /// <summary>
        /// Renders at once, with no readback and no skip counting.
        /// </summary>
        public void Render()
        {
            if (camera == null)
            {
                return;
            }
            
            if (!buffer.nativeArraysSetup)
            {
                // One Color32 per pixel, matching the RGBA32 readback. Allocated on the first
                // render.
                buffer.Setup(renderTexture.height * renderTexture.width);
            }
            
            camera.Render();
        }

        public void EnableCameraState(bool state)
        {
            camera.enabled = state;
        }

        public bool CompareCamera(Camera cam)
        {
            return cam == camera;
        }

        public void RenderToTexture2DAsync()
        {
            //Skip render when counter is below max count.
            if (SyncSkip > 1)
            {
                syncSkipCurrent += 1;
                if (syncSkipCurrent < SyncSkip)
                {
                    return;
                }
            }
            syncSkipCurrent = 0;

            if (!buffer.nativeArraysSetup)
            {
                buffer.Setup(renderTexture.height * renderTexture.width);
            }
            
            if(renderAllowed)
            {
                camera.Render();
                // The readback runs as a coroutine, and its handle is kept so a later disallowed
                // call can stop it.
                CoroutineHandler.StartCoroutineExternalWithAction(GetTextureFromGPU(Action), (coroutine) => {renderCoroutine = coroutine;});
            }
            else
            {
                // When rendering is disallowed, any pending readback is stopped and both buffers
                // are marked free. Listeners then get the last reported index again, so they still
                // receive data.
                if (renderCoroutine != null)
                {
                    CoroutineHandler.StopCoroutineExternal(renderCoroutine);
                }
                buffer.ClearBusyFlags();
                Action(lastBufferIndex);
            }
        }
        
        WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

        private IEnumerator GetTextureFromGPU(Action<int> readbackAction)
        {
            // The readback is requested only after the end of the frame in which the camera
            // rendered.
            yield return waitForEndOfFrame;
            var availableArray = buffer.GetCurrentlyAvailableArray();
            readbackActionLocal = readbackAction;
            
            
            // Both buffers are still busy with earlier readbacks, so this frame's image is
            // dropped.
            if (availableArray == -1)
            {
                yield break;
            }
            // GetNativeArray marks the chosen buffer busy. The callback frees it whether or not
            // the request failed, and only a successful request reaches the listeners.
            AsyncGPUReadback.RequestIntoNativeArray(ref buffer.GetNativeArray(availableArray), renderTexture, 0, TextureFormat.RGBA32, (request) => {
                if (!request.hasError)
                {
                    readbackActionLocal.Invoke(availableArray);
                }
                buffer.arrayBusy[availableArray] = false;
            });
        }

        /// <summary>
        /// The readback callback reads the action from this field, which each GetTextureFromGPU
        /// call overwrites.
        /// </summary>
        Action<int> readbackActionLocal;

        void Action(int index)
        {
            // Remembered so that a disallowed render can replay the same index.
            lastBufferIndex = index;
            ActionUtil.RunActionListWithArguments<CameraRendererCamera, int>(asyncRenderActions, this, index);
        }

        public void AddAsyncRenderAction(System.Action<CameraRendererCamera, int> action)
        {
            asyncRenderActions.Add(action);
        }

        public void SetRenderAllowedState(bool state)
        {
            renderAllowed = state;
            ErrorInformer.AddMessage($"Setting render allowed state for {identifier} to {state}");
        }

        public void OnApplicationQuit()
        {
        }

        public void SetSyncSkip(int newSyncSkip, int newSyncSkipLowImpact = 2)
        {
            syncSkip = newSyncSkip;
            syncSkipLowImpact = newSyncSkipLowImpact;
            // Resetting the counter makes the new interval start from zero.
            syncSkipCurrent = 0;
        }
    }
}
