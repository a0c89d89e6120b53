/*
 * Turns simulation state into per-LED colors for a connected steering wheel on every frame and
 * hands the result to a double buffer that the communication side reads for transmission. Colors
 * are layered by numeric priority. Base colors, pixels sampled from the wheel render camera's
 * readback, game-data handlers kept per composite, pressed-input colors, rev (RPM) LED tweens and
 * shared-memory colors each write at their own level, and later passes defer to higher levels
 * already in the buffer. Device events and wheel LED-data events only raise flags or rebind the
 * active wheel. Update consumes those flags, advances a shared tween clock and calls
 * RenderColorsToDevice, which picks a pass sequence from the mediator state, applies zone
 * brightness, swaps the buffer and requests transmission. SetUpForNewWheel must run before
 * rendering, because it builds the buffer, the pixel index map and the priority lists that every
 * pass reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CameraRendering;
using Display;
using Display.Profile;
using Mediators.Display;
using Mediators.SteeringWheel;
using ProfileManagement;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SimData.Translation_Objects.GameDataWrapper;
using Race_Hub_Scripts.Services.SteeringWheel;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using Range = System.Range;
using Random = UnityEngine.Random;

namespace Mediators.LedRendering
{
    // This class handles rendering the simulation information to the steering wheels in the form of colors
    // One instance of a steering wheel is present that is called 'steeringWheel', through this instance we can always access the wheel object
    // In Update of this script all the values in the steeringWheel will be send to the device. to do this the script gets the texture from the wheel render camera
    // clears the data from the last frame and loops through all the leds every frame to see what colors should be set

    public class LedMediatorSteeringWheel : SingletonMonoBehaviour<LedMediatorSteeringWheel>
    {
        /// <summary>
        /// Material whose main texture is replaced by the point-filtered preview texture built in
        /// SetUpForNewWheel; the preview is only redrawn while DebugManager.IsDebugging is set.
        /// </summary>
        [SerializeField] private Material materialrenderVizualization;

        [SerializeField] private double minSumOfColorChannels = 0.23;
        /// <summary>
        /// Preview texture sized to the wheel render texture; the old one is destroyed before a new
        /// one is created on each wheel setup.
        /// </summary>
        private Texture2D _texture2D;
        /// <summary>
        /// Multipliers applied to wheelLedMap coordinates when plotting preview pixels, e.g. a
        /// scale of 0.5 on both axes puts an LED mapped at (40,20) at preview pixel (20,10).
        /// </summary>
        [SerializeField] private float scalerWheelMapX = 1f;
        [SerializeField] private float scalerWheelMapY = 1f;
        /// <summary>
        /// Per-channel threshold for render-texture samples: a sample whose red, green and blue are
        /// all below these channels is forced to black.
        /// </summary>
        [SerializeField] private Color clearColor;

        /// <summary>
        /// CPU-side copy of the wheel camera's latest readback, width*height pixels laid out row by
        /// row; indexMap entries are flat indices into it. It is filled from the async render
        /// callback registered in Start.
        /// </summary>
        [NativeDisableContainerSafetyRestriction]
        private NativeArray<Color32> _nativeArray;
        /// <summary>
        /// Per-LED flat pixel index for the current wheel's layout, indexed by HIO_LED.Index; it
        /// refers to the array that CreateIndexMapForWheelLayout stored on the matched layout.
        /// </summary>
        private int[] indexMap;

        /// <summary>
        /// Layouts configured in the inspector; each pairs a wheel layout type, the device classes
        /// it applies to and a display flag with per-LED pixel coordinates and an offset.
        /// </summary>
        [SerializeField] private SteeringWheelLayoutAndLedMap[] WheelLedMaps;

        /// <summary>
        /// Effective state chosen on each render frame by CheckMediatorState; it decides which
        /// color passes run.
        /// </summary>
        [SerializeField] private LedMediatorState mediatorState = LedMediatorState.Game;
        /// <summary>
        /// Length of the shared tween clock cycle in seconds; tweenTimeCurrent is the 0..1 fraction
        /// of the way through the current cycle.
        /// </summary>
        [SerializeField] private float tweenRunTime = 10f;
        [SerializeField] private float tweenTimeCurrent = 10f;
        [SerializeField] private float timeSinceLastReset = 0f;

        /// <summary>
        /// Zone brightness multipliers read from the LED profile in OnProfileChange and applied
        /// just before each buffer swap.
        /// </summary>
        public static float brightnessRpmLeds = 1f;
        public static float brightnessButtonLeds = 1f;
        public static float brightnessFlagLeds = 1f;

        /// <summary>
        /// Wheel currently rendered and transmitted; when it is null, RenderColorsToDevice returns
        /// before any pass runs.
        /// </summary>
        private RenroTorSteeringWheel steeringWheel;
        [SerializeField] private SteeringWheelLayoutAndLedMap currentWheelLedMaps;

        /// <summary>
        /// Debug-only priorities keyed by an LED index into HIODevice.LEDs; each key is resolved to
        /// that LED's outermost composite.
        /// </summary>
        [FormerlySerializedAs("gameDataPriorities")]
        [SerializeField] private List<SerializableKeyValuePair<int, List<LedColorPriorityHandler>>> gameDataPrioritiesDebug;

        /// <summary>
        /// Static so other code can read it; copied from the wheel's LED data holder when Update
        /// handles a control mode change, and it selects between the user and auto RPM priority
        /// lists.
        /// </summary>
        public static RpmLedControlMode RpmLedControlMode;
        public static bool OSPBlinkEnabled;
        /// <summary>
        /// Direct lights each rev LED fully once rpm reaches its ActiveLimit; Smooth hands the raw
        /// rpm to a tween whose range runs from the previous LED's limit to its own.
        /// </summary>
        [SerializeField] private RpmLedRenderMode _rpmLedRenderMode;

        /// <summary>
        /// Values used in the menu state when no sim is running: the rpm shown on the rev LEDs, a
        /// forced pit limiter blink, and the flag pattern and flag shown on the flag LEDs.
        /// </summary>
        public static float RpmLedDemoVal;
        public static bool RpmLedDemoPitLimiter;
        public static FlagLightSetupItemHandler FlagLedDemoItemHandler;
        public static FIA_Flags FlagLedDemoIdentifier;

        /// <summary>
        /// User rev LED handlers built from HIODevice.LEDsRPM, one per LED group, each holding an
        /// active, a blink and a pit limiter color handler.
        /// </summary>
        private List<RpmLedColorPriorityHandler> _rpmLedPriorities = new List<RpmLedColorPriorityHandler>();
        /// <summary>
        /// Same structure built from the LED data holder's auto-control group; used in the Preset
        /// and SimControl control modes.
        /// </summary>
        private List<RpmLedColorPriorityHandler> _rpmLedPrioritiesAutoMode = new List<RpmLedColorPriorityHandler>();

        /// <summary>
        /// Replaced by SetClearColorArray with an array of width*height entries, since
        /// Texture2D.SetPixels needs one color per pixel of the texture.
        /// </summary>
        private Color[] clearTextureColorArr = { Color.black };
        /// <summary>
        /// Filled by GetSimHubLedsColors: 15 Color32 values take 60 bytes and 6 take 24, which are
        /// the byte counts copied from shared memory.
        /// </summary>
        private Color32[] _ledColorsSimHubRev = new Color32[15];
        private Color32[] _ledColorsSimHubFlag = new Color32[6];

        /// <summary>
        /// One priority list per LED-bearing composite, kept sorted from highest to lowest level;
        /// SetColorsFromGameDataPriorities lets the first active entry color the composite.
        /// </summary>
        private Dictionary<IHumanInterfaceObjectComposite, List<LedColorPriorityHandler>> _dictGameDataPriorities;
                                                                                              
        /// <summary>
        /// Holds a working half and a transmission half for the current wheel; passes write into it
        /// during the frame, and SwapBuffer hands the finished colors to GetBufferForTransmission.
        /// </summary>
        private LedColorDoubleBuffer _ledColorDoubleBuffer;

        /// <summary>
        /// Current working half of _ledColorDoubleBuffer; it has to be fetched again after every
        /// swap.
        /// </summary>
        private LedColorBuffer _ledColorBuffer;

        /// <summary>
        /// Double buffers for the other wheels when renderToAllWheels is on, keyed by device hash
        /// id so GetBufferForTransmission can find them.
        /// </summary>
        private readonly Dictionary<int, LedColorDoubleBuffer> dictDoubleBuffers = new();

        private static readonly Array WheelTypes = Enum.GetValues(typeof(SimDeviceWheelType));


        /// <summary>
        /// All device classes except the last one
        /// </summary>
        private static readonly SimDeviceClass[] WheelClasses = Enum.GetValues(typeof(SimDeviceClass)).Cast<SimDeviceClass>().ToArray()[..^1];

        /// <summary>
        /// Layout lookup by wheel type, device class and display flag, filled in Start; used when
        /// rendering to the extra wheels.
        /// </summary>
        private readonly Dictionary<WheelIdentifierRecord, SteeringWheelLayoutAndLedMap> dictWheelMaps = new();
        /// <summary>
        /// One render-only buffer per distinct wheel identifier, so wheels of the same kind share a
        /// single texture sample per frame.
        /// </summary>
        private readonly Dictionary<WheelIdentifierRecord, LedColorDoubleBuffer> dictDoubleBuffersRenderOnly = new();


        /// <summary>
        /// True when rev or flag LED colors come from the shared-memory source read by
        /// GetSimHubLedsColors instead of local rendering.
        /// </summary>
        private bool useSimHubForRevLeds;
        private bool useSimHubForFlagLeds;
        [SerializeField] private bool renderToAllWheels = false;

        /// <summary>
        /// useDebugWheel asks for a fake wheel while debugging; usingDebugWheel records that the
        /// fake one is active, which skips input colors and the external-control request.
        /// </summary>
        [SerializeField] private bool useDebugWheel = false;
        [SerializeField] private bool usingDebugWheel = false;

        [SerializeField] private bool rpmControlIsAuto = false;
        [SerializeField] private bool stopTransmissions = false;
        /// <summary>
        /// Raised by the LED data holder event handlers and consumed at the start of the next
        /// Update, so the follow-up work happens in one place per frame.
        /// </summary>
        private bool _steeringWheelRpmControlModeChanged;
        private bool _smoothTransitionModeChanged;
        private bool _steeringWheelShiftLightDropdownSettingChanged;

        [SerializeField] private bool logFps = false;
        /// <summary>
        /// Counters for the optional LED fps log; a start time of 0 means the one-second window has
        /// not begun yet.
        /// </summary>
        private static int _countThisSec = 0;
        private static float _timeAtSecCountStart = 0;

        /// <summary>
        /// Time of the last transmission request; Update warns once when 2 seconds or more pass
        /// while the wheel camera is allowed to render.
        /// </summary>
        private DateTime timeLastRender = DateTime.Now;
        private bool loggedNoRender = false;
        private int framesToSkip = 60;
        private int skipCounter = 0;

        /// <summary>
        /// Subscribes to device changes, keeps the wheel camera off until a wheel appears,
        /// allocates the persistent pixel copy at render-texture size, precomputes the index map of
        /// every configured layout, builds the layout lookup, and hooks profile changes and the
        /// async readback.
        /// </summary>
        private void Start()
        {
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChanged;
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheel, false);

            int highestLedCount = 0;
            RenderTexture renderTextureWheel = CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTWheel).renderTexture;
            int maxWidth = renderTextureWheel.width;
            // Allocated once with the Persistent allocator; SetNativeArrayAsync copies every
            // readback into it, so this size has to match the readback size.
            _nativeArray = new NativeArray<Color32>(renderTextureWheel.width * renderTextureWheel.height, Allocator.Persistent);


            foreach (SteeringWheelLayoutAndLedMap wheelLayoutAndLedMap in WheelLedMaps)
            {
                if (wheelLayoutAndLedMap.wheelLedMap.Length > highestLedCount)
                {
                    highestLedCount = wheelLayoutAndLedMap.wheelLedMap.Length;
                }

                // Index maps use the render texture width as the row stride, so a layout's pixel
                // coordinates plus its offset must fall inside that texture.
                CreateIndexMapForWheelLayout(maxWidth, wheelLayoutAndLedMap);
            }
            timeSinceLastReset = 0f;
            _dictGameDataPriorities = new Dictionary<IHumanInterfaceObjectComposite, List<LedColorPriorityHandler>>();

            dictWheelMaps.Clear();
            dictDoubleBuffersRenderOnly.Clear();
            
            foreach (SteeringWheelLayoutAndLedMap ledMap in WheelLedMaps)
            {
                foreach (SimDeviceClass deviceClass in ledMap.wheelTypes)
                {
                    // Each device class listed by a layout gets its own key; if two layouts
                    // produce the same key, the later one in WheelLedMaps wins.
                    dictWheelMaps[new WheelIdentifierRecord(ledMap.wheelLayoutType, deviceClass, ledMap.withDisplay)] = ledMap;
                }
            }
            
            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);

            // The callback receives the camera and a readback index; the readback is copied into
            // _nativeArray so the render passes sample the latest completed frame.
            CameraRenderer.AddAsyncRenderAction((cam, index) =>
            {
                SetNativeArrayAsync(cam.buffer.GetNativeArray(index));
            }, CameraRendererCameraIdentifier.RTTWheel);
        }

        /// <summary>
        /// Advances the tween clock, applies deferred wheel setting changes and tracks render
        /// stalls, then renders only once the photosensitivity warning has been accepted.
        /// </summary>
        private void Update()
        {
            timeSinceLastReset += Time.deltaTime;
            if (timeSinceLastReset > tweenRunTime)
            {
                // Wraps instead of resetting so the overshoot carries over: with tweenRunTime 10
                // and an accumulated 10.03, the clock continues at 0.03 and tweenTimeCurrent
                // becomes 0.003.
                timeSinceLastReset = timeSinceLastReset % tweenRunTime;
            }

            tweenTimeCurrent = timeSinceLastReset / tweenRunTime;

            if (_steeringWheelRpmControlModeChanged)
            {
                _steeringWheelRpmControlModeChanged = false;
                // The mode is copied before the auto values are recalculated and the shared-memory
                // usage flag is written again.
                RpmLedControlMode = steeringWheel.LedDataHolder.RpmLedControlMode;
                SetRpmLedAutoValues();
                SetSimHubLedUsageInSharedMemory();
            }

            if (_smoothTransitionModeChanged)
            {
                _smoothTransitionModeChanged = false;
                // Switching the render mode means the per-LED tween ranges are recomputed from the
                // current ActiveLimit values.
                _rpmLedRenderMode = steeringWheel.LedDataHolder.SmoothTransitionMode ? RpmLedRenderMode.Smooth : RpmLedRenderMode.Direct;
                RecalculateRpmLedSmoothModeValues(_rpmLedPriorities);
            }

            if (_steeringWheelShiftLightDropdownSettingChanged)
            {
                _steeringWheelShiftLightDropdownSettingChanged = false;
                // Rev LEDs take shared-memory colors only when the dropdown is set to SIMHUB; the
                // combined flag and rev usage is then written again.
                useSimHubForRevLeds = Instance.steeringWheel.LedDataHolder.ShiftLightDropdownSetting == ShiftLightDropdownSettings.SIMHUB;
                SetSimHubLedUsageInSharedMemory();
            }

            //if the leds should not be rendering, warn in the errorinformer (it can be a feature to not render though, that's why its not all error and it's combination with the frame count to figure out what's going on)
            double diff = (DateTime.Now.Subtract(timeLastRender)).TotalSeconds;
            // diff is the number of seconds since the last transmission request; the warning fires
            // once per stall, and the recovery message is written once requests resume within 2
            // seconds.
            if (CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTWheel).RenderAllowed && diff >= 2 && !loggedNoRender)
            {
                loggedNoRender = true;
                ErrorInformer.AddErrorMessage($"Steering wheel rendering is not running while it should | {MediatorDisplayMaster.FrameCount}");
            }
            else if (loggedNoRender && diff < 2)
            {
                loggedNoRender = false;
                ErrorInformer.AddErrorMessage($"Steering wheel is rendering again | {MediatorDisplayMaster.FrameCount}");
            }

            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted))
            {
                RenderColorsToDevice();
            }
        }

        /// <summary>
        /// Reads the zone brightness values and the flag LED mode from the current LED profile.
        /// </summary>
        private void OnProfileChange()
        {
            ProfileManagerProfile<DisplayLayoutElementIdentifierSerializables, DefaultLEDSerializables> rackLedProfile = ProfileManagerHandler.LED.GetCurrentProfile();
            DefaultLEDSerializables ledSerializables = rackLedProfile.GetSerializablesSingle();
            // Brightness stays unchanged when the profile has no LED serializables.
            if(ledSerializables != null && !ledSerializables.IsNull())
            {
                brightnessButtonLeds = ledSerializables.steeringwheelBrightnessZoneButtons;
                brightnessRpmLeds = ledSerializables.steeringwheelBrightnessZoneRev;
                brightnessFlagLeds = ledSerializables.steeringwheelBrightnessZoneFlag;
            }

            // A missing key yields int.MinValue, which leaves the flag LEDs on local rendering;
            // only the value 2 selects the shared-memory source.
            int flagValue = rackLedProfile.TryGetIntKey(CarAssistMenuStates.FLAGLEDMODEALL, int.MinValue);
            useSimHubForFlagLeds = (flagValue == 2);
        }

        /// <summary>
        /// Only raises a flag; the work is done by the next Update.
        /// </summary>
        private void OnSteeringWheelRpmModeChanged(object sender, EventArgs args)
        {
            _steeringWheelRpmControlModeChanged = true;
        }

        private void OnSmoothTransitionModeChanged(object sender, EventArgs args)
        {
            _smoothTransitionModeChanged = true;
        }

        private void OnShiftLightDropDownSettingChanged(object sender, EventArgs args)
        {
            _steeringWheelShiftLightDropdownSettingChanged = true;
        }

        /// <summary>
        /// Any OSP mode other than Disabled enables the optimal shift point blink on the rev LEDs;
        /// both arguments are ignored in favour of the holder's current value.
        /// </summary>
        private void OnOSPModeChanged(object sender, OSPModeType mode)
        {
            OSPBlinkEnabled = Instance.steeringWheel.LedDataHolder.OspMode != OSPModeType.Disabled;
        }

        /// <summary>
        /// Devices that are not steering wheels are ignored. An Added event enables the wheel
        /// camera and sets up the current wheel from MediatorSteeringWheelMaster; any other event
        /// type disables the camera and clears the wheel, which stops rendering.
        /// </summary>
        private void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.SteeringWheel)
            {
                return;
            }

            bool deviceIsSteeringWheel = deviceChangedEventArgs.eventType == DeviceChangedEventType.Added;
            // Resetting the timestamp gives the camera 2 seconds before Update reports a stall.
            timeLastRender = DateTime.Now;

            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheel, deviceIsSteeringWheel);
            
            //could be a problem that after a update no listener is present for the steeringwheel (that is introduced with this project), for this reason it is initialized in the rendering as well
            if(deviceIsSteeringWheel)
                SetUpForNewWheel(MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel());
            else
                steeringWheel = null;
        }

        /// <summary>
        /// Rebinds the mediator to a wheel. It builds the wheel's double buffer, finds its layout
        /// map, re-subscribes the LED data holder events and restores the rev LED settings; when a
        /// layout exists, it also rebuilds the priority lists and the preview texture.
        /// </summary>
        public static void SetUpForNewWheel(RenroTorSteeringWheel steeringWheel)
        {
            //get steeringWheel and valuesHolder
            if (Instance.steeringWheel != null)
            {
                Instance.steeringWheel.LedDataHolder.RpmModeChangedEvent -= Instance.OnSteeringWheelRpmModeChanged;
                Instance.steeringWheel.LedDataHolder.ShiftLightDropdownSettingChangedEvent -= Instance.OnShiftLightDropDownSettingChanged;
            }
            // The buffer is sized from the new wheel's LED list, so it matches the wheel assigned
            // on the following lines.
            Instance._ledColorDoubleBuffer = new LedColorDoubleBuffer(steeringWheel.HIODevice.LEDs);

            Instance.steeringWheel = steeringWheel;
            Instance.currentWheelLedMaps = GetWheelLedMap(steeringWheel.GetSteeringWheelIdentifier());
            Instance.usingDebugWheel = false;
            Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();
            // Null when no configured layout matches; the method then returns before reaching
            // anything that needs the map.
            Instance.indexMap = Instance.currentWheelLedMaps?.indexMap;

            Instance.steeringWheel.LedDataHolder.RpmModeChangedEvent += Instance.OnSteeringWheelRpmModeChanged;
            Instance.steeringWheel.LedDataHolder.SmoothTransitionModeChangedEvent += Instance.OnSmoothTransitionModeChanged;
            Instance.steeringWheel.LedDataHolder.ShiftLightDropdownSettingChangedEvent += Instance.OnShiftLightDropDownSettingChanged;
            Instance.steeringWheel.LedDataHolder.OSPModeChangedEvent += Instance.OnOSPModeChanged;
            // Called once directly so OSPBlinkEnabled reflects the new wheel without waiting for
            // an event.
            Instance.OnOSPModeChanged(null, Instance.steeringWheel.LedDataHolder.OspMode);

            bool smoothTransitionMode = steeringWheel.LedDataHolder.SmoothTransitionMode;
            Instance._rpmLedRenderMode = smoothTransitionMode ? RpmLedRenderMode.Smooth : RpmLedRenderMode.Direct;

            // Makes the next Update reload the control mode, the auto values and the shift light
            // dropdown from this wheel, and publish the shared-memory usage again.
            Instance._steeringWheelRpmControlModeChanged = true;
            Instance._steeringWheelShiftLightDropdownSettingChanged = true;

            //reset the rev led colors read from shared memory
            for (int i = 0; i < Instance._ledColorsSimHubRev.Length; i++)
            {
                // Clears shared-memory rev colors left from the previous wheel, so they are not
                // shown before the next read.
                Instance._ledColorsSimHubRev[i] = default(Color32);
            }

            if (Instance.currentWheelLedMaps == null)
            {
                return;
            }

            Instance.SetRpmLedPrioritiesFromNewWheel();
            FillGameDataPrioritiesForNewWheel();

            //Canvas things for the preview
            RenderTexture renderTexture = CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTWheel).renderTexture;

            if (Instance._texture2D != null)
            {
                Destroy(Instance._texture2D);
            }
            // Point filtering keeps each plotted LED pixel sharp in the preview.
            Instance._texture2D = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };

            Instance.materialrenderVizualization.mainTexture = Instance._texture2D;

            Instance.SetClearColorArray();
            // A layout with no pixel coordinates is filled from the device's own LED positions and
            // its index map is rebuilt; the configured layout object is changed in place.
            if (Instance.currentWheelLedMaps.wheelLedMap.Length == 0)
            {
                Instance.currentWheelLedMaps.wheelLedMap = CreateLedMapFromHIODevice(steeringWheel.HIODevice, new Vector2Int(renderTexture.width, renderTexture.height));
                CreateIndexMapForWheelLayout(renderTexture.width, Instance.currentWheelLedMaps);
                Instance.indexMap = Instance.currentWheelLedMaps.indexMap;
            }
        }

        /// <summary>
        /// Projects device-space LED positions, centered on the device, onto render-texture pixels.
        /// E.g. device size (200,100), a 400x200 texture and an LED at (-50,20): the half sizes are
        /// 100 and 50 and both scalers are 2, giving pixel (100,140). The int cast truncates toward
        /// zero.
        /// </summary>
        private static Vector2Int[] CreateLedMapFromHIODevice(HIO_Device device, Vector2Int renderTextureSize)
        {
            Vector2Int[] ledMap = new Vector2Int[device.LEDs.Count];

            float halfWidth = device.Size.x / 2;
            float halfHeight = device.Size.y / 2;
            
            float scalerX = renderTextureSize.x / device.Size.x;
            float scalerY = renderTextureSize.y / device.Size.y;

            for (int i = 0; i < device.LEDs.Count; i++)
            {
                HIO_LED led = device.LEDs[i];
                Vector2Int adjustedPos = new Vector2Int((int)((led.Position.x + halfWidth) * scalerX), (int)((led.Position.y + halfHeight) * scalerY));
                ledMap[i] = adjustedPos;
            }

            return ledMap;
        }

        /// <summary>
        /// Turns each LED's pixel coordinate plus the layout offset into a flat row-major index.
        /// E.g. width 256, LED (10,3) and offset (2,1): (3+1)*256 + (10+2) = 1036. The separate
        /// counter i always equals j.
        /// </summary>
        private static void CreateIndexMapForWheelLayout(int maxWidth, SteeringWheelLayoutAndLedMap wheelLayoutAndLedMap)
        {
            wheelLayoutAndLedMap.indexMap = new int[wheelLayoutAndLedMap.wheelLedMap.Length];

            int i = 0;
            for (int j = 0; j < wheelLayoutAndLedMap.indexMap.Length; j++)
            {
                int testY = wheelLayoutAndLedMap.wheelLedMap[j].y + wheelLayoutAndLedMap.wheelLedMapOffset.y;
                int testX = wheelLayoutAndLedMap.wheelLedMap[j].x + wheelLayoutAndLedMap.wheelLedMapOffset.x;
                int result = testY * maxWidth + testX;
                wheelLayoutAndLedMap.indexMap[i] = result;
                i++;
            }
        }

        /// <summary>
        /// Gives every LED-bearing composite an empty priority list, so the game-data passes find a
        /// key for each such composite; in debug mode the inspector priorities are added
        /// afterwards.
        /// </summary>
        private static void FillGameDataPrioritiesForNewWheel()
        {
            Dictionary<IHumanInterfaceObjectComposite, List<LedColorPriorityHandler>> dict = Instance._dictGameDataPriorities;
            dict.Clear();

            List<IHumanInterfaceObjectComposite> composites = Instance.steeringWheel.HIODevice.Composites;
            foreach (IHumanInterfaceObjectComposite composite in composites)
            {
                // Composites without LEDs get no entry; SetColorsFromGameDataPriorities skips them
                // before its lookup.
                if (composite.HIO_LEDs.Count != 0)
                {
                    dict.Add(composite, new List<LedColorPriorityHandler>());
                }
            }

            //SET PRIORITIES ON LEDS IF PRESENT
            if (DebugManager.IsDebugging)
            {
                FillGameDataPrioritiesWithDebugPriorities();
            }
        }

        /// <summary>
        /// Walks from each listed LED up through Parent links to the outermost composite and
        /// appends the configured handlers there. Keys outside the LED list are ignored; the
        /// outermost composite must already have an entry, because the dictionary indexer throws
        /// for a missing key.
        /// </summary>
        private static void FillGameDataPrioritiesWithDebugPriorities()
        {
            foreach (SerializableKeyValuePair<int, List<LedColorPriorityHandler>> pair in Instance.gameDataPrioritiesDebug)
            {
                if (pair.Key < Instance.steeringWheel.HIODevice.LEDs.Count)
                {
                    IHumanInterfaceObjectComposite composite = Instance.steeringWheel.HIODevice.LEDs[pair.Key].ParentComposite;
                    if (composite != null)
                    {
                        while (true)
                        {
                            if (composite.Parent is IHumanInterfaceObjectComposite newComposite)
                            {
                                composite = newComposite;
                                continue;
                            }

                            break;
                        }

                        // Handlers are appended without sorting, so they keep their inspector
                        // order.
                        Instance._dictGameDataPriorities[composite].AddRange(pair.Value);
                    }
                }
            }
        }

        /// <summary>
        /// The array holds one default Color per pixel, matching what Texture2D.SetPixels expects
        /// for the whole texture.
        /// </summary>
        private void SetClearColorArray()
        {
            Instance.clearTextureColorArr = new Color[_texture2D.width * _texture2D.height];
        }

        private void SetRpmLedPrioritiesFromNewWheel()
        {
            ResetRpmLedPriorities();
        }

        /// <summary>
        /// Rebuilds both RPM priority lists from the current wheel and discards the previous
        /// handlers; colors and tween ranges come from the LEDs' current settings.
        /// </summary>
        public static void ResetRpmLedPriorities()
        {
            RenroTorSteeringWheel wheel = Instance.steeringWheel;

            Instance._rpmLedPriorities = Instance.CreateNewRpmLedPriorities(wheel.HIODevice.LEDsRPM);
            Instance._rpmLedPrioritiesAutoMode = Instance.CreateNewRpmLedPriorities(wheel.LedDataHolder.GetRpmLedGroupAutoControl());
        }

        /// <summary>
        /// Creates one handler set per RPM LED group in list order, then computes the Smooth tween
        /// ranges; an empty list makes that step throw, because LINQ Min has no element to return.
        /// </summary>
        private List<RpmLedColorPriorityHandler> CreateNewRpmLedPriorities(List<HIO_RPMLED> rpmLeds)
        {
            List<RpmLedColorPriorityHandler> localRpmLedsPriorities = new List<RpmLedColorPriorityHandler>();
            for (int i = 0; i < rpmLeds.Count; i++)
            {
                HIO_RPMLED item = rpmLeds[i];
                RpmLedColorPriorityHandler colorPriorityHandler = CreateRpmLedColorPriorityHandler(item);
                
                //add to list
                localRpmLedsPriorities.Add(colorPriorityHandler);
            }
            RecalculateRpmLedSmoothModeValues(localRpmLedsPriorities);
            
            return localRpmLedsPriorities;
        }

        private RpmLedColorPriorityHandler CreateRpmLedColorPriorityHandler(HIO_RPMLED rpmLed)
        {
            // Levels 150, 151 and 152 rank active, OSP blink and pit limiter above render samples
            // (100) and base colors (0). The blink runs at timescale 6 and the pit limiter at 3.
            LedColorPriorityHandler priorityActive = CreateRpmLedPriorityHandler(rpmLed.ColorActive, GameDataIdentifier.RpmNormalized, 150, TweenType.LINEAR);
            LedColorPriorityHandler priorityBlink = CreateRpmLedPriorityHandler(rpmLed.ColorBlink, GameDataIdentifier.RpmNormalized, 151, TweenType.BLINK,6);
            LedColorPriorityHandler priorityPitLimiter =
                CreateRpmLedPriorityHandler(rpmLed.ColorActive, GameDataIdentifier.PitLimiter, 152, TweenType.BLINK,3);
            // LEDs with an odd VisualMapping.Index invert the pit limiter blink, so neighbours
            // alternate: indices 1 and 3 are on while 0 and 2 are off.
            priorityPitLimiter._tweenDataHandler.tween.invertTween = (rpmLed.VisualMapping.Index & 1) == 1;

            return new RpmLedColorPriorityHandler
            {
                rpmLed = rpmLed,
                ledPriorities =
                {
                    [RpmLedDataPriorityIndex.RpmNormActive] = priorityActive,
                    [RpmLedDataPriorityIndex.RpmNormBlink] = priorityBlink,
                    [RpmLedDataPriorityIndex.PitLimiter] = priorityPitLimiter
                }
            };
        }

        /// <summary>
        /// Copies the LED's current colors into the existing handlers; the pit limiter blink reuses
        /// the active color.
        /// </summary>
        private static void UpdateRpmLedRpmLedColorPriorityHandler(HIO_RPMLED rpmLed, RpmLedColorPriorityHandler priorityHandler)
        {
            priorityHandler.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive].color = rpmLed.ColorActive;
            priorityHandler.ledPriorities[RpmLedDataPriorityIndex.RpmNormBlink].color = rpmLed.ColorBlink;
            priorityHandler.ledPriorities[RpmLedDataPriorityIndex.PitLimiter].color = rpmLed.ColorActive;
        }

        /// <summary>
        /// Builds a float game-data handler with activeValue 1 and normalized tween time;
        /// blinkTimescale only takes effect when the tween type is BLINK.
        /// </summary>
        private LedColorPriorityHandler CreateRpmLedPriorityHandler(
            Color color, GameDataIdentifier dataId,
            int priorityLevel, TweenType tweenType,
            int blinkTimescale = 6)
        {
            PrioritizedTweenDataHandler tweenDataHandler = new PrioritizedTweenDataHandler
            {
                dataPriorityType = DataPriorityType.GameData,
                DataType = GameDataType.Float,
                identifierGameData = dataId,
                activeValue = 1f,
                priorityLevel = priorityLevel,
                tweenType = tweenType
            };
            // Runs the deserialization hook by hand before the tween settings on the following
            // lines are written.
            tweenDataHandler.OnAfterDeserialize();
            if (tweenType == TweenType.BLINK)
                tweenDataHandler.tween.timeScale = blinkTimescale;
            tweenDataHandler.tween.normalizeTweenTime = true;

            LedColorPriorityHandler colorDataHandler = new LedColorPriorityHandler
            {
                color = color,
                overrideColorStyle = true
            };
            colorDataHandler.SetTweenDataHandler(tweenDataHandler);

            return colorDataHandler;
        }

        /// <summary>
        /// Refreshes one user rev LED's handler colors; an index at or beyond LedCountUsedRev is
        /// reported and skipped. In Smooth mode the tween ranges are recomputed after the change.
        /// </summary>
        public static void SetRpmLed(int rpmIndex)
        {
            if (Instance.steeringWheel != null && rpmIndex >= Instance.steeringWheel.LedCountUsedRev)
            {
                ErrorInformer.AddErrorMessage($"The rpm index {rpmIndex} is out of range {Instance.steeringWheel.LedCountUsedRev}.");
                return;
            }

            UpdateRpmLedRpmLedColorPriorityHandler(Instance.steeringWheel.HIODevice.LEDsRPM[rpmIndex], Instance._rpmLedPriorities[rpmIndex]);
            
            if (Instance._rpmLedRenderMode != RpmLedRenderMode.Smooth)
                return;
            
            RecalculateRpmLedSmoothModeValues(Instance._rpmLedPriorities);
        }

        /// <summary>
        /// Refreshes all rev LEDs after a settings change, then recomputes the ranges of both lists
        /// and reads the shift light dropdown again; it returns quietly when there is no instance
        /// or no wheel.
        /// </summary>
        public static void SetAllRpmLeds()
        {
            if (Instance == null || Instance.steeringWheel == null)
            {
                return;
            }

            for (int i = 0; i < Instance.steeringWheel.HIODevice.LEDsRPM.Count; i++)
            {
                SetRpmLed(i);
            }

            RecalculateRpmLedSmoothModeValues(Instance._rpmLedPriorities);
            SetRpmLedAutoValues();
            Instance.useSimHubForRevLeds = Instance.steeringWheel.LedDataHolder.ShiftLightDropdownSetting == ShiftLightDropdownSettings.SIMHUB;
            Instance.SetSimHubLedUsageInSharedMemory();
        }

        public static void SetRpmLedAutoValues()
        {
            RecalculateRpmLedSmoothModeValues(Instance._rpmLedPrioritiesAutoMode);
        }

        /// <summary>
        /// Publishes whether either LED zone reads shared-memory colors.
        /// </summary>
        private void SetSimHubLedUsageInSharedMemory()
        {
            SimHubDataHandler.SetLedDataUsageState(useSimHubForFlagLeds || useSimHubForRevLeds);
        }

        /// <summary>
        /// Direct mode reports the smallest ActiveLimit; Smooth reports the smallest range start,
        /// which can lie below it. With limits 0.6, 0.7 and 0.8 these values are 0.6 and 0.5.
        /// </summary>
        public static float GetLowestRpmLedActiveValue()
        {
            List<RpmLedColorPriorityHandler> currentRpmLedPriorityHandlers = GetRpmLedPriorityHandlersForCurrentControlMode();

            return Instance._rpmLedRenderMode switch
            {
                RpmLedRenderMode.Direct => currentRpmLedPriorityHandlers.Min((x) => x.rpmLed.ActiveLimit),
                RpmLedRenderMode.Smooth => currentRpmLedPriorityHandlers.Min((x) => x.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive]._tweenDataHandler.tween.normalizationRangeMin),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Direct mode reports the largest ActiveLimit; Smooth reports the largest range end, which
        /// RecalculateRpmLedSmoothModeValues sets to that same limit.
        /// </summary>
        public static float GetHighestRpmLedActiveValue()
        {
            List<RpmLedColorPriorityHandler> currentRpmLedPriorityHandlers = GetRpmLedPriorityHandlersForCurrentControlMode();

            return Instance._rpmLedRenderMode switch
            {
                RpmLedRenderMode.Direct => currentRpmLedPriorityHandlers.Max((x) => x.rpmLed.ActiveLimit),
                RpmLedRenderMode.Smooth => currentRpmLedPriorityHandlers.Max((x) => x.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive]._tweenDataHandler.tween.normalizationRangeMax),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public static (float, float) GetRpmLedActiveMinMaxValues()
        {
            return
            (
                Item1: GetLowestRpmLedActiveValue() ,
                Item2: GetHighestRpmLedActiveValue()
            );
        }

        /// <summary>
        /// Gives each LED a tween range from the next lower limit up to its own. With limits 0.6,
        /// 0.7, 0.8 and 0.9, the minimum is 0.6 and the second lowest 0.7, so the lowest LED gets
        /// 0.5..0.6 and the others get 0.6..0.7, 0.7..0.8 and 0.8..0.9. Equal limits use their
        /// first position in the sorted list: with 0.7, 0.8 and 0.8, both 0.8 LEDs get 0.7..0.8.
        /// </summary>
        private static void RecalculateRpmLedSmoothModeValues(List<RpmLedColorPriorityHandler> rpmLedColorPriorityHandlers)
        {
            float min = rpmLedColorPriorityHandlers.Min(x => x.rpmLed.ActiveLimit);
            
            float secondLowest = float.MaxValue;
            List<float> allActiveValues = new List<float>();
            foreach (RpmLedColorPriorityHandler rpmLed in rpmLedColorPriorityHandlers)
            {
                if (rpmLed.rpmLed.ActiveLimit > min && rpmLed.rpmLed.ActiveLimit < secondLowest)
                    secondLowest = rpmLed.rpmLed.ActiveLimit;
                allActiveValues.Add(rpmLed.rpmLed.ActiveLimit);
            }
            allActiveValues.Sort();

            // The lowest LED's range reaches one step below its limit, clamped to 0..1. If all
            // limits are equal, secondLowest stays float.MaxValue and the start clamps to 0.
            float minMinusStepUp = Mathf.Clamp(min - (secondLowest - min), 0f, 1f);
            
            foreach (RpmLedColorPriorityHandler rpmLed in rpmLedColorPriorityHandlers)
            {
                TweenBase tween = rpmLed.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive]._tweenDataHandler.tween;
                if (rpmLed.rpmLed.ActiveLimit == min)
                {
                    tween.normalizationRangeMin = minMinusStepUp;
                }
                else
                {
                    int index = allActiveValues.IndexOf(rpmLed.rpmLed.ActiveLimit);
                    tween.normalizationRangeMin = allActiveValues[index - 1];
                }
                tween.normalizationRangeMax = rpmLed.rpmLed.ActiveLimit;
            }
        }

        /// <summary>
        /// Fixed speed and intelligent shifting use the user list, preset and sim control use the
        /// auto list, and any other mode falls back to the user list.
        /// </summary>
        private static List<RpmLedColorPriorityHandler> GetRpmLedPriorityHandlersForCurrentControlMode()
        {
            return RpmLedControlMode switch
            {
                RpmLedControlMode.FixedSpeed => Instance._rpmLedPriorities,
                RpmLedControlMode.IntelligentShiftingSystem => Instance._rpmLedPriorities,
                RpmLedControlMode.Preset => Instance._rpmLedPrioritiesAutoMode,
                RpmLedControlMode.SimControl => Instance._rpmLedPrioritiesAutoMode,
                _ => Instance._rpmLedPriorities
            };
        }

        /// <summary>
        /// Sets or replaces, on every flag LED, the handler for one flag, using that LED's color at
        /// priorityLevel + 150. Exactly 6 colors are required, matched to flag LEDs by position.
        /// The list is sorted again only when a handler is added; a replacement keeps its place.
        /// </summary>
        public static void SetFlagLedPriority(FIA_Flags flagIdentifier, List<Color> flagColors, int priorityLevel)
        {
            GameDataIdentifier dataId = GameDataMediator.GetGameDataIdentifier(flagIdentifier);
            //check for flagcolors length (needs to be 6)
            if (flagColors.Count != 6)
            {
                //log and return when not conform
                ErrorInformer.AddErrorMessage("amount of colors is not corresponding to the amount of LEDS");
                return;
            }

            List<HIO_FlagLED> flagLeds = Instance.steeringWheel.HIODevice.LEDsFlag;
            for (int i = 0; i < flagLeds.Count; i++)
            {
                IHumanInterfaceObjectComposite item = flagLeds[i];
                List<LedColorPriorityHandler> gameDataPriorityHandlers = Instance._dictGameDataPriorities[item];
                bool replaced = false;
                for (int j = 0; j < gameDataPriorityHandlers.Count; j++)
                {
                    if (gameDataPriorityHandlers[j]._tweenDataHandler.identifierGameData == dataId)
                    {
                        //replace
                        gameDataPriorityHandlers[j] = CreateFlagLedLedPriorityHandler(flagColors[i], dataId, priorityLevel + 150);
                        replaced = true;
                        break;
                    }
                }

                if (replaced)
                {
                    continue;
                }

                //if data identifier doesn't already exist one will be created
                gameDataPriorityHandlers.Add(CreateFlagLedLedPriorityHandler(flagColors[i], dataId, priorityLevel + 150));

                SortGameDataPrioritiesList(gameDataPriorityHandlers);
            }
        }

        /// <summary>
        /// Builds a bool game-data handler with no tween, activated at the value 1.
        /// </summary>
        private static LedColorPriorityHandler CreateFlagLedLedPriorityHandler(Color color, GameDataIdentifier dataId, int priorityLevel)
        {
            PrioritizedTweenDataHandler tweenDataHandler = new PrioritizedTweenDataHandler
            {
                dataPriorityType = DataPriorityType.GameData,
                DataType = GameDataType.Bool,
                identifierGameData = dataId,
                activeValue = 1f,
                priorityLevel = priorityLevel,
                tweenType = TweenType.NONE
            };
            tweenDataHandler.OnAfterDeserialize();

            LedColorPriorityHandler colorDataHandler = new LedColorPriorityHandler
            {
                color = color,
                overrideColorStyle = true
            };
            colorDataHandler.SetTweenDataHandler(tweenDataHandler);

            return colorDataHandler;
        }

        /// <summary>
        /// Removes the first handler for the given flag from each flag LED's list; lists without
        /// one are left as they are.
        /// </summary>
        public static void RemoveFlagLedPriority(FIA_Flags flag)
        {
            GameDataIdentifier dataId = GameDataMediator.GetGameDataIdentifier(flag);
            HIO_FlagLED[] flagLEDs = Instance.steeringWheel.HIODevice.LEDsFlag.ToArray();
            foreach (HIO_FlagLED item in flagLEDs)
            {
                List<LedColorPriorityHandler> gameDataPriorityHandlers = Instance._dictGameDataPriorities[item];
                for (int i = 0; i < gameDataPriorityHandlers.Count; i++)
                {
                    if (gameDataPriorityHandlers[i]._tweenDataHandler.identifierGameData == dataId)
                    {
                        gameDataPriorityHandlers.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        //function to give the mediatorCom the indexMap and the colors to transmit
        public static LedColorBuffer GetBufferForTransmission(int usbId)
        {
            // With no current wheel the comparison is false. Buffers for other wheels are only
            // added by RenderToAllOtherWheels, and an unknown id returns null.
            if (usbId == Instance.steeringWheel?.GetDeviceHashId())
            {
                return Instance._ledColorDoubleBuffer.GetBufferForTransmission();
            }
            if (Instance.dictDoubleBuffers.TryGetValue(usbId, out LedColorDoubleBuffer buffer))
            {
                return buffer.GetBufferForTransmission();
            }

            return null;
        }

        private void SetNativeArrayAsync(NativeArray<Color32> colors)
        {
            // CopyFrom requires both arrays to have the same length, so the readback must hold
            // width*height pixels of the wheel render texture.
            _nativeArray.CopyFrom(colors);
        }

        /// <summary>
        /// Builds one frame of colors for the current wheel, swaps it out for transmission and,
        /// while debugging, draws the preview. Each pass writes with a priority level, so the pass
        /// order and the levels decide which color wins.
        /// </summary>
        private void RenderColorsToDevice()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.DisableLEDCommunication))
            {
                return;
            }

            // Counts render calls in one-second windows; with logFps set the count is logged, and
            // the window restarts either way.
            if (_timeAtSecCountStart == 0)
            {
                _timeAtSecCountStart = Time.time;
            }

            _countThisSec++;

            if (Time.time - _timeAtSecCountStart >= 1)
            {
                if (Instance.logFps)
                {
                    ErrorInformer.AddMessage($"Steering Wheel LED FPS: {_countThisSec}");
                }
                _timeAtSecCountStart = Time.time;
                _countThisSec = 0;
            }

            {
                // While debugging with useDebugWheel set and no real wheel, a fake wheel is built
                // once and set up like a connected one.
                if (DebugManager.IsDebugging && useDebugWheel)
                {
                    if (steeringWheel == null)
                    {
                        steeringWheel = new RenroTorSteeringWheelForteFormula("test", null, null);
                        SetUpForNewWheel(steeringWheel);
                        steeringWheel.connected = true;
                        Instance.usingDebugWheel = true;
                    }
                }

                if (steeringWheel == null || steeringWheel.connected == false)
                {
                    return;
                }
                // Requests external LED control whenever the wheel reports another state; no
                // request is sent for the fake wheel.
                if (steeringWheel.LedOverallState != LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL && !Instance.usingDebugWheel)
                {
                    steeringWheel.CommunicationService.SetLedOverallStateWithAction(LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL);
                }

                CheckMediatorState();

                SimDeviceClass deviceClass = steeringWheel.GetDeviceIdentifier().DeviceClass;
                switch (Instance.mediatorState)
                {
                    // Game runs base colors, then render samples (skipped for some device classes,
                    // or when shared memory handles the wheel outside the Game master state), then
                    // game-data priorities, input colors and finally rev LEDs.
                    case LedMediatorState.Game:
                        SetBaseColors();
                        if (ShouldApplyColorsFromRender(deviceClass))
                        {
                            SetColorsFromRenderTextures(false, useBaseLayerColor: true);
                        }

                        SetColorsFromGameDataPriorities();
                        SetColorsFromActiveInputLayer();
                        SetColorsOnRpmLeds();
                        break;
                    // Menu runs base colors, game data with flag handlers limited to flag LEDs,
                    // input colors, demo flag colors and then rev LEDs.
                    case LedMediatorState.Menu:
                        SetBaseColors();
                        SetColorsFromGameDataPriorities(true);
                        SetColorsFromActiveInputLayer();
                        SetColorsFromFlagLedDemoData();
                        SetColorsOnRpmLeds();
                        break;
                    // Idle writes only render samples, on every transmitted LED including flag and
                    // rev LEDs; IdleNoEffects keeps only base and input colors.
                    case LedMediatorState.Idle:
                        SetColorsFromRenderTextures(true);
                        break;
                    case LedMediatorState.IdleNoEffects:
                        SetBaseColors();
                        SetColorsFromActiveInputLayer();
                        break;
                    // Quitting shows base colors and starts the master's quit coroutine on each
                    // render call made in this state.
                    case LedMediatorState.Quitting:
                        SetBaseColors();
                        CoroutineHandler.StartCoroutineExternalWithAction(LedMediatorMaster.Instance.CO_waitForColorOnQuit());
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Extra wheels are rendered after the current wheel's passes and before its
                // brightness is applied.
                if (renderToAllWheels)
                {
                    RenderToAllOtherWheels();
                }

                // Brightness scales the working buffer just before the swap, so every pass above
                // works with unscaled colors.
                ApplyBrightnessToColors(Instance._ledColorBuffer);
                    
                //swap the buffer at which the values stored in the buffer go onto the device so the main thread can keep using the _ledColorDoubleBuffer
                //the result of thisswap will be send to the steeringwheel in the mediator communication script
                
                Instance._ledColorDoubleBuffer.SwapBuffer();
                // After the swap the other half is the working buffer, so the cached reference is
                // fetched again.
                Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();

            }

            // Real wheels always request transmission; the fake wheel does so only in the editor
            // with stopTransmissions off.
            if (!Instance.usingDebugWheel || (Application.isEditor && !stopTransmissions))
            {
                timeLastRender = DateTime.Now;
                steeringWheel.SetAllLedsWithAction(true);
            }

            if (Optimization.GraphicsOptimization.graphicsUpdateNotNeeded)
            {
                return;
            }

            if (!DebugManager.IsDebugging)
            {
                return;
            }

            // Clears the preview, then plots each LED at its layout coordinate multiplied by the
            // scalers; Apply uploads the pixels.
            Instance._texture2D.SetPixels(Instance.clearTextureColorArr);
            List<SimDeviceLed> buffer = Instance._ledColorBuffer.GetBuffer();
            Vector2Int[] wheelLedMaps = Instance.currentWheelLedMaps.wheelLedMap;

            for (int i = 0; i < buffer.Count; i++)
            {
                SimDeviceLed device = buffer[i];
                // device.Index selects the layout coordinate, so the buffer's LEDs and wheelLedMap
                // share the same indexing.
                Instance._texture2D.SetPixel((int)(wheelLedMaps[device.Index].x * Instance.scalerWheelMapX), (int)(wheelLedMaps[device.Index].y * Instance.scalerWheelMapY), buffer[i].Color);
            }

            Instance._texture2D.Apply();

        }

        /// <summary>
        /// Render samples apply to every device class except LaPrima and Initium; when shared
        /// memory handles the wheel, they apply only while the master state is Game.
        /// </summary>
        private static bool ShouldApplyColorsFromRender(SimDeviceClass currentDeviceClass)
        {
            bool isSimHub = IsSimHubHandlingSteeringWheel();
            bool deviceClassIsSupported = currentDeviceClass != SimDeviceClass.LaPrima &&
                                          currentDeviceClass != SimDeviceClass.Initium;
            bool isAllowedInCurrentState = ((isSimHub && LedMediatorMaster.MediatorStateCurrent == LedMediatorState.Game) || !isSimHub);

            return deviceClassIsSupported && isAllowedInCurrentState;
        }

        /// <summary>
        /// The wheel UI takes priority when no sim is running and the app is not quitting;
        /// otherwise shared-memory handling forces Game, and in every other case the master's state
        /// is used.
        /// </summary>
        private static void CheckMediatorState()
        {
            if (MediatorSteeringWheelMaster.WheelUiActive && !GlobalData.IsASimRunning && !ApplicationQuitManager.IsQuitting)
            {
                Instance.mediatorState = LedMediatorState.Menu;
            }
            else if (IsSimHubHandlingSteeringWheel())
            {
                Instance.mediatorState = LedMediatorState.Game;
            }
            else
            {
                Instance.mediatorState = LedMediatorMaster.MediatorStateCurrent;
            }
        }

        /// <summary>
        /// Sends frames to every other connected wheel. Render-only buffers are filled once per
        /// wheel kind, then each wheel's own double buffer is given its kind's buffer, swapped and
        /// transmitted.
        /// </summary>
        private void RenderToAllOtherWheels()
        {
            List<RenroTorSteeringWheel> steeringWheels = GlobalDeviceManager.GetAllDevicesOfType<RenroTorSteeringWheel>();
            // The current wheel is drawn by the main passes, so it is removed from this list.
            steeringWheels.Remove(steeringWheel);
            
            SetColorBuffersForExtraWheels(steeringWheels);

            foreach (RenroTorSteeringWheel currentSteeringWheel in steeringWheels)
            {
                if (currentSteeringWheel.LedOverallState != LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL)
                {
                    currentSteeringWheel.CommunicationService.SetLedOverallStateWithAction(LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL);
                }

                int deviceHashId = currentSteeringWheel.GetDeviceHashId();
                // Created the first time a wheel is seen and then kept by hash id, so
                // GetBufferForTransmission can return it later.
                if (!dictDoubleBuffers.ContainsKey(deviceHashId))
                {
                    dictDoubleBuffers[deviceHashId] = new LedColorDoubleBuffer(currentSteeringWheel.HIODevice.LEDs);
                }
                
                //give the double buffer of the current device the LedColorBuffer of the equivalent type in dictDoubleBuffersRenderOnly
                RenroTorSteeringWheelIdentifier currentWheelIdentifier = currentSteeringWheel.GetSteeringWheelIdentifier();
                // The record built from the wheel identifier matches a key that
                // SetColorBuffersForExtraWheels created for each wheel in this list.
                dictDoubleBuffers[deviceHashId]
                    .SetBuffer(dictDoubleBuffersRenderOnly[
                            new WheelIdentifierRecord(currentWheelIdentifier.SteeringWheelType, currentWheelIdentifier.DeviceClass, currentWheelIdentifier.HasDisplay)]
                        .GetBuffer());
                
                //render to wheel
                dictDoubleBuffers[deviceHashId].SwapBuffer();
                currentSteeringWheel.SetAllLedsWithAction(true);
            }
        }

        /// <summary>
        /// Reused on every call to track which wheel kinds have already been rendered.
        /// </summary>
        private readonly List<WheelIdentifierRecord> wheelIdentifierRecordsTemp = new();

        //sets base colors and a render on all wheels, will only render once per unique steeringwheel
        private void SetColorBuffersForExtraWheels(List<RenroTorSteeringWheel> steeringWheels)
        {
            // Cleared on each call so every wheel kind renders once per frame; Contains relies on
            // the record's value equality.
            wheelIdentifierRecordsTemp.Clear();
            
            foreach (RenroTorSteeringWheel currentRenroTorSteeringWheel in steeringWheels)
            {
                RenroTorSteeringWheelIdentifier wheelIdentifier = currentRenroTorSteeringWheel.GetSteeringWheelIdentifier();
                WheelIdentifierRecord wheelIdentifierRecord = new WheelIdentifierRecord(wheelIdentifier.SteeringWheelType, wheelIdentifier.DeviceClass, wheelIdentifier.HasDisplay);
                
                //rendering for the new wheeltype as well, will only be once per wheel type
                if (!wheelIdentifierRecordsTemp.Contains(wheelIdentifierRecord))
                {
                    wheelIdentifierRecordsTemp.Add(wheelIdentifierRecord);
                    
                    // A render-only buffer is created the first time a kind is seen and then kept.
                    // dictWheelMaps needs an entry for that kind, because its indexer throws for a
                    // missing key.
                    if (!dictDoubleBuffersRenderOnly.ContainsKey(wheelIdentifierRecord))
                    {
                        dictDoubleBuffersRenderOnly[wheelIdentifierRecord] = new LedColorDoubleBuffer(currentRenroTorSteeringWheel.HIODevice.LEDs);
                    }
                    
                    //render stuff, for the new wheel, not actually sent to the wheel just used for data storage
                    SetColorsFromRenderTextures(true, dictWheelMaps[wheelIdentifierRecord], dictDoubleBuffersRenderOnly[wheelIdentifierRecord], false, currentRenroTorSteeringWheel);
                }
                    
                //apply the colors that were set in the dictDoubleBuffersRenderOnly, does this for every wheel
                List<SimDeviceLed> bufferToDecode2 = dictDoubleBuffersRenderOnly[wheelIdentifierRecord].GetBuffer().GetBuffer();
                // The render-only buffer of the wheel's kind is scaled by button brightness once
                // for each wheel of that kind in the list.
                foreach (SimDeviceLed item2 in bufferToDecode2)
                {
                    item2.Color *= brightnessButtonLeds;
                }
            }
        }

        //set all leds to base color
        private static void SetBaseColors()
        {
            // Gives every LED its composite's default color at priority 0, the lowest level, which
            // every later pass can overwrite.
            foreach (IHumanInterfaceObjectComposite item in Instance.steeringWheel.HIODevice.Composites)
            {
                foreach (HIO_LED item1 in item.HIO_LEDs)
                {
                    IHumanInterfaceObjectComposite composite = item1.ParentComposite;
                    Instance._ledColorDoubleBuffer.SetColorInfo(item1.IndexInternal, composite.ColorDefault, 0);
                }
            }
        }

        //to show button presses the led color can be set to the colors of the active compositeInput 
        private static void SetColorsFromActiveInputLayer()
        {
            // Skipped for the fake wheel. For real wheels, each input LED at priority 150 or lower
            // takes the input's current color when it differs from the default, written at 150.
            if (Instance.usingDebugWheel)
            {
                return;
            }

            List<SimDeviceLed> bufferToDecode1 = Instance._ledColorBuffer.GetBuffer();
            foreach (HumanInterfaceCompositeInput item in Instance.steeringWheel.HIODevice.CompositeInputs)
            {
                foreach (HIO_LED item1 in item.HIO_LEDs)
                {
                    if (bufferToDecode1[item1.IndexInternal].ColorPriority <= 150)
                    {
                        HumanInterfaceCompositeInput compositeInput = (HumanInterfaceCompositeInput)item1.ParentComposite;
                        Color currentColor = compositeInput.GetCurrentColor(item1);
                        if (currentColor != compositeInput.ColorDefault)
                        {
                            Instance._ledColorDoubleBuffer.SetColorInfo(item1.IndexInternal, currentColor, 150);
                        }
                    }
                }
            }
        }

        
        
        /// <summary>
        /// Chooses the rpm value and the blink state, optionally applies shared-memory colors, then
        /// writes each rev LED group unless a higher-priority color is already there.
        /// </summary>
        private static void SetColorsOnRpmLeds()
        {
            float rpmValue = 0f;
            bool pitLimiterActive = GameDataMediator.GetGameDataBool(GameDataIdentifier.PitLimiter) && Instance.steeringWheel.LedDataHolder.pitLimiterEnabled;

            Instance.rpmControlIsAuto = false;
            bool demoOsp = false;
            bool ospActive = false;
            List<RpmLedColorPriorityHandler> usedRpmLedPriorityHandlers;

            // In Game, or in the menu while a sim runs, live data is used: fixed speed and preset
            // read RpmNormalized, and other modes read RpmOriginalNormalized.
            if (Instance.mediatorState == LedMediatorState.Game || (Instance.mediatorState == LedMediatorState.Menu && GlobalData.IsASimRunning))
            {
                switch (RpmLedControlMode)
                {
                    case RpmLedControlMode.FixedSpeed:
                    case RpmLedControlMode.Preset:
                        rpmValue = GameDataMediator.GetGameDataFloat(GameDataIdentifier.RpmNormalized);
                        break;
                    default:
                        rpmValue = GameDataMediator.GetGameDataFloat(GameDataIdentifier.RpmOriginalNormalized);
                        Instance.rpmControlIsAuto = true;
                        break;
                }

                ospActive = GameDataMediator.GetGameDataBool(GameDataIdentifier.OptimalShiftPoint);
                Instance.rpmControlIsAuto = true;
                if (ospActive)
                {
                    // 1.1 is above any limit up to 1, so in Direct mode every rev LED lights while
                    // the optimal shift point is active.
                    rpmValue = 1.1f;
                }
            }
            else if (Instance.mediatorState == LedMediatorState.Menu)
            {
                // In the menu without a sim, RpmLedDemoVal is shown and can trigger the OSP blink.
                rpmValue = RpmLedDemoVal;
                demoOsp = true;
            }

            usedRpmLedPriorityHandlers = GetRpmLedPriorityHandlersForCurrentControlMode();

            if (!ospActive)
            {
                // The demo blink starts once the demo value reaches the highest BlinkLimit: with
                // limits 0.85 and 0.95, a value of 0.95 starts it.
                float blinkValue = usedRpmLedPriorityHandlers.Max(x => x.rpmLed.BlinkLimit);
                if (demoOsp && RpmLedDemoVal >= blinkValue)
                {
                    ospActive = true;
                }
            }

            if (Instance.useSimHubForFlagLeds || Instance.useSimHubForRevLeds)
            {
                // When either zone uses shared memory, its colors are written at priority 300,
                // above every other level used here.
                SetSimHubColorsOnRpmLeds(GetRpmLedPriorityHandlersForCurrentControlMode());
            }

            // With rev LEDs on shared memory, the local rev logic below is skipped.
            if(Instance.useSimHubForRevLeds)
                return;
                    
            for (int i = 0; i < usedRpmLedPriorityHandlers.Count; i++)
            {
                RpmLedColorPriorityHandler rpmLedColorPriority = usedRpmLedPriorityHandlers[i];
                LedColorPriorityHandler usedColorPriority;
                float activeValue = rpmLedColorPriority.rpmLed.ActiveLimit;
                float tweenTime;
                
                // The pit limiter (live data with the wheel's pitLimiterEnabled, or the demo flag)
                // beats the OSP blink, which beats normal display. The first two blink on the
                // shared tween clock; normal display uses the rpm-derived value.
                if (pitLimiterActive || RpmLedDemoPitLimiter)
                {
                    usedColorPriority = rpmLedColorPriority.ledPriorities[RpmLedDataPriorityIndex.PitLimiter];
                    tweenTime = Instance.tweenTimeCurrent;
                }
                else if (OSPBlinkEnabled & ospActive)
                {
                    usedColorPriority = rpmLedColorPriority.ledPriorities[RpmLedDataPriorityIndex.RpmNormBlink];
                    tweenTime = Instance.tweenTimeCurrent;
                }
                else
                {
                    usedColorPriority = rpmLedColorPriority.ledPriorities[RpmLedDataPriorityIndex.RpmNormActive];
                    tweenTime = GetTweenValueForRpmLed(rpmValue, activeValue);
                }

                // Only the priority of the group's first LED is checked, and the result decides
                // for every LED of the group.
                if (usedColorPriority.PriorityLevel >= Instance._ledColorDoubleBuffer.GetLedColorPriority(rpmLedColorPriority.rpmLed.HIO_LEDs[0].IndexInternal))
                {
                    foreach (HIO_LED item in rpmLedColorPriority.rpmLed.HIO_LEDs)
                    {
                        Instance._ledColorDoubleBuffer.SetColorInfo(item.IndexInternal, usedColorPriority.GetColor(tweenTime), usedColorPriority.PriorityLevel);
                    }
                }
            }
        }

        /// <summary>
        /// True only when shared memory is present and it supplies a zone that the wheel actually
        /// has.
        /// </summary>
        public static bool IsSimHubHandlingSteeringWheel()
        {
            if (Instance.steeringWheel == null)
            {
                return false;
            }

            return ((Instance.useSimHubForFlagLeds && Instance.steeringWheel.HasFlagLightsLeds()) ||
                             (Instance.useSimHubForRevLeds && Instance.steeringWheel.HasShiftLightLeds())) && SimHubDataHandler.SimHubPresent;
        }

        private static void SetSimHubColorsOnRpmLeds(List<RpmLedColorPriorityHandler> rpmLedColorPriorityHandlers)
        {
            // The sizes are byte counts: 15 rev and 6 flag Color32 values at four bytes each.
            GetSimHubLedsColors(Instance._ledColorsSimHubRev, 60, Instance._ledColorsSimHubFlag, 24);
            
            if (Instance.useSimHubForRevLeds)
            {
                for (int i = 0; i < rpmLedColorPriorityHandlers.Count; i++)
                {
                    foreach (HIO_LED item in rpmLedColorPriorityHandlers[i].rpmLed.HIO_LEDs)
                    {
                        // Rev color i goes to the LEDs of the i-th handler, so handler order
                        // follows the shared-memory order.
                        Instance._ledColorDoubleBuffer.SetColorInfo(item.IndexInternal, Instance._ledColorsSimHubRev[i], 300);
                    }
                }
            }
            
            if (!Instance.useSimHubForFlagLeds)
                return;

            List<HIO_FlagLED> flagLEDs = Instance.steeringWheel.HIODevice.LEDsFlag;
            for (int i = 0; i < flagLEDs.Count; i++)
            {
                // flagLedSimHubMap translates shared-memory slot i to this wheel's flag LED index;
                // e.g. a map of 5,4,3,2,1,0 reverses the order.
                int checkbleIndex = Instance.currentWheelLedMaps.flagLedSimHubMap[i];

                foreach (HIO_LED item in flagLEDs[checkbleIndex].HIO_LEDs)
                {
                    Instance._ledColorDoubleBuffer.SetColorInfo(item.IndexInternal, Instance._ledColorsSimHubFlag[i], 300);
                }
            }
        }

        /// <summary>
        /// Direct returns 0 or 1 by comparing rpm with the LED's limit. Smooth passes the raw rpm,
        /// leaving the LED's tween normalization range to place it. Any other mode yields 0.
        /// </summary>
        private static float GetTweenValueForRpmLed(float rpmValue, float activeValue)
        {
            return Instance._rpmLedRenderMode switch
            {
                RpmLedRenderMode.Direct => rpmValue >= activeValue ? 1 : 0,
                RpmLedRenderMode.Smooth => rpmValue,
                _ => 0f
            };
        }

        /// <summary>
        /// Used in the menu: copies the demo flag pattern onto the flag LEDs at priority 150, with
        /// colors matched to flag LEDs by position.
        /// </summary>
        private static void SetColorsFromFlagLedDemoData()
        {
            if (FlagLedDemoItemHandler == null)
            {
                return;
            }

            List<HIO_FlagLED> flagLEDs = Instance.steeringWheel.HIODevice.LEDsFlag;
            for (int i = 0; i < flagLEDs.Count; i++)
            {
                foreach (HIO_LED item in flagLEDs[i].HIO_LEDs)
                {
                    Instance._ledColorDoubleBuffer.SetColorInfo(item.IndexInternal, FlagLedDemoItemHandler.GetFlagLightColors()[i].Color, 150);
                }
            }
        }

        /// <summary>
        /// Samples wheel camera pixels into a buffer at priority 100. Without arguments it uses the
        /// current wheel, its index map and its working buffer; extra wheels pass their own layout,
        /// render-only buffer and device.
        /// </summary>
        private static void SetColorsFromRenderTextures(
            bool idleMode = false, SteeringWheelLayoutAndLedMap wheelMap = null, LedColorDoubleBuffer doubleBuffer = null, bool useBaseLayerColor = false,
            RenroTorSteeringWheel steeringWheel = null)
        {
            //properly stop using this when the application isnt playing
            if (!Application.isPlaying || ApplicationQuitManager.IsQuitting)
            {
                return;
            }

            //the wheelMap and the color buffers are based on wheels, when present in parameters they'll be used as the wheel methods need more specific render sets of data.
            int[] textureMap = Instance.indexMap;
            if (wheelMap != null)
            {
                // A layout with no index map gets one generated from the device's LED geometry, at
                // the preview texture's size.
                if (wheelMap.indexMap.Length == 0 && steeringWheel != null)
                {
                    wheelMap.wheelLedMap = CreateLedMapFromHIODevice(steeringWheel.HIODevice, new Vector2Int(Instance._texture2D.width, Instance._texture2D.height));
                    CreateIndexMapForWheelLayout(Instance._texture2D.width, wheelMap);
                }

                textureMap = wheelMap.indexMap;
            }

            LedColorDoubleBuffer colorBuffer = doubleBuffer ?? Instance._ledColorDoubleBuffer;
            steeringWheel ??= Instance.steeringWheel;
            List<HIO_LED> leds = steeringWheel.HIODevice.LEDs;
            for (int i = 0; i < leds.Count; i++)
            {
                HIO_LED item = leds[i];

                if (!item.TransmitLed)
                {
                    continue;
                }

                //LINES FLAG AND LINES REV
                if (!idleMode)
                {
                    // Outside idle mode, flag and rev LEDs that are driven locally are left to the
                    // game-data and rev passes.
                    if (item.ParentComposite is HumanInterfaceCompositeVisual parentComposite && HIOVisualCompositeAllowsRenderTextureCheck(parentComposite))
                    {
                        continue;
                    }
                }
                Color sampleColor = Color.black;
                if (useBaseLayerColor)
                {
                    sampleColor = item.ParentComposite.ColorDefault;
                }

                // The pixel is looked up with the LED's Index, while the buffer below is written
                // at the LED's list position i.
                Color testColor = Instance._nativeArray[textureMap[item.Index]];
                // A fully transparent pixel falls back to the base color when useBaseLayerColor
                // supplies one that is neither black nor clear.
                if (testColor == Color.clear && sampleColor != Color.black && sampleColor != Color.clear)
                {
                    testColor = sampleColor;
                }

                // Dim samples become black: with clearColor (0.1,0.1,0.1), a sample of
                // (0.05,0.02,0.08) turns black, while (0.05,0.2,0) is kept because its green is
                // not below the threshold.
                if (testColor.r < Instance.clearColor.r && testColor.g < Instance.clearColor.g && testColor.b < Instance.clearColor.b)
                {
                    testColor = Color.black;
                }

                colorBuffer.SetColorInfo(i, testColor, 100);
            }
        }

        //only set the flaglights/rev leds if the simhub check isnt part of the visualMapping belonging to the hio led
        private static bool HIOVisualCompositeAllowsRenderTextureCheck(HumanInterfaceCompositeVisual compositeVisual)
        {
            // True for flag LEDs when flag colors do not come from shared memory, and for rev LEDs
            // when rev colors do not; in non-idle mode the render sample then skips those LEDs.
            return (compositeVisual.VisualMapping.VisualType == SimDeviceVisualType.LEDFlag && !Instance.useSimHubForFlagLeds) ||
                   (compositeVisual.VisualMapping.VisualType == SimDeviceVisualType.LEDRPM && !Instance.useSimHubForRevLeds);
        }

        
        //get the other values on the data flag and the rev data and send it to steering wheel :)
        private static unsafe void GetSimHubLedsColors(Color32[] revBuffer, int revSize, Color32[] flagBuffer, int flagSize)
        {
            // When the mapped file is not open, the buffers keep their previous colors.
            if (!SimHubDataHandler.MemoryMappedFileOpen)
            {
                return;
            }

            // The reading state is set before the copies and cleared after them, bracketing all
            // access to the shared data.
            SimHubDataHandler.SetReadingState();

            SimHubDataHandler.GetBufferSelect();

            //REV
            IntPtr revArrayPointer = Marshal.UnsafeAddrOfPinnedArrayElement(revBuffer, 0);
            // Copies raw bytes straight into the Color32 array at four bytes per LED; the size is
            // passed both as the destination size and as the count, so it has to fit the array,
            // and 15 entries hold 60 bytes.
            Buffer.MemoryCopy(SimHubDataHandler.GetPointerToRevData(false).ToPointer(), revArrayPointer.ToPointer(), revSize, revSize);
            //FLAG
            IntPtr flagArrayPointer = Marshal.UnsafeAddrOfPinnedArrayElement(flagBuffer, 0);
            Buffer.MemoryCopy(SimHubDataHandler.GetPointerToFlagData(false).ToPointer(), flagArrayPointer.ToPointer(), flagSize, flagSize);

            SimHubDataHandler.UnsetReadingState();
        }

        #region Wheel Maps
        
        /// <summary>
        /// Returns the first layout that matches the wheel type, lists the device class and has the
        /// same display flag, or null when none does.
        /// </summary>
        private static SteeringWheelLayoutAndLedMap GetWheelLedMap(RenroTorSteeringWheelIdentifier identifier)
        {
            return Instance.WheelLedMaps.FirstOrDefault(x =>
                x.wheelLayoutType == identifier.SteeringWheelType &&
                x.wheelTypes.Contains(identifier.DeviceClass) &&
                x.withDisplay == identifier.HasDisplay);
        }

        #endregion
        

        // for every composite with leds the first active game data priority sets its color on the leds of that composite
        private static void SetColorsFromGameDataPriorities(bool flagLedsOnly = false)
        {
            // Composites are visited in device order; each one's sorted list is scanned, and the
            // first active handler colors all of its LEDs.
            List<IHumanInterfaceObjectComposite> composites = Instance.steeringWheel.HIODevice.Composites;
            for (int i = 0; i < composites.Count; i++)
            {
                IHumanInterfaceObjectComposite iHumanInterfaceObjectComposite = composites[i];
                if (iHumanInterfaceObjectComposite.HIO_LEDs.Count == 0)
                {
                    continue;
                }

                List<LedColorPriorityHandler> gameDataPriorities = Instance._dictGameDataPriorities[iHumanInterfaceObjectComposite];

                foreach (LedColorPriorityHandler priorityActionColor in gameDataPriorities)
                {
                    bool isFlagLight = iHumanInterfaceObjectComposite is HumanInterfaceCompositeVisual { VisualMapping: { VisualType: SimDeviceVisualType.LEDFlag } };
                    if (flagLedsOnly &&
                        !isFlagLight)
                    {
                        // In the menu, a non-flag composite's scan stops at its first handler in
                        // the flag range, so that handler and any lower-ranked ones are not shown
                        // there.
                        if (priorityActionColor._tweenDataHandler.identifierGameData is >= GameDataIdentifier.Flag_RED and < GameDataIdentifier.NatbinSetting1)
                        {
                            break;
                        }
                    }

                    bool exceptionRule = false;
                    // While a demo flag is selected (any value but FIA_Flags.Max), flag LEDs show
                    // that flag's handler even when its data is inactive.
                    if (isFlagLight &&
                        FlagLedDemoIdentifier != FIA_Flags.Max &&
                        GameDataMediator.GetFiaFlagsFromGameDataIdentifier(priorityActionColor._tweenDataHandler.identifierGameData) == FlagLedDemoIdentifier)
                    {
                        exceptionRule = true;
                    }

                    priorityActionColor.GetDataAndCheckIfActive();
                    if (priorityActionColor.IsActive || exceptionRule)
                    {
                        Color color = priorityActionColor.GetColor(Instance.tweenTimeCurrent);
                        foreach (HIO_LED item in iHumanInterfaceObjectComposite.HIO_LEDs)
                        {
                            // Once an LED holds a higher priority, the remaining LEDs of the
                            // composite are left unchanged; the scan still ends at the break
                            // below.
                            if (priorityActionColor.PriorityLevel < Instance._ledColorDoubleBuffer.GetLedColorPriority(item.IndexInternal))
                            {
                                break;
                            }

                            Instance._ledColorDoubleBuffer.SetColorInfo(item.IndexInternal, color, priorityActionColor.PriorityLevel);
                        }

                        break;
                    }
                }
            }
        }

        //apply the brightness set in the led profiles
        public static void ApplyBrightnessToColors(LedColorBuffer colorBuffer)
        {
            // Input LEDs use button brightness and rev and flag visuals use their zone brightness;
            // in Idle all of them use LedMediatorMaster.IdleModeBrightness. Other visual types
            // keep their color.
            List<SimDeviceLed> colorBufferBuffer = colorBuffer.GetBuffer();

            foreach (HumanInterfaceCompositeInput item in Instance.steeringWheel.HIODevice.CompositeInputs)
            {
                foreach (HIO_LED item1 in item.HIO_LEDs)
                {
                    SimDeviceLed color = colorBufferBuffer[item1.IndexInternal];
                    if (Instance.mediatorState == LedMediatorState.Idle)
                    {
                        color.Color *= LedMediatorMaster.IdleModeBrightness;
                    }
                    else
                    {
                        color.Color *= brightnessButtonLeds;
                    }
                }
            }

            foreach (HumanInterfaceCompositeVisual item in Instance.steeringWheel.HIODevice.CompositeVisuals)
            {
                foreach (HIO_LED item1 in item.HIO_LEDs)
                {
                    SimDeviceLed color = colorBufferBuffer[item1.IndexInternal];
                    if (Instance.mediatorState == LedMediatorState.Idle)
                    {
                        color.Color *= LedMediatorMaster.IdleModeBrightness;
                    }
                    else
                    {
                        switch (item.VisualMapping.VisualType)
                        {
                            case SimDeviceVisualType.LEDRPM:
                                color.Color *= brightnessRpmLeds;
                                break;
                            case SimDeviceVisualType.LEDFlag:
                                color.Color *= brightnessFlagLeds;
                                break;
                        }
                    }
                }
            }
        }

        //sort the list based on the int retreived from the dictionary
        private static void SortGameDataPrioritiesList(List<LedColorPriorityHandler> gameDataPrioritiesList)
        {
            // Compares y with x to sort in descending order, e.g. levels 155, 200 and 160 become
            // 200, 160 and 155.
            gameDataPrioritiesList.Sort((x, y) => y.PriorityLevel.CompareTo(x.PriorityLevel));
        }
        
        #region Structs
        
        /// <summary>
        /// The record gives value equality over the three fields, so equal identifiers find the
        /// same dictionary entry and match in List.Contains.
        /// </summary>
        private record WheelIdentifierRecord
        {
            public readonly SimDeviceWheelType WheelType;
            public readonly SimDeviceClass DeviceClass;
            public readonly bool WithDisplay;

            public WheelIdentifierRecord(SimDeviceWheelType wheelType, SimDeviceClass deviceClass, bool withDisplay)
            {
                WheelType = wheelType;
                DeviceClass = deviceClass;
                WithDisplay = withDisplay;
            }
        }
        
        #endregion
    }
}
