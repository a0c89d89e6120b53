/*
 * Sets the application's frame-rate target and vsync to one of several graphics modes and checks
 * measured frame times against that target. Each Update runs the mode logic first and then the
 * frame-time check. In the mode logic, an inspector override can force a mode, a startup countdown
 * holds back changes, a pending desired mode is applied once that countdown ends, and a
 * lowest-impact mode is forced while the app sits idle in the background. Apart from the editor
 * default set in Start, only ApplyGraphicsMode writes frame rate, vsync and the shared
 * GraphicsOptimization flag, and it rebuilds the frame-time buffer so the checks follow the new
 * target. Non-forced requests are stored in desiredGraphicsMode, flagged by graphicsModeChanged,
 * and take effect on a later Update.
 */
using System.Collections.Generic;
using System.Linq;
using CameraRendering;
using Mediators.Display;
using Mediators.LedRendering;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Manager;
using ServicesAndManagers;
using UI;
using UnityEngine;
using UnityEngine.InputSystem.Controls;

namespace Optimization
{
    public class FPSTarget : SingletonMonoBehaviour<FPSTarget>
    {
        //for getter access - applies to editor too
        [SerializeField]
        private int target = 60;
        /// <summary>
        /// These static accessors read the serialized values through the singleton Instance, so the
        /// instance must exist when they are used.
        /// </summary>
        public static int Target
        {
            get { return Instance.target; }
        }

        [SerializeField]
        private int targetLow = 30;
        public static int TargetLow
        {
            get { return Instance.targetLow; }
        }

        /// <summary>
        /// Frame-rate target used only by the lowestImpact mode.
        /// </summary>
        [SerializeField]
        private int targetLowest = 5;

        [SerializeField]
        private int targetOffscreen = 30;
        public static int TargetOffscreen
        {
            get { return Instance.targetOffscreen; }
        }

        /// <summary>
        /// When false in the editor, Start fixes the frame rate at 60 and frame-time checks are
        /// skipped, but forced mode changes still run the rendering updates in ApplyGraphicsMode.
        /// </summary>
        public bool enableInEditor = false;

        /// <summary>
        /// CheckEditorOverride compares this toggle with overrideModeLast, so the override mode is
        /// applied once each time the toggle turns on, not every frame.
        /// </summary>
        [SerializeField]
        private bool overrideMode = false;
        private bool overrideModeLast = false;
        [SerializeField]
        private GraphicsMode modeToOverrideWith;

        /// <summary>
        /// Seconds left before mode changes and frame-time checks may run.
        /// CheckGraphicsModeChangeAllowedState subtracts Time.deltaTime from it each frame, and
        /// this class only ever lowers it.
        /// </summary>
        [SerializeField]
        public float graphicsModeChangeNotAllowedTime = 5.0f;//no mode change max every seconds

        /// <summary>
        /// Mode requested through the non-forced path. Forced calls do not change it, so after
        /// lowestImpact it still names the mode to return to.
        /// </summary>
        [SerializeField]
        private GraphicsMode desiredGraphicsMode;
        /// <summary>
        /// Last mode applied by the mode switch in ApplyGraphicsMode.
        /// </summary>
        [SerializeField]
        private GraphicsMode graphicsMode;
        /// <summary>
        /// Pending flag set by non-forced requests and by device changes, and cleared when the
        /// desired mode is applied.
        /// </summary>
        private bool graphicsModeChanged = false;
        private bool lowestImpactModeActive = false;

        [SerializeField]
        private GameObject debugMenu;

        /// <summary>
        /// Ring buffer of recent Time.deltaTime values, sized in ResetFrameTimeArray to hold one
        /// check window of frames.
        /// </summary>
        private float[] frameTimes;
        private int frameTimesIndex = 0;
        private float frameTimeCheckTime = 0;
        private float frameTimeBackWithinLimitsTime;
        /// <summary>
        /// -1 means the average is not above the extreme limit; otherwise it holds the last
        /// reported multiple of that limit.
        /// </summary>
        private int countFrameTimeOutsideExtremeLimit = -1;

        [SerializeField]
        private int frameTimeCheckTimeFrameSec = 2;
        /// <summary>
        /// These scale the target frame time. At 60 fps the target is about 16.67 ms, the 1.25×
        /// limit is about 20.83 ms and the 2× extreme limit is about 33.33 ms.
        /// </summary>
        [SerializeField]
        private float targetFrameTimeLimitScaler = 1.25f;
        [SerializeField]
        private float targetFrameTimeLimitExtremeScaler = 2f;
        private float targetFrameTime, targetFrameTimeLimit, targetFrameTimeLimitExtreme;

        private bool frameTimeOutsideLimit = false, frameTimeOutsideExtremeLimit = false, checkingFrameTimeStability;

        /// <summary>
        /// Buffer length is the target frame rate times the check window, for example 60 × 2 = 120
        /// samples.
        /// </summary>
        private int framesPerFrameTimeCheck;

        void Start()
        {
            // ApplyGraphicsMode does not touch the frame rate in this case, so it is fixed here.
            if (!enableInEditor && Application.isEditor)
            {
                Application.targetFrameRate = 60;
            }

            // Forced, so it applies at once, even in the editor and before the countdown ends.
            UpdateDesiredGraphicsMode(GraphicsMode.normal, true);

            var keysForDebugActivation = new List<KeyControl>()
            {
                UnityEngine.InputSystem.Keyboard.current.leftCtrlKey,
                UnityEngine.InputSystem.Keyboard.current.leftAltKey,
                UnityEngine.InputSystem.Keyboard.current.cKey,
            };
            // Ctrl+Alt+C toggles the debug menu, which starts hidden.
            KeyboardShortcutManager.RunActionWithKeyCombination(EnableDebugMenu, keysForDebugActivation);
            debugMenu.SetActive(false);
            // A device change makes a later Update re-apply the desired mode, and that also
            // reconfigures the wheelbase LEDs in ApplyGraphicsMode.
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnMediatorDeviceChangedEvent;
            
            // In the editor without enableInEditor, ApplyGraphicsMode skips its own reset, so this
            // call builds the buffer from the fixed 60 fps.
            ResetFrameTimeArray();
        }

        private void OnMediatorDeviceChangedEvent(object sender, DeviceChangedEventArgs e)
        {
            graphicsModeChanged = true;
        }

        void Update()
        {
            // Mode logic runs first, so a mode applied this frame has already reset the frame-time
            // buffer before this frame is sampled.
            CheckAndUpdateGraphicsMode();
            CheckFrameTime();
        }

        private void CheckAndUpdateGraphicsMode()
        {
            // Each step returns true when it has handled the frame, which skips the later steps:
            // override switch-on first, then the countdown or pending-mode apply, then the idle
            // lowest-impact check.
            if (CheckEditorOverride())
            {
                return;
            }

            if (CheckGraphicsModeChangeAllowedState())
            {
                return;
            }

            CheckAndApplyLowestImpactModeIfNeeded();
        }
        
        private void CheckFrameTime()
        {
            if (Application.isEditor && !enableInEditor)
            {
                return;
            }

            // Frame times are not sampled until the startup countdown has run out.
            if (graphicsModeChangeNotAllowedTime > 0)
            {
                return;
            }
            
            // Each sample overwrites the oldest slot. Right after a reset the unused slots are
            // zero and count as zero in the average.
            frameTimes[frameTimesIndex] = Time.deltaTime;
            frameTimesIndex++;
                    
            if (frameTimesIndex >= framesPerFrameTimeCheck)
            {
                frameTimesIndex = 0;
            }
                    
            // Sampling goes on every frame, but the average is evaluated at most once per check
            // window.
            if (Time.time - frameTimeCheckTime < frameTimeCheckTimeFrameSec)
            {
                return;
            }

            frameTimeCheckTime = Time.time;
            float frameTimeAvg = frameTimes.Average();
            float frameTimeAvgMs = frameTimeAvg * 1000;
                    
            // Recovery needs two checks. The first under-limit check after a breach starts a
            // stability timer, and "within limit" is reported only at a later check more than one
            // window after it.
            if (frameTimeAvg < targetFrameTimeLimit)
            {
                if (!frameTimeOutsideLimit)
                {
                    return;
                }

                if (!checkingFrameTimeStability)
                {
                    checkingFrameTimeStability = true;
                    frameTimeBackWithinLimitsTime = Time.time;
                    return;
                }

                if (!(Time.time - frameTimeBackWithinLimitsTime > frameTimeCheckTimeFrameSec))
                {
                    return;
                }

                frameTimeOutsideLimit = false;
                checkingFrameTimeStability = false;
                countFrameTimeOutsideExtremeLimit = -1;
                ErrorInformer.AddMessage("Frame time within limit");
            }
            else
            {
                // The over-limit message appears only on entering that state, and staying over the
                // limit cancels any recovery timer in progress.
                if (!frameTimeOutsideLimit)
                {
                    ErrorInformer.AddMessage($"Frame time outside limit of {targetFrameTimeLimit*1000:F2}ms | {frameTimeAvgMs:F2}ms - {1000/frameTimeAvgMs:F0}fps");
                }
                frameTimeOutsideLimit = true;
                checkingFrameTimeStability = false;
            }
                    
            if (frameTimeAvg > targetFrameTimeLimitExtreme)
            {
                // Counts whole multiples of the extreme limit in the average; for example, 70 ms /
                // 33.33 ms gives 2. A message is added only when this count changes, so steady
                // slowness is not reported every window.
                var newCount = (int)(frameTimeAvg / targetFrameTimeLimitExtreme);
                if (newCount != countFrameTimeOutsideExtremeLimit)
                {
                    countFrameTimeOutsideExtremeLimit = newCount;
                    ErrorInformer.AddMessage($"Frame time outside extreme limit of {targetFrameTimeLimitExtreme*1000:F2}ms | {frameTimeAvgMs:F2}ms - {1000/frameTimeAvgMs:F0}fps");
                }
            }
            else
            {
                countFrameTimeOutsideExtremeLimit = -1;
            }
        }

        private void ResetFrameTimeArray()
        {
            // Buffer size and limits are recomputed from the current Application.targetFrameRate,
            // so this must run after that value is set.
            framesPerFrameTimeCheck = Application.targetFrameRate * frameTimeCheckTimeFrameSec;
            frameTimes = new float[framesPerFrameTimeCheck];
            frameTimesIndex = 0;
            targetFrameTime = 1f / Application.targetFrameRate;
            targetFrameTimeLimit = targetFrameTime * targetFrameTimeLimitScaler;
            targetFrameTimeLimitExtreme = targetFrameTime * targetFrameTimeLimitExtremeScaler;
        }

        private bool CheckEditorOverride()
        {
            // Only turning the override on applies a mode. Turning it off just records the state,
            // and normal logic resumes on the same frame.
            if (overrideMode != overrideModeLast)
            {
                overrideModeLast = overrideMode;
                if (overrideMode)
                {
                    UpdateDesiredGraphicsMode(modeToOverrideWith, true);
                    return true;
                }
            }

            return false;
        }

        private bool CheckGraphicsModeChangeAllowedState()
        {
            // Returning true during the countdown also skips the lowest-impact check.
            if (graphicsModeChangeNotAllowedTime > 0)
            {
                graphicsModeChangeNotAllowedTime -= Time.deltaTime;
                return true;
            }

            // Once the countdown is over, this applies the pending desired mode and clears the
            // flag.
            if (graphicsModeChanged && graphicsModeChangeNotAllowedTime <= 0)
            {
                graphicsModeChanged = false;
                ApplyGraphicsMode(desiredGraphicsMode);

                return true;
            }

            return false;
        }

        private void CheckAndApplyLowestImpactModeIfNeeded()
        {
            // Lowest-impact needs all of these: desired mode lowImpact or offscreen, no sim
            // running, LED idle effect off, idle rendering inactive, window not on top, and either
            // no display or its backlight off.
            var inLowImpactMode = desiredGraphicsMode == GraphicsMode.lowImpact ||
                                  desiredGraphicsMode == GraphicsMode.offscreen;
            if (!lowestImpactModeActive && inLowImpactMode && !GlobalData.IsASimRunning && LedMediatorMaster.GetCurrentIdleEffect() == DeviceIdleModeEffect.Off &&
                !LedMediatorMaster.RenderIdleMode && !RaceHubWindowHandler.CheckIfTopWindow() &&
                (MediatorDisplayMaster.RenroTorDisplay == null ||
                 !MediatorDisplayMaster.RenroTorDisplay.BacklightState))
            {
                if (!Application.isEditor)
                {
                    // Forced, so desiredGraphicsMode keeps the lowImpact or offscreen value to
                    // return to. This mode is never entered in the editor.
                    UpdateDesiredGraphicsMode(GraphicsMode.lowestImpact, true);
                }
            }
            else if (GlobalData.IsASimRunning && lowestImpactModeActive)
            {
                // When a sim starts, the stored desired mode is requested again without forcing
                // and is applied on the next Update through the pending flag.
                UpdateDesiredGraphicsMode(desiredGraphicsMode, false);
            }
        }



        void EnableDebugMenu()
        {
            ErrorInformer.AddMessage("Credits Time!");
            debugMenu.SetActive(!debugMenu.activeSelf);
        }
        
        /// <summary>
        /// With force, the mode applies immediately in any environment and desiredGraphicsMode is
        /// left unchanged. Without force, the mode is stored for later, and in the editor the
        /// request is ignored entirely.
        /// </summary>
        public void UpdateDesiredGraphicsMode(GraphicsMode mode, bool force = false)
        {
            if (Application.isEditor && !force)
            {
                return;
            }

            if (force)
            {
                ApplyGraphicsMode(mode);
                return;
            }

            graphicsModeChanged = true;
            desiredGraphicsMode = mode;
        }

        void ApplyGraphicsMode(GraphicsMode mode)
        {
            // This global switch pins the mode to normal whatever was requested.
            if (GraphicsOptimization.disableOptimization)
            {
                mode = GraphicsMode.normal;
            }

            // Cleared first, so that only the lowestImpact case leaves it set.
            lowestImpactModeActive = false;

            if (!Application.isEditor || enableInEditor)
            {
                ErrorInformer.AddMessage("Changing graphics mode to " + mode.ToString());
                switch (mode)
                {
                    // The three reduced modes set graphicsUpdateNotNeeded and normal clears it.
                    case GraphicsMode.lowImpact:
                        Application.targetFrameRate = targetLow;
                        QualitySettings.vSyncCount = 0;
                        GraphicsOptimization.graphicsUpdateNotNeeded = true;
                        break;
                    case GraphicsMode.normal:
                        int syncCount = 0;
                        Application.targetFrameRate = target;
                        QualitySettings.vSyncCount = syncCount;
                        GraphicsOptimization.graphicsUpdateNotNeeded = false;
                        break;
                    case GraphicsMode.offscreen:
                        Application.targetFrameRate = targetOffscreen;
                        QualitySettings.vSyncCount = 0;
                        GraphicsOptimization.graphicsUpdateNotNeeded = true;
                        break;
                    case GraphicsMode.lowestImpact:
                        lowestImpactModeActive = true;
                        Application.targetFrameRate = targetLowest;
                        QualitySettings.vSyncCount = 0;
                        GraphicsOptimization.graphicsUpdateNotNeeded = true;
                        break;
                }

                graphicsMode = mode;
                
                // The buffer and limits follow the new frame rate; for example, lowImpact at 30
                // fps with a 2 s window gives 60 samples and a limit of about 41.67 ms.
                ResetFrameTimeArray();
            }
            
            // These rendering updates run even in the editor when enableInEditor is false.
            DeviceRenderingDirector.UpdateSyncCountActual();
            CameraRenderer.UpdateRenderingCamSetup();    
            
            // Wheelbase LED setup is skipped while the application is quitting.
            if (ApplicationQuitManager.IsQuitting)
            {
                return;
            }
            
            var wheelbase = WheelbaseDataMediator.GetCurrentRenroTorWheelbase();
            if (wheelbase != null)
            {
                LedMediatorWheelbase.SetUpForNewWheelbase(wheelbase);
            }
        }
    }
}
