/*
 * Decides each frame when device cameras render. A pending display sync triggers one full render
 * pass, and the always actions run every frame with a counter that cycles through the sync slots.
 * Nothing runs until the photosensitivity warning has been accepted. CameraRenderer registers its
 * SYNC and TICK rendering here and reports back through PostRender and PostRenderAlways. Because
 * only PostRender clears the pending sync, the sync actions run again each frame until the pass
 * finishes.
 */
using System;
using System.Collections.Generic;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using UnityEngine;

namespace CameraRendering
{
    /// <summary>
    /// Because the device polling rate is way higher then the sim sdk return rate do not bind the render of devices to the syncs.
    /// Without this class the sim directly renders on every new sync.
    /// As soon as it is used the new sync will keep track but not call the update internally anymore.
    /// </summary>
    public class DeviceRenderingDirector : ServicesAndManagers.SingletonMonoBehaviour<DeviceRenderingDirector>
    {
        /// <summary>
        /// Set by OnDisplaySync and cleared only when CameraRenderer reports that the sync pass has
        /// finished.
        /// </summary>
        private bool renderThisFrame = false;

        public static int FrameCount { get; private set; }

        List<System.Action> actionsRender = new List<System.Action>();
        List<System.Action<int>> actionsRenderAlways = new List<System.Action<int>>();
        List<System.Action> actionsPostRender = new List<System.Action>();
        List<System.Action> actionsPostRenderAlways = new List<System.Action>();
        /// <summary>
        /// Slot count before frame-rate scaling; Start replaces it with the value from settings.
        /// </summary>
        [SerializeField] private int RenderAlwaysSyncCount = 2;

        /// <summary>
        /// Effective slot count used for cycling.
        /// </summary>
        private int renderAlwaysSyncCountActual = 0;
        private int RenderAlwaysSyncCountCurrent = 0;

        /// <summary>
        /// When set, every frame counts as a display sync.
        /// </summary>
        [SerializeField] bool ignoreSync = false;

        private bool photosensitivityWarningAccepted = false;

        private void Awake()
        {
            renderAlwaysSyncCountActual = RenderAlwaysSyncCount;
        }

        void Start()
        {
            var count = SettingsManager.GetIntSetting(RaceHubSettingsInt.DeviceRenderingSyncCount);
            count = ValidateSettingsSyncCount(count);

            photosensitivityWarningAccepted = SettingsManager.GetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted);
            SettingsManager.RaceHubSettingChangedEvent += OnRaceHubSettingsChanged;
            
            // The settings value replaces the serialized one. The effective count is derived from
            // it before CameraRenderer rebuilds its buckets.
            RenderAlwaysSyncCount = count;
            UpdateSyncCountActual();
            CameraRenderer.UpdateRenderingCamSetup();
            CameraRenderer.AddRenderDoneActionTick(PostRenderAlways);
            CameraRenderer.AddRenderDoneActionSync(PostRender);
        }

        private void Update()
        {
            FrameCount = Time.frameCount;
            if (ignoreSync)
            {
                OnDisplaySync();
            }

            CheckAndHandleRender();
        }

        private static int ValidateSettingsSyncCount(int countFromSettings)
        {
            // Out-of-range values are written back to settings; a stored 15 becomes 10.
            int clampedValue = System.Math.Clamp(countFromSettings, 0, 10);
            if (clampedValue != countFromSettings)
            {
                SettingsManager.SetIntSetting(RaceHubSettingsInt.DeviceRenderingSyncCount, clampedValue);
            }

            return clampedValue;
        }

        private void OnRaceHubSettingsChanged(object sender, RaceHubSettingChangedEventArgs args)
        {
            if (!args.Setting.Equals(RaceHubSettingsBool.PhotosensitivityWarningAccepted))
            {
                return;
            }
            
            // After acceptance the handler unsubscribes, so later changes to this setting do not
            // stop rendering again.
            if ((bool)args.Value)
            {
                photosensitivityWarningAccepted = true;
                SettingsManager.RaceHubSettingChangedEvent -= OnRaceHubSettingsChanged;
            }
        }

        void CheckAndHandleRender()
        {
            if (!photosensitivityWarningAccepted)
            {
                return;
            }
            
            if (renderThisFrame)
            {
                ActionUtil.RunActionList(actionsRender);
            }

            UpdateSyncCountActual();
            // A scaled count of 0 is raised to 1.
            if (renderAlwaysSyncCountActual < 1)
            {
                renderAlwaysSyncCountActual = 1;
            }
            // Example with 3 slots: on successive frames the counter goes 1, 2, 0, 1, 2, 0, and
            // that value is passed to the always actions.
            RenderAlwaysSyncCountCurrent += 1;
            
            if (RenderAlwaysSyncCountCurrent >= renderAlwaysSyncCountActual)
            {
                RenderAlwaysSyncCountCurrent = 0;
            }
            ActionUtil.RunActionListWithArguments<int>(actionsRenderAlways, RenderAlwaysSyncCountCurrent);
        }

        void PostRender()
        {
            ActionUtil.RunActionList(actionsPostRender);
            renderThisFrame = false;
        }

        void PostRenderAlways()
        {
            ActionUtil.RunActionList(actionsPostRenderAlways);
        }

        public static void UpdateSyncCountActual()
        {
            // Whole-number ratio of the FPS target to the frame rate; any value below 1, such as
            // from a targetFrameRate of -1, counts as 1. Example: a target of 120 at 60 fps gives
            // 2, so a configured count of 4 becomes 2.
            var syncToFPS = Optimization.FPSTarget.Target / Application.targetFrameRate;
            if(syncToFPS < 1)
            {
                syncToFPS = 1;
            }
            Instance.renderAlwaysSyncCountActual = Instance.RenderAlwaysSyncCount / syncToFPS;
        }

        public static void OnDisplaySync()
        {
            Instance.renderThisFrame = true;
        }

        public static void AddRenderAction(System.Action action)
        {
            Instance.actionsRender.Add(action);
        }

        public static void AddRenderAlwaysAction(System.Action<int> action)
        {
            Instance.actionsRenderAlways.Add(action);
        }

        public static void addPostRenderAction(System.Action action)
        {
            Instance.actionsPostRender.Add(action);
        }

        public static void addPostRenderAlwaysAction(System.Action action)
        {
            Instance.actionsPostRenderAlways.Add(action);
        }

        public static int GetSyncCount()
        {
            // Never returns less than 1, so callers can use it as a modulo divisor.
            var count = Instance.renderAlwaysSyncCountActual;
            if (count < 1)
            {
                count = 1;
            }
            return count;
        }

        public static int GetSyncCurrent()
        {
            return Instance.RenderAlwaysSyncCountCurrent;
        }
    }
}
