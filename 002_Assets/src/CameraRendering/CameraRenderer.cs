/*
 * Drives offscreen rendering of a configured set of cameras in two modes. SYNC cameras all render
 * together when the DeviceRenderingDirector fires its render actions. TICK cameras are split
 * round-robin into buckets, and each director tick renders only one bucket. Camera.onPostRender is
 * used to count finished cameras per mode, and when a mode's count reaches its expected total the
 * registered done actions run, which is how the director learns a pass is complete. The bucket
 * layout must be rebuilt through UpdateRenderingCamSetup whenever the director's sync count
 * changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using UnityEngine;

namespace CameraRendering
{
    public class CameraRenderer : ServicesAndManagers.SingletonMonoBehaviour<CameraRenderer>
    {
        [SerializeField]private List<CameraRendererCamera> cameras;
        /// <summary>
        /// One list per sync slot, with the TICK cameras spread over the slots. Example: with a
        /// sync count of 2 and TICK cameras A, B and C, slot 0 holds A and C and slot 1 holds B.
        /// </summary>
        private List<List<CameraRendererCamera>> tickCameraOffsets = new List<List<CameraRendererCamera>>();
        /// <summary>
        /// Expected number of SYNC cameras, compared with camerasDoneRenderingSync to detect a
        /// finished pass.
        /// </summary>
        private int syncCams = 0;
        /// <summary>
        /// Expected number of TICK cameras counted over all slots, not per slot.
        /// </summary>
        private int tickCams = 0;
    
        /// <summary>
        /// Unity cameras reported by onPostRender since the last completed pass, kept separately
        /// for each mode.
        /// </summary>
        private List<Camera> camerasDoneRenderingTick = new List<Camera>();
        private List<Camera> camerasDoneRenderingSync = new List<Camera>();

        [SerializeField] private bool renderWithDirector = true;
        private bool renderCoroutineRunning = false;

        private List<System.Action> renderDoneActionsTick = new List<System.Action>();
        private List<System.Action> renderDoneActionsSync = new List<System.Action>();
        /// <summary>
        /// Number of tick slots; kept at 1 or more so the modulo in the tick action is valid.
        /// </summary>
        private int syncCount = 0;
        private TimeDeltaTool timeDeltaTool = new TimeDeltaTool();
        /// <summary>
        /// Limits the mismatch messages; it is shared by both modes, so at most 10 are reported in
        /// total.
        /// </summary>
        private int errorCount = 0;


        void Start()
        {
            // Camera.onPostRender fires for every Unity camera, so RunRenderDoneActions has to
            // match each callback against the configured cameras.
            Camera.onPostRender += RunRenderDoneActions;
            UpdateRenderingCamSetup();
            if (renderWithDirector)
            {
                // The whole camera list is passed in; RenderCameras keeps only the SYNC cameras.
                DeviceRenderingDirector.AddRenderAction(() => { RenderCameras(cameras, RenderMethod.SYNC); });
                DeviceRenderingDirector.AddRenderAlwaysAction(currentSync =>
                {
                    // The director cycles currentSync through 0 to count-1, and the modulo keeps
                    // the index inside the bucket list even if that count changes after the
                    // buckets were built.
                    RenderCameras(tickCameraOffsets[currentSync % syncCount], RenderMethod.TICK);
                });
            }
            
            // Any setting change rebuilds the bucket layout.
            SettingsManager.RaceHubSettingChangedEvent += SettingUpdated;
        }
        
        private void OnDestroy()
        {
            Camera.onPostRender -= RunRenderDoneActions;
            SettingsManager.RaceHubSettingChangedEvent -= SettingUpdated;
            foreach (var cam in cameras)
            {
                cam.OnApplicationQuit();
            }
        }
        
        private void SettingUpdated(object sender, RaceHubSettingChangedEventArgs raceHubSettingChangedEventArgs)
        {
            UpdateRenderingCamSetup();
        }
        
        /// <summary>
        /// Static because DeviceRenderingDirector calls it from its own Start after updating its
        /// count.
        /// </summary>
        public static void UpdateRenderingCamSetup()
        {
            Instance.syncCount = DeviceRenderingDirector.GetSyncCount();
            if(Instance.syncCount < 1)
            {
                Instance.syncCount = 1;
            }
            Instance.SetRenderingCamAmounts();
        }

        /// <summary>
        /// Rebuilds counts and buckets from scratch. Every camera is disabled here, so Unity stops
        /// rendering it automatically and it renders only through explicit Camera.Render calls.
        /// </summary>
        private void SetRenderingCamAmounts()
        {
            syncCams = 0;
            tickCams = 0;
        
            tickCameraOffsets.Clear();
            for (int i = 0; i < syncCount; i++)
            {
                tickCameraOffsets.Add(new List<CameraRendererCamera> ());
            }
        
            foreach (var cam in cameras)
            {
                cam.EnableCameraState(false);
                if (cam.renderMode == RenderMethod.SYNC)
                {
                    syncCams += 1;
                }
                else if (cam.renderMode == RenderMethod.TICK && syncCount != 0)
                {
                    // Before the increment, tickCams is the camera's position among the TICK
                    // cameras, which gives the round-robin slot.
                    tickCameraOffsets[tickCams % syncCount].Add(cam);
                    tickCams += 1;
                }
            }
        
        
        }

        void RenderCameras(List<CameraRendererCamera> cams, RenderMethod method)
        {
            // A new SYNC pass is refused while the previous pass has some cameras reported but is
            // not yet complete; an error is reported and nothing renders.
            if(camerasDoneRenderingSync.Count != 0  && method == RenderMethod.SYNC)
            {
                ErrorInformer.AddErrorMessage("Attempted to sync render before last sync render was done.");
                return;
            }

            foreach (var cam in cams)
            {
                // Null entries are skipped, and only cameras whose mode matches the requested one
                // render.
                if (cam != null && 
                    cam.renderMode.Equals(method)
                    )
                {
                    cam.RenderToTexture2DAsync();
                }
            }
        
        }

        private void RunRenderDoneActions(Camera cam)
        {
            foreach (var camera in cameras)
            {
                // Only the configured camera that wraps this Unity camera is counted.
                if (!camera.CompareCamera(cam))
                {
                    continue;
                }
                
                // A camera whose rendering is disallowed is counted as a SYNC completion.
                if (camera.renderMode == RenderMethod.SYNC || !camera.RenderAllowed)
                {
                    camerasDoneRenderingSync.Add(cam);
                }
                else if (camera.renderMode == RenderMethod.TICK || !camera.RenderAllowed)
                {
                    camerasDoneRenderingTick.Add(cam);
                }
                
            }

            // The list is cleared before the done actions run. With no SYNC cameras, 0 equals 0,
            // so the sync actions run on every post-render callback of any camera.
            if (camerasDoneRenderingSync.Count == syncCams)
            {
                camerasDoneRenderingSync.Clear();
                ActionUtil.RunActionList(renderDoneActionsSync);
            }
            else if (camerasDoneRenderingSync.Count > syncCams && errorCount < 10)
            {
                ErrorInformer.AddErrorMessage("Mismatch between Sync renderers and cameras.");
                errorCount += 1;
            }

            // Same completion check for TICK cameras, compared against the TICK total across all
            // slots.
            if (camerasDoneRenderingTick.Count == tickCams)
            {
                camerasDoneRenderingTick.Clear();
                ActionUtil.RunActionList(renderDoneActionsTick);
            }
            else if (camerasDoneRenderingTick.Count > tickCams && errorCount < 10)
            {
                ErrorInformer.AddErrorMessage("Mismatch between Tick renderers and cameras.");
                errorCount += 1;
            }
        }

        public static void AddRenderDoneActionTick(System.Action action)
        {
            Instance.renderDoneActionsTick.Add(action);
        }
        
        public static void AddRenderDoneActionSync(System.Action action)
        {
            Instance.renderDoneActionsSync.Add(action);
        }

        /// <summary>
        /// The listener is attached only to the first camera with this identifier.
        /// </summary>
        public static void AddAsyncRenderAction(System.Action<CameraRendererCamera, int> action, CameraRendererCameraIdentifier identifier)
        {
            foreach (var cam in Instance.cameras)
            {
                if (cam.identifier == identifier)
                {
                    cam.AddAsyncRenderAction(action);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns null when no camera has this identifier.
        /// </summary>
        public static CameraRendererCamera GetCameraRendererCamera(CameraRendererCameraIdentifier identifier)
        {
            return Instance.cameras.FirstOrDefault((camera) => camera.identifier == identifier);
        }
        
        public static void SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier identifier, bool state)
        {
            SetRenderAllowedStateForCameras(new List<CameraRendererCameraIdentifier>(){identifier}, state);
        }
        
        /// <summary>
        /// Every listed camera gets the new flag. The rebuild that follows disables all Unity
        /// cameras again.
        /// </summary>
        public static void SetRenderAllowedStateForCameras(List<CameraRendererCameraIdentifier> identifiers, bool state)
        {
            foreach (var cam in Instance.cameras)
            {
                if (identifiers.Contains(cam.identifier))
                {
                    cam.SetRenderAllowedState(state);
                }
            }
            Instance.SetRenderingCamAmounts();
        }

        public static void SetSyncSkipForCamera(CameraRendererCameraIdentifier identifier, int syncSkip, int syncSkipLowImpact)
        {
            foreach (var cam in Instance.cameras)
            {
                if (cam.identifier == identifier)
                {
                    cam.SetSyncSkip(syncSkip, syncSkipLowImpact);
                }
            }
        }
        
        public void SetSyncSkipForDisplay(int syncSkip)
        {
            // The display camera uses the same skip value in normal and in low-spec mode.
            SetSyncSkipForCamera(CameraRendererCameraIdentifier.RTTDisplay, syncSkip, syncSkip);
        }
        
        
        public static void SkipFrameForCamera(CameraRendererCameraIdentifier identifier, int framesToSkip = 1)
        {
            var cam = GetCameraRendererCamera(identifier);
            CoroutineHandler.StartCoroutineExternalWithAction(Instance.SkipFrameRoutine(cam, framesToSkip));
        }

        IEnumerator SkipFrameRoutine(CameraRendererCamera camera, int framesToSkip = 1)
        {
            // A camera that is already disallowed is left alone, so this routine never re-enables
            // a camera that something else turned off.
            if (!camera.RenderAllowed)
            {
                yield break;
            }
            
            camera.SetRenderAllowedState(false);

            // Each loop pass waits for one end of frame. Example: framesToSkip 3 keeps rendering
            // off through three end-of-frame points; 0 or less re-enables it at once.
            while (framesToSkip > 0)
            {
                yield return new WaitForEndOfFrame();
                framesToSkip--;
            }
            camera.SetRenderAllowedState(true);
        }
    }
}
