/*
 * Turns three camera readbacks (left, top and right of the wheelbase) into colors for the
 * wheelbase LEDs, sends them to the device, and syncs the color picker, brightness and on/off
 * toggle UI with LED profiles. Start registers one async render callback per camera. Each callback
 * stores its pixel array, marks that side as received and calls RenderColorsToDevice, which fills
 * that side's LEDs (or the whole buffer from the base color layer) according to the master
 * mediator state. Once all three sides have arrived, brightness is applied, the double buffer is
 * swapped and the LEDs are sent. SetUpForNewWheelbase must run before any of this can do work,
 * because it creates the buffers and index maps and enables the cameras; static BaseColor,
 * BrightnessLeds and LedToggle are shared with the UI callbacks.
 */
using Race_Hub_Scripts.MelteNo.DataObjects.Wheelbase;
using System;
using System.Collections.Generic;
using System.Linq;
using CameraRendering;
using Display.Profile;
using LEDHandling;
using Optimization;
using ProfileManagement;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services.SteeringWheel;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.Devices.Wheelbase;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using UI.ProductGraphics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.UI;

namespace Mediators.LedRendering
{
    /// <summary>
    /// Singleton, so the static methods all reach their state through Instance.
    /// </summary>
    public class LedMediatorWheelbase : SingletonMonoBehaviour<LedMediatorWheelbase>
    {
        #region Serialized Fields

        [SerializeField] private Material materialrenderVizualizationLeft;
        [SerializeField] private Material materialrenderVizualizationTop;
        [SerializeField] private Material materialrenderVizualizationRight;

        /// <summary>
        /// Per-channel threshold: a texel whose r, g and b are all below these values is sent as
        /// black in SetColorsFromRenderTextures.
        /// </summary>
        [SerializeField] private Color clearColor = new Color(0.02745098f, 0.02745098f, 0.02745098f);

        /// <summary>
        /// Replaced in Start by an array sized to the combined texture, whose default elements are
        /// all-zero colors; SetPixels with it wipes the debug texture before the LEDs are drawn.
        /// </summary>
        private Color[] clearTextureColorArr = { Color.black };
        private Color defaultOrangeColor;
        /// <summary>
        /// Passed to SendAllLedsWithAction on every transmission.
        /// </summary>
        [SerializeField] private bool use16BitColors;

        #endregion
        #region Public static fields

        /// <summary>
        /// Keeps the last requested color even while LedToggle is off; Start resets it to the
        /// default orange.
        /// </summary>
        public static Color BaseColor = new Color(1f, 0.4823529f, 0.0f);
        /// <summary>
        /// Multiplier used for the UI overlays in SetBaseColor and for the LED colors in
        /// ApplyBrightnessToColors outside Idle.
        /// </summary>
        public static float BrightnessLeds = 1f;

        /// <summary>
        /// When false, SetBaseColor writes black into the base layer instead of the requested
        /// color.
        /// </summary>
        public static bool LedToggle = true;

        #endregion

        #region Private fields

        /// <summary>
        /// Pixel arrays from the latest async readback of each camera, stored by the SetTexture2D
        /// callbacks and read through GetNativeArrayAndIndexMap.
        /// </summary>
        [NativeDisableContainerSafetyRestriction] private NativeArray<Color32> _nativeArrayTop;
        [NativeDisableContainerSafetyRestriction] private NativeArray<Color32> _nativeArrayLeft;
        [NativeDisableContainerSafetyRestriction] private NativeArray<Color32> _nativeArrayRight;
        /// <summary>
        /// Set as each side's readback arrives; RenderColorsToDevice transmits only when all three
        /// are set, then clears them.
        /// </summary>
        private bool _nativeArrayLeftReceived;
        private bool _nativeArrayTopReceived;
        private bool _nativeArrayRightReceived;

        /// <summary>
        /// For each side, the position in that camera's pixel array for every LED of every strip on
        /// that side, laid out strip slot by strip slot; built by
        /// CalculateIndexMapForWheelbaseSide.
        /// </summary>
        private int[] indexMapTop;
        private int[] indexMapLeft;
        private int[] indexMapRight;

        /// <summary>
        /// Debug view with one row per strip index and one column per LED index in the strip, drawn
        /// in RenderColorsToDevice.
        /// </summary>
        private Texture2D _texture2DCombined;

        private RenroTorWheelbase wheelbase;
        /// <summary>
        /// Per device class, a list indexed by strip number saying whether that strip reads the top
        /// row of its camera texture (true) or row 0; if the class has no entry, row 0 is used.
        /// </summary>
        [SerializeField] List<SerializableKeyValuePair<SimDeviceClass, List<bool>>> ledStripUsesTopOfTexture = new List<SerializableKeyValuePair<SimDeviceClass, List<bool>>>(6);

        #region LEDs

        [SerializeField] private LedMediatorState mediatorState;

        /// <summary>
        /// Filled with 156 entries in Start; SetBaseColor sets every entry to the same color, and
        /// SetColorsFromBaseLayer copies it entry by entry into the LED buffer.
        /// </summary>
        [SerializeField] private List<Color> ledLayerBase;
        
        /// <summary>
        /// The buffer pair created per wheelbase; _ledColorBuffer is the side being written and is
        /// fetched again after each swap.
        /// </summary>
        private LedColorDoubleBuffer _ledColorDoubleBuffer;
        private LedColorBuffer _ledColorBuffer;

        #endregion

        #region GUI

        [SerializeField] private CanvasGroup _BrightnessSliderCanvasGroup;
        [SerializeField] private CanvasGroup _ColorPickerCanvasGroup;
        [SerializeField] private LEDColorPickerHSV _colorPickerHSV;
        [SerializeField] private ToggleButtonHandler _toggleButtonHandler;
        [SerializeField] private Button _defaultColorButton;

        /// <summary>
        /// True when the current profile holds saved wheelbase LED settings; SetStartColor applies
        /// the device default color only while this is false.
        /// </summary>
        private bool _hasSavedColor;

        #endregion
        
        #region Debug
        [SerializeField] private bool logFps;

        private static int _countThisSec;
        private static float _timeAtSecCountStart;

        #endregion

        #endregion

        #region Unity overrides

        /// <summary>
        /// Keeps the wheelbase cameras off until SetUpForNewWheelbase finds a wheelbase with LEDs.
        /// </summary>
        private void Start()
        {
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChanged; 
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseLeft, false);
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseRight, false);
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseTop, false);
            
            // Point filtering keeps each LED a sharp single texel in the debug materials.
            _texture2DCombined = new Texture2D(26, 6, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Repeat,
                filterMode = FilterMode.Point
            };
            // 26 × 6 = 156 entries, which is the length SetPixels needs for this texture.
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.clearTextureColorArr = new Color[_texture2DCombined.width * _texture2DCombined.height];

            ledLayerBase = new List<Color>();
            // 156 entries, so SetColorsFromBaseLayer can index one entry per LED for a buffer of
            // up to 156 LEDs.
            for (int i = 0; i < 156; i++)
            {
                ledLayerBase.Add(SteeringWheelLedDataHolder.assOrange);
            }

            _colorPickerHSV.AddColorChangedFullBrightnessAction(SetColorDrag);
            _colorPickerHSV.AddColorChangedFullBrightnessDragEndAction(SetColorDragEnd);

            _toggleButtonHandler.AddToToggleButtonDelegate(OnLedToggle);
            _defaultColorButton.onClick.AddListener(OnClickDefaultColorButton);
            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);

            // Each callback receives the camera and an index into its readback buffer; the pixel
            // array it gets is routed to the matching side.
            CameraRenderer.AddAsyncRenderAction((cam, index) =>
            {
                SetTexture2DTop(cam.buffer.GetNativeArray(index));
            }, CameraRendererCameraIdentifier.RTTWheelbaseTop);
            CameraRenderer.AddAsyncRenderAction((cam, index) =>
            {
                SetTexture2DLeft(cam.buffer.GetNativeArray(index));
            }, CameraRendererCameraIdentifier.RTTWheelbaseLeft);
            CameraRenderer.AddAsyncRenderAction((cam, index) =>
            {
                SetTexture2DRight(cam.buffer.GetNativeArray(index));
            }, CameraRendererCameraIdentifier.RTTWheelbaseRight);

            defaultOrangeColor = SteeringWheelLedDataHolder.assOrange;

            BaseColor = defaultOrangeColor;
            BrightnessLeds = 1f;
            // Syncs the toggle button with the static LedToggle, which may hold a value from
            // earlier use.
            _toggleButtonHandler.SetButtonState(LedToggle,true);

        }
        
        /// <summary>
        /// Copies the inspector logFps flag to the communication service, writing it only when the
        /// two differ; it does nothing until a wheelbase with a communication service is set.
        /// </summary>
        private void Update()
        {
            if (wheelbase == null)
            {
                return;
            }

            if (wheelbase.CommunicationService == null)
            {
                return;
            }

            if (wheelbase.CommunicationService.logFps.Equals(logFps))
            {
                return;
            }

            wheelbase.CommunicationService.logFps = logFps;
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Ignores every device type but wheelbases. An Added event sets up the current wheelbase;
        /// any other event type drops it and turns the cameras off, so RenderColorsToDevice returns
        /// early from then on.
        /// </summary>
        private void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.Wheelbase)
            {
                return;
            }

            if (deviceChangedEventArgs.eventType == DeviceChangedEventType.Added)
            {
                SetUpForNewWheelbase(WheelbaseDataMediator.GetCurrentRenroTorWheelbase());
            }
            else
            {
                wheelbase = null;
                CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseLeft, false);
                CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseRight, false);
                CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseTop, false);
            }
        }
        
        /// <summary>
        /// With no saved wheelbase data the color falls back to the default orange while brightness
        /// and toggle keep their current values. Otherwise all three come from the profile; First
        /// throws if the saved lists hold no Wheelbase entry.
        /// </summary>
        private void OnProfileChange()
        {
            DefaultLEDSerializables defaultWheelbase = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();

            Color LEDColor;
            
            if (defaultWheelbase == null || defaultWheelbase.IsNull())
            {
                _hasSavedColor = false;
                LEDColor = defaultOrangeColor;
            }
            else
            {
                _hasSavedColor = true;
                LEDColor = defaultWheelbase.deviceDefaultColor.First(x => x.Key == SimDeviceType.Wheelbase).Value;
                BrightnessLeds = defaultWheelbase.deviceDefaultBrightness.First(x => x.Key == SimDeviceType.Wheelbase).Value;
                LedToggle = defaultWheelbase.deviceDefaultLedToggle.First(x => x.Key == SimDeviceType.Wheelbase).Value;
            }
            _toggleButtonHandler.SetButtonState(LedToggle, true);
            SetColorPickerCanvasGroupEnabled(LedToggle);

            bool assistsEnabled = LedMediatorMaster.GetDeviceAnyAssistsState(SimDeviceType.Wheelbase);
            // The brightness slider is treated as in use whenever the LEDs are on or any assist is
            // active for the wheelbase.
            SetBrightnessSliderCanvasGroupEnabled(LedToggle || assistsEnabled);

            // The picker is positioned first, then SetBaseColor pushes the color into the base
            // layer and the UI overlays.
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(LEDColor, true, BrightnessLeds);
            SetBaseColor(LEDColor);
        }

        /// <summary>
        /// Needs wheelbase to be set, which SetUpForNewWheelbase does right before calling this.
        /// </summary>
        public void SetStartColor()
        {
            if (!_hasSavedColor)
            {
                _colorPickerHSV.SetColorAndPickerPositionFromRGB(ConverterUtil.ConvertSystemColorToUnityColor(wheelbase.DefaultSolidColor), true, 0f);
                SetBaseColor(ConverterUtil.ConvertSystemColorToUnityColor(wheelbase.DefaultSolidColor));
            }
        }

        /// <summary>
        /// Does nothing for null. Buffers and the start color are set before the LED check, so a
        /// wheelbase without LEDs or with class None still gets buffers, but its cameras are not
        /// enabled and no index maps are built.
        /// </summary>
        public static void SetUpForNewWheelbase(RenroTorWheelbase wheelbase)
        {
            if (wheelbase == null)
            {
                return;
            }

            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._ledColorDoubleBuffer = new LedColorDoubleBuffer(wheelbase.Leds);
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._ledColorBuffer = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._ledColorDoubleBuffer.GetBuffer();

            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.wheelbase = wheelbase;
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.SetStartColor();

            if (!SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.wheelbase.HasLEDs() || SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.wheelbase.GetDeviceIdentifier().DeviceClass == SimDeviceClass.None)
            {
                return;
            }

            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseLeft, true);
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseRight, true);
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTWheelbaseTop, true);

            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.indexMapLeft = CalculateIndexMapForWheelbaseSide(CameraRendererCameraIdentifier.RTTWheelbaseLeft, WheelbaseLedStripSide.Left);
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.indexMapTop = CalculateIndexMapForWheelbaseSide(CameraRendererCameraIdentifier.RTTWheelbaseTop, WheelbaseLedStripSide.Top);
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.indexMapRight = CalculateIndexMapForWheelbaseSide(CameraRendererCameraIdentifier.RTTWheelbaseRight, WheelbaseLedStripSide.Right);
            
            //Get Sync count per Steering Wheel Device
            int syncCount = DeviceRenderingDirector.GetSyncCount();
            //now divide by SyncCount
            int framesTargetForDevice = FPSTarget.Target / syncCount;
            // Integer division can give 0, for example a target of 10 with a sync count of 20, so
            // it is clamped to 1. With a target of 60 and a sync count of 2 this gives 30, so the
            // frame time is 1000 / 30 ≈ 33.3 ms.
            if (framesTargetForDevice < 1)
            {
                framesTargetForDevice = 1;
            }
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.wheelbase?.CommunicationService?.SetFrameTimeTargetAndBufferSize(1000f / framesTargetForDevice);
        }

        /// <summary>
        /// Treats the readback as rows of width texels, so LED i of a strip reading row r sits at
        /// width × r + i. Example: width 40 and height 4 with the top row selected gives row 3, so
        /// the strip's LEDs map to 120, 121 and so on. Strip slot k fills entries k ×
        /// LedStripLength up to (k + 1) × LedStripLength − 1.
        /// </summary>
        private static int[] CalculateIndexMapForWheelbaseSide(CameraRendererCameraIdentifier cameraIdentifier, WheelbaseLedStripSide ledStripSide)
        {
            List<int> usedLedStrips = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.wheelbase.LedStripIndexesPerSideDict[ledStripSide];
            int[] ledStripSizeTotal = new int[SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.wheelbase.LedStripLength * usedLedStrips.Count];
            var deviceClass = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.wheelbase.GetDeviceIdentifier().DeviceClass;

            var cameraRendererCamera = CameraRenderer.GetCameraRendererCamera(cameraIdentifier);
            for (var usedLedStripIndex = 0; usedLedStripIndex < usedLedStrips.Count; usedLedStripIndex++)
            {
                var texelHeightForLedStrip = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.GetTexelHeightForLedStrip(usedLedStrips[usedLedStripIndex], cameraRendererCamera.renderTexture.height, deviceClass);
                for (var ledIndex = 0; ledIndex < SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.wheelbase.LedStripLength; ledIndex++)
                {
                    ledStripSizeTotal[usedLedStripIndex * SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.wheelbase.LedStripLength + ledIndex] = cameraRendererCamera.renderTexture.width * texelHeightForLedStrip + ledIndex;
                }
            }

            return ledStripSizeTotal;
        }

        /// <summary>
        /// Resets the picker and base layer to the default orange at full brightness, then tells
        /// the master that profiles changed so the choice can be saved.
        /// </summary>
        public void OnClickDefaultColorButton()
        {
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(defaultOrangeColor, false, 1f);
            SetBaseColor(defaultOrangeColor);
            LedMediatorMaster.ProfilesUpdated();
        }

        /// <summary>
        /// Applies the picker's full-brightness color again, so the base layer switches between
        /// that color and black according to the new state.
        /// </summary>
        public void OnLedToggle(bool state)
        {
            LedToggle = state;
            SetBaseColor(_colorPickerHSV.colorRGBFullBrightness);
            SetColorPickerCanvasGroupEnabled(state);

            bool assistsEnabled = LedMediatorMaster.GetDeviceAnyAssistsState(SimDeviceType.Wheelbase);
            SetBrightnessSliderCanvasGroupEnabled(state || assistsEnabled);
            LedMediatorMaster.ProfilesUpdated();
        }

        /// <summary>
        /// The CanvasGroup component is enabled only while the state is false, so its settings take
        /// effect only when the LEDs are off.
        /// </summary>
        private void SetColorPickerCanvasGroupEnabled(bool state)
        {
            _ColorPickerCanvasGroup.enabled = !state;
        }

        /// <summary>
        /// Same inverted rule as the color picker group: the group is enabled only when the state
        /// is false.
        /// </summary>
        private void SetBrightnessSliderCanvasGroupEnabled(bool state)
        {
            _BrightnessSliderCanvasGroup.enabled = !state;
        }

        /// <summary>
        /// Called continuously while dragging; unlike SetColorDragEnd it does not notify the
        /// master, so the profile is not updated until the drag ends.
        /// </summary>
        public void SetColorDrag(Color color, float brightness)
        {
            BrightnessLeds = brightness;
            SetBaseColor(color);
        }

        public void SetColorDragEnd(Color color, float brightness)
        {
            BrightnessLeds = brightness;
            SetBaseColor(color);
            LedMediatorMaster.ProfilesUpdated();
        }

        /// <summary>
        /// The overlays get the brightness-scaled color with alpha 1. Example: color (1, 0.5, 0) at
        /// brightness 0.5 gives (0.5, 0.25, 0). The LED base layer keeps the unscaled color,
        /// because brightness is applied later in ApplyBrightnessToColors.
        /// </summary>
        public static void SetBaseColor(Color color)
        {
            BaseColor = color;
            if (!LedToggle)
            {
                color = Color.black;
            }
            for (var i = 0; i < SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.ledLayerBase.Count; i++)
            {
                SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.ledLayerBase[i] = color;
            }

            SetAllLEDOverlaysColor(new Color(color.r * BrightnessLeds, color.g * BrightnessLeds, color.b * BrightnessLeds));
        }

        /// <summary>
        /// Recolors every LED image that the product graphics panel returns for the wheelbase.
        /// </summary>
        private static void SetAllLEDOverlaysColor(Color color)
        {
            List<Image> imageList = PanelProductGraphicsHandler.GetLEDImages(SimDeviceType.Wheelbase);

            foreach (Image image in imageList)
            {
                image.color = color;
            }
        }

        /// <summary>
        /// Gives the communication side the buffer it reads from; it depends on
        /// SetUpForNewWheelbase having created the double buffer.
        /// </summary>
        public static LedColorBuffer GetBufferForTransmission()
        {
            return SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._ledColorDoubleBuffer.GetBufferForTransmission();
        }

        #endregion

        #region Texture to LEDs

        #region SetTexture2D Callbacks

        /// <summary>
        /// Each of these three callbacks stores the newest readback for its side before rendering,
        /// so GetNativeArrayAndIndexMap sees the current pixels.
        /// </summary>
        private static void SetTexture2DTop(NativeArray<Color32> nativeArray)
        {
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._nativeArrayTop = nativeArray;
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._nativeArrayTopReceived = true;
            RenderColorsToDevice(WheelbaseLedStripSide.Top);
        }

        private static void SetTexture2DLeft(NativeArray<Color32> nativeArray)
        {
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._nativeArrayLeft = nativeArray;
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._nativeArrayLeftReceived = true;
            RenderColorsToDevice(WheelbaseLedStripSide.Left);
        }

        private static void SetTexture2DRight(NativeArray<Color32> nativeArray)
        {
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._nativeArrayRight = nativeArray;
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._nativeArrayRightReceived = true;
            RenderColorsToDevice(WheelbaseLedStripSide.Right);
        }

        #endregion

        /// <summary>
        /// Returns without changes if LED communication is disabled in the settings, there is no
        /// wheelbase, a save command is queued while the unsaved-settings bit is set, or the device
        /// has no LEDs.
        /// </summary>
        private static void RenderColorsToDevice(WheelbaseLedStripSide stripSide)
        {
            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.DisableLEDCommunication))
            {
                return;
            }

            RenroTorWheelbase renroTorWheelbase = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.wheelbase;
            if (renroTorWheelbase == null)
            {
                return;
            }

            if (renroTorWheelbase.SaveCommandInQueue && renroTorWheelbase[WheelbaseSimucubeStatusBits.UNSAVED_SETTINGS_BIT].Status)
            {
                return;
            }

            if (!renroTorWheelbase.HasLEDs())
            {
                return;
            }

            
            CheckMediatorState();

            // Game fills this side from the camera and uses the base color where a texel is
            // transparent. Idle reads the camera only. Menu, IdleNoEffects and Quitting copy the
            // base layer into the whole buffer.
            switch (SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.mediatorState)
            {
                case LedMediatorState.Game:
                    SetColorsFromRenderTextures(true, stripSide);
                    break;
                case LedMediatorState.Menu:
                    SetColorsFromBaseLayer();
                    break;
                case LedMediatorState.Idle:
                    SetColorsFromRenderTextures(false, stripSide);
                    break;
                case LedMediatorState.IdleNoEffects:
                case LedMediatorState.Quitting:
                    SetColorsFromBaseLayer();
                    if (SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.mediatorState == LedMediatorState.Quitting)
                    {
                        // Starts the master's quit wait coroutine on every call made while the
                        // state is Quitting.
                        CoroutineHandler.StartCoroutineExternalWithAction(SingletonMonoBehaviour<LedMediatorMaster>.Instance.CO_waitForColorOnQuit());
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Sends only once all three sides have arrived since the last send, so one
            // transmission holds a full frame. Clearing the flags first starts the next batch
            // fresh.
            if (SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._nativeArrayTopReceived && SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._nativeArrayLeftReceived &&
                SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._nativeArrayRightReceived)
            {
                SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._nativeArrayTopReceived = false;
                SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._nativeArrayLeftReceived = false;
                SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._nativeArrayRightReceived = false;


                // Brightness is applied to the written buffer before the swap, then
                // _ledColorBuffer is switched to the buffer now open for writing.
                ApplyBrightnessToColors();
                SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._ledColorDoubleBuffer.SwapBuffer();
                SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._ledColorBuffer = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._ledColorDoubleBuffer.GetBuffer();

                renroTorWheelbase.CommunicationService?.SendAllLedsWithAction(true, SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.use16BitColors);
            }
            else
            {
                return;
            }

            // The debug texture is drawn only when a graphics update is needed, debugging is on
            // and the application is playing.
            if (GraphicsOptimization.graphicsUpdateNotNeeded)
            {
                return;
            }

            if (!DebugManager.IsDebugging)
            {
                return;
            }

            if (!Application.isPlaying)
            {
                return;
            }

            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.materialrenderVizualizationLeft.mainTexture = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._texture2DCombined;
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.materialrenderVizualizationTop.mainTexture = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._texture2DCombined;
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.materialrenderVizualizationRight.mainTexture = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._texture2DCombined;

            // Wipes the texture, writes one texel per LED at (index in strip, strip index), then
            // Apply uploads the change to the GPU.
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._texture2DCombined.SetPixels(SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.clearTextureColorArr);

            foreach (WheelbaseLed led in SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._ledColorBuffer.GetBuffer())
            {
                SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._texture2DCombined.SetPixel(led.IndexInStrip, led.StripIndex, led.Color);
            }

            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._texture2DCombined.Apply();
        }


        /// <summary>
        /// Copies the master's current state, so every side and frame follows the global mediator
        /// state.
        /// </summary>
        private static void CheckMediatorState()
        {
            SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.mediatorState = LedMediatorMaster.MediatorStateCurrent;
        }

        /// <summary>
        /// LED i gets base-layer entry i with priority 0, so the buffer may hold no more than the
        /// 156 entries created in Start.
        /// </summary>
        private static void SetColorsFromBaseLayer()
        {
            List<SimDeviceLed> leds = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._ledColorBuffer.GetBuffer();
            
            for (var index = 0; index < leds.Count; index++)
            {
                var led = leds[index];
                led.Color = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.ledLayerBase[index];
                led.ColorPriority = 0;
            }
        }

        /// <summary>
        /// Does nothing when not playing or while quitting.
        /// </summary>
        private static void SetColorsFromRenderTextures(bool useBaseLayerColor, WheelbaseLedStripSide stripSide)
        {
            if (!Application.isPlaying || ApplicationQuitManager.IsQuitting)
            {
                return;
            }
            RenroTorWheelbase renroTorWheelbase = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.wheelbase;

            List<int> usedLedStrips = renroTorWheelbase.LedStripIndexesPerSideDict[stripSide];
            List<SimDeviceLed> ledColors = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._ledColorBuffer.GetBuffer();
            for (int usedLedStripIndex = 0; usedLedStripIndex < usedLedStrips.Count; usedLedStripIndex++)
            {
                (NativeArray<Color32> nativeArray, int[] indexMap) = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.GetNativeArrayAndIndexMap(stripSide);

                // Start of this strip within the LED buffer, for example 13 × 2 = 26 for strip 2
                // with 13 LEDs per strip; textureOffset is this strip's slot within the side's
                // index map.
                int ledStripIndex = renroTorWheelbase.LedStripLength * usedLedStrips[usedLedStripIndex];
                int textureOffset = usedLedStripIndex * renroTorWheelbase.LedStripLength;
                //This parses the texture in the following manner:
                // <--0-->
                // ^     |
                // |     |
                // |     v
                // <--1-->
                // ^     |
                // |     |
                // |     v
                // <--2-->

                for (int lightIndex = 0; lightIndex < renroTorWheelbase.LedStripLength; lightIndex++)
                {
                    Color baseLayerColor = Color.black;
                    if (useBaseLayerColor)
                    {
                        // SetBaseColor gives every entry the same color, so indexing by strip slot
                        // gives the current base color.
                        baseLayerColor = SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.ledLayerBase[usedLedStripIndex];
                    }

                    Color ledColor = nativeArray[indexMap[textureOffset + lightIndex]];
                    // A fully transparent texel takes the base color, but only in Game mode
                    // (otherwise baseLayerColor stays black) and only when that color is not black
                    // or clear.
                    if (ledColor == Color.clear && baseLayerColor != Color.black && baseLayerColor != Color.clear)
                    {
                        ledColor = baseLayerColor;
                    }

                    if (ledColor.r < SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.clearColor.r && ledColor.g < SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.clearColor.g &&
                        ledColor.b < SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.clearColor.b)
                    {
                        ledColor = Color.black;
                    }

                    // Texture order is reversed along the strip: with 13 LEDs per strip at offset
                    // 26, lightIndex 0 writes LED 13 − 1 − 0 + 26 = 38 and lightIndex 12 writes
                    // LED 26.
                    ledColors[renroTorWheelbase.LedStripLength - 1 - lightIndex + ledStripIndex].Color = ledColor;
                }
            }
        }

        /// <summary>
        /// Pairs each side with its latest readback and index map; any other side value throws.
        /// </summary>
        private (NativeArray<Color32>, int[]) GetNativeArrayAndIndexMap(WheelbaseLedStripSide stripSide)
        {
            switch (stripSide)
            {
                case WheelbaseLedStripSide.Left:
                    return (_nativeArrayLeft, indexMapLeft);
                case WheelbaseLedStripSide.Top:
                    return (_nativeArrayTop, indexMapTop);
                case WheelbaseLedStripSide.Right:
                    return (_nativeArrayRight, indexMapRight);
                default:
                    throw new ArgumentOutOfRangeException(nameof(stripSide), stripSide, null);
            }
        }

        /// <summary>
        /// Looks through every entry, so if the class appears more than once the last match wins.
        /// Row 0 is used when the class is missing or the flag is false, and the top row (height −
        /// 1) when it is true; the list must have an entry for stripIndex.
        /// </summary>
        private int GetTexelHeightForLedStrip(int stripIndex, int textureHeight, SimDeviceClass deviceClass)
        {
            bool useTop = false;
            bool found = false;
            
            foreach (var ledStripUusedTopOfTexture in ledStripUsesTopOfTexture)
            {
                if (ledStripUusedTopOfTexture.Key == deviceClass)
                {
                    useTop = ledStripUusedTopOfTexture.Value[stripIndex];
                    found = true;
                }
            }

            if (!found)
            {
                return 0;
            }

            if (!useTop)
            {
                return 0;
            }

            return textureHeight - 1;
        }

        /// <summary>
        /// In Idle every LED is scaled by the master's idle brightness instead of BrightnessLeds.
        /// Unity's color-times-float also scales alpha.
        /// </summary>
        private static void ApplyBrightnessToColors()
        {
            foreach (SimDeviceLed led in SingletonMonoBehaviour<LedMediatorWheelbase>.Instance._ledColorBuffer.GetBuffer())
            {
                if (SingletonMonoBehaviour<LedMediatorWheelbase>.Instance.mediatorState == LedMediatorState.Idle)
                {
                    led.Color *= LedMediatorMaster.IdleModeBrightness;
                    continue;
                }

                led.Color *= BrightnessLeds;
            }
        }

        #endregion
    }
}
