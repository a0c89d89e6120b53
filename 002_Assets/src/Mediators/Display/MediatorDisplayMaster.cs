/*
 * Singleton MonoBehaviour that tracks the attached display device and prepares camera frames for
 * it. Awake subscribes to device changes, and the handler only sets a flag. Update later turns
 * that flag into a coroutine that adopts or drops the display, applies the current profile and
 * rebuilds the touch input service. Start builds a column-to-row pixel index map and registers a
 * render callback that schedules a colour conversion job on each frame. Static accessors expose
 * instance state, such as the double buffer, converted colours, index map, timing data and test
 * flags, through SingletonMonoBehaviour.Instance, so they need the singleton to exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using MyBox;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.Devices.Display;
using Race_Hub_Scripts.MelteNo;
using ServicesAndManagers;
using Unity.Jobs;
using UnityEngine;

namespace Mediators.Display
{
    public class MediatorDisplayMaster : SingletonMonoBehaviour<MediatorDisplayMaster>
    {
        [SerializeField] public bool TestDisplayRenderTransmission = false;
        [SerializeField] public bool TestDisplayRenderTransmissionOnce = false;
        [SerializeField] public bool NoImageTransmission = false;
        [SerializeField] public bool LogImagePrepTimes = false;
        [SerializeField] public bool LogTransmitTimes = false;

        [SerializeField] private TouchInputService touchInputService = null;

        [SerializeField] private bool enableTouchVisualizer = false;

        [SerializeField, ConditionalField("enableTouchVisualizer")]
        private TouchInputVisualizer touchInputVisualizer = null;

        // Double buffer to allow for transmiting while another image is being generated
        private DoubleBuffer<byte> doubleBuffer = new(new byte[bufferSize * 2]);
        public int displayTransmissionWaitTimeBetweenParts = 10;
        /// <summary>
        /// Transmission code reaches the buffer through this static property, so it always refers
        /// to the singleton's instance field.
        /// </summary>
        public static DoubleBuffer<byte> DoubleBuffer => SingletonMonoBehaviour<MediatorDisplayMaster>.Instance.doubleBuffer;

        public static double transmitTimeLastImage = 0;
        public static UInt32 timeSinceLastDisplayBufferSwap = 0;
        public static int displayBufferSelect = 0;
        public static DateTime TimeLastImageProcessed;
        public static DateTime TimeLastDisplayTransmissionStart;
        public static DateTime TimeLastDisplayTransmissionEnd;
        public static TimeSpan TimeSpanLastDisplayTransmissionEnd = TimeSpan.Zero;
        public static UInt32 FrameCount = 0;

        /// <summary>
        /// 800 x 480 gives 384,000 pixels. The double buffer holds bufferSize * 2 bytes, which is
        /// two bytes per pixel, matching the single ushort per pixel in convertedColors.
        /// </summary>
        const int bufferWidth = 800;
        const int bufferHeigth = 480;
        const int bufferSize = bufferWidth * bufferHeigth;
        Color[] texture2DColors = new Color[bufferSize];
        private Texture2D _texture2D;
        private Rect renderTextureRect;

        public static RenroTorDisplay RenroTorDisplay => SingletonMonoBehaviour<MediatorDisplayMaster>.Instance.renroTorDisplay;

        private RenroTorDisplay renroTorDisplay;

        [Unity.Collections.LowLevel.Unsafe.NativeDisableContainerSafetyRestriction]
        Unity.Collections.NativeArray<Color32> _nativeArray;
        private Stopwatch _stopwatch = new Stopwatch();
        private ushort[] convertedColors;
        public static ushort[] ConvertedColors => SingletonMonoBehaviour<MediatorDisplayMaster>.Instance.convertedColors;

        private UnityEngine.Rendering.AsyncGPUReadbackRequest currentReadbackRequest;
        private bool usingNativeArray = false;
        private int frameCountLastRequest;

        private long[] times = new long[10];
        private int[] indexMap;
        public static int[] IndexMap => SingletonMonoBehaviour<MediatorDisplayMaster>.Instance.indexMap;
        public static Stopwatch Stopwatch => SingletonMonoBehaviour<MediatorDisplayMaster>.Instance._stopwatch;
        public static long[] Times => SingletonMonoBehaviour<MediatorDisplayMaster>.Instance.times;
        private Stopwatch _stopwatchTimeBetweenFrames = new Stopwatch();

        private void Awake()
        {
            GlobalDeviceManager.DeviceChangedEvent += OnDeviceChangedEvent;
            FrameCount = 0;
        }

        private void Start()
        {
            // The map lists pixels column by column and stores each one's row-major index. For
            // example, i = 0 gives 0, i = 1 (x = 0, y = 1) gives 800, and i = 480 (x = 1, y = 0)
            // gives 1.
            indexMap = new int[bufferSize];
            int i = 0;
            for (int x = 0; x < bufferWidth; x++)
            {
                for (int y = 0; y < bufferHeigth; y++)
                {
                    int index = y * bufferWidth + x;
                    indexMap[i] = index;
                    i++;
                }
            }

            convertedColors = new ushort[indexMap.Length];

            // This is a default-constructed job, which stays in the field until the first frame
            // replaces it.
            displayConversionJob = new QuavaVex.Services.Display.DisplayConversionJob();

            // Every asynchronously rendered frame from the display camera arrives here as a native
            // Color32 array and is passed on for conversion.
            CameraRendering.CameraRenderer.AddAsyncRenderAction((cam, index) =>
            {
                ConvertImageAndSendToDisplay(cam.buffer.GetNativeArray(index));
            }, CameraRendering.CameraRendererCameraIdentifier.RTTDisplay);
        }

        private void FixedUpdate()
        {
            // The touch service is advanced at the fixed physics rate rather than once per
            // rendered frame.
            touchInputService.FixedUpdate();
        }

        private void Update()
        {
            // The device event only sets a flag, so the coroutine always starts from Update on the
            // main loop. Several events before the next Update lead to one coroutine run.
            if (_displayChangeDetected)
            {
                _displayChangeDetected = false;
                StartCoroutine(CO_SetRenroTorSportsDisplay());
            }
            if (renroTorDisplay == null)
            {
                return;
            }

            // The logging flag is copied into the communication service only when the two differ.
            if (!LogTransmitTimes.Equals(renroTorDisplay.DisplayCommunicationService.logTransmitTimes))
            {
                renroTorDisplay.DisplayCommunicationService.logTransmitTimes = LogTransmitTimes;
            }

            // The status request is issued on every frame while a display is held.
            renroTorDisplay.DisplayCommunicationService.GetStatusWithAction(true);
        }

        IEnumerator CO_SetRenroTorSportsDisplay()
        {
            var display = GlobalDeviceManager.GetAllDevicesOfType<RenroTorDisplay>(false);

            // With no display present, a previously held one is reported as removed and its touch
            // input is disposed. The reference is cleared so Update stops using it.
            if (display.Count == 0)
            {
                if (renroTorDisplay != null)
                {
                    GlobalDeviceManager.OnMediatorDeviceChangedEvent(renroTorDisplay, DeviceChangedEventType.Removed);

                    touchInputService.Dispose();

                    renroTorDisplay = null;
                }

                yield break;
            }

            // If the first display found has the same hash id as the current one, nothing is
            // redone.
            if (renroTorDisplay != null && display[0].GetDeviceHashId() == renroTorDisplay.GetDeviceHashId())
            {
                yield break;
            }

            renroTorDisplay = display[0];
            ApplyCurrentProfileToDisplay();

            // Wait for profile to be applied
            var profileApplied = false;
            // The dummy command's callback runs when the queue reaches it, so the loop below waits
            // until the commands queued before it, including those from
            // ApplyCurrentProfileToDisplay, have been processed.
            renroTorDisplay.DisplayCommunicationService.AddDummyCommandToQueue(() => profileApplied = true);

            // The wait also ends if the display disconnects or the reference becomes null, so a
            // lost device does not hold the coroutine forever.
            while (!profileApplied && (renroTorDisplay?.connected ?? false))
            {
                yield return new WaitForEndOfFrame();
            }

            // Only send current profile if no saved one exists
            ProfileManagement.ProfileManagerHandler.Display.UpdateOrAddProfile(ProfileManagement.ProfileManagerHandler.Display.GetCurrentProfile(), false);

            // The old touch service is disposed before a new one bound to the newly adopted
            // display replaces it.
            touchInputService.Dispose();
            touchInputService = new TouchInputService(renroTorDisplay);

            if (Application.isEditor && enableTouchVisualizer)
            {
                touchInputVisualizer.SubscribeToDisplayMediatorInput();
            }

            // Listeners receive Added only if the display is still connected after the wait.
            if (renroTorDisplay?.connected ?? false)
            {
                GlobalDeviceManager.OnMediatorDeviceChangedEvent(renroTorDisplay, DeviceChangedEventType.Added);
            }
        }

        bool _displayChangeDetected = false;
        private void OnDeviceChangedEvent(object sender, Race_Hub_Scripts.Events.DeviceChangedEventArgs e)
        {
            // Only display-type changes schedule the coroutine, and all other device types are
            // ignored.
            if(e.deviceIdentifier.DeviceType == SimDeviceType.Display)
            {
                _displayChangeDetected = true;
            }
        }

        void ApplyCurrentProfileToDisplay()
        {
            var dataHandler = ProfileManagement.ProfileManagerHandler.Display.GetCurrentProfile();
            // The device brightness is read on a 0 to 1000 scale and normalized so it can be
            // compared with the profile's normalized value.
            var value = renroTorDisplay.Brightness;

            var value01 = NormalizationUtil.GetNormalizedValue(value, 0, 1000);

            var profile = dataHandler.GetSerializablesSingle();

            // Brightness is sent only when the backlight is on in the profile and the values
            // differ by more than 0.001. The outgoing value is mapped into 1 to 1000 rather than 0
            // to 1000.
            if (Math.Abs(profile.displayBrightness - value01) > 0.001 && profile.displayBacklightState == true)
            {
                var valueOut = (ushort)NormalizationUtil.GetRawValue(profile.displayBrightness, 1, 1000, true);

                renroTorDisplay.DisplayCommunicationService.SetDisplayBrightnessWithAction(valueOut);
            }
            else if (value > 0 && profile.displayBacklightState == false)
            {
                renroTorDisplay.DisplayCommunicationService.SetDisplayBacklightStateWithAction(false);
            }
        }

        Unity.Jobs.JobHandle _displayConversionJobHandle;
        QuavaVex.Services.Display.DisplayConversionJob displayConversionJob;
        private void ConvertImageAndSendToDisplay(Unity.Collections.NativeArray<Color32> colors)
        {
            // Frames are processed only while playing, and only while one of the two test
            // transmission flags is set.
            if (!Application.isPlaying)
                return;

            if (!TestDisplayRenderTransmission && !TestDisplayRenderTransmissionOnce)
                return;

            var renroTorDisplay = RenroTorDisplay;
            // A missing, disconnected or not-ready display makes the frame be skipped rather than
            // queued.
            if (renroTorDisplay == null || !renroTorDisplay.connected || !renroTorDisplay.ReadyToTransmitImages)
                return;

            // Complete blocks until the previous conversion finishes, so at most one conversion
            // job runs at a time and the next job never overlaps it.
            if (!_displayConversionJobHandle.IsCompleted)
            {
                _displayConversionJobHandle.Complete();
            }

            // The array is kept in a field so it stays referenced for the job that reads it.
            _nativeArray = colors;

            displayConversionJob = new QuavaVex.Services.Display.DisplayConversionJob(_nativeArray);
            _displayConversionJobHandle = displayConversionJob.Schedule();

            // The stopwatch is reset without being started, so it holds zero until something else
            // starts it.
            _stopwatchTimeBetweenFrames.Reset();
        }

        public static ColorBuffer<byte> GetBufferForTransmission()
        {
            return SingletonMonoBehaviour<MediatorDisplayMaster>.Instance.doubleBuffer.GetBufferForTransmission();
        }

        /// <summary>
        /// Returns the milliseconds since the stopwatch was last restarted and starts a new lap, so
        /// consecutive calls time consecutive stages.
        /// </summary>
        public static long GetStopwatchMillisecondsAndRestart(Stopwatch stopwatch)
        {
            var time = stopwatch.ElapsedMilliseconds;
            stopwatch.Restart();

            return time;
        }

        /// <summary>
        /// Subscriptions go to a static list on TouchInputService, so they survive the touch
        /// service being disposed and recreated when the display changes.
        /// </summary>
        public static void SubscribeToTouchInput(Action<TouchInput> action)
        {
            TouchInputService.AddActionToList(action);
        }

        public static void UnsubscribeFromTouchInput(Action<TouchInput> action)
        {
            TouchInputService.RemoveActionFromList(action);
        }

        public static bool GetTestDisplayRenderTransmission()
        {
            return SingletonMonoBehaviour<MediatorDisplayMaster>.Instance.TestDisplayRenderTransmission;
        } 
        public static bool GetTestDisplayRenderTransmissionOnce()
        {
            return SingletonMonoBehaviour<MediatorDisplayMaster>.Instance.TestDisplayRenderTransmissionOnce;
        } 
        public static bool GetNoImageTransmission()
        {
            return SingletonMonoBehaviour<MediatorDisplayMaster>.Instance.NoImageTransmission;
        }        
        public static bool GetLogImagePrepTimes()
        {
            return SingletonMonoBehaviour<MediatorDisplayMaster>.Instance.LogImagePrepTimes;
        } 
        public static bool GetLogTransmitTimes()
        {
            return SingletonMonoBehaviour<MediatorDisplayMaster>.Instance.LogTransmitTimes;
        } 
        /// <summary>
        /// Lets other code clear or set the one-shot test flag that gates frame conversion in
        /// ConvertImageAndSendToDisplay.
        /// </summary>
        public static void SetTestDisplayRenderTransmissionOnce(bool value)
        {
            SingletonMonoBehaviour<MediatorDisplayMaster>.Instance.TestDisplayRenderTransmissionOnce = value;
        }
    }
}
