/*
 * Drives the pedal LED colours. It keeps a chosen base colour, brightness and on/off toggle,
 * mirrors them onto the product UI images and 3D model materials, and restores them from the LED
 * profile. On each synced render callback it fills the pedal's writable LED buffer from either the
 * base layer or the sampled render colours, scales the result by brightness, swaps the double
 * buffer and asks the pedal's LED service to send. SetUpForNewPedals, which runs when a pedal is
 * added, must run before any render work, because it creates the buffers and the debug texture.
 * State is shared through static fields and the singleton instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CameraRendering;
using Optimization;
using ProfileManagement;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.Analog;
using Race_Hub_Scripts.Services.SteeringWheel;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.Utils;
using ServicesAndManagers;
using UI.ProductGraphics;
using UI.WheelButtonSelector;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UtilsGeneric;
using Display;
using Display.Profile;

namespace Mediators.LedRendering
{

    public class LedMediatorPedals : SingletonMonoBehaviour<LedMediatorPedals>
    {
        /// <summary>
        /// Per-channel threshold: a sampled colour whose r, g and b are all below this value is
        /// forced to pure black in SetColorsFromRenderTextures.
        /// </summary>
        [SerializeField] private Color clearColor = new Color(0.02745098f, 0.02745098f, 0.02745098f);
        /// <summary>
        /// Holds the last colour passed to SetBaseColor, even while LedToggle is off, so the real
        /// choice is kept while the LEDs show black.
        /// </summary>
        public static Color BaseColor = new Color(1, 0.48235294f, 0);
        /// <summary>
        /// Multiplies the base colour for the UI and model overlays, and multiplies the LED buffer
        /// colours in ApplyBrightnessToColors in every state except Idle.
        /// </summary>
        public static float BrightnessLeds = 1f;
        /// <summary>
        /// When false, SetBaseColor writes black into the base layer and overlays, and
        /// OnProfileChange sends black to the device.
        /// </summary>
        public static bool LedToggle = true;
        [SerializeField] private Material materialrenderVizualization;
        [SerializeField] private Material materialrenderVizualizationClutch;
        private Color defaultOrangeColor;
        private Texture2D _texture2D;
        /// <summary>
        /// Latest colour array handed in by the render callback; SetColorsFromRenderTextures reads
        /// it by LED index.
        /// </summary>
        [Unity.Collections.LowLevel.Unsafe.NativeDisableContainerSafetyRestriction] private Unity.Collections.NativeArray<Color32> _nativeArray;
        /// <summary>
        /// Overwritten by CheckMediatorState on every render call, so the serialized value only
        /// matters before the first call.
        /// </summary>
        [SerializeField] private LedMediatorState mediatorState;
        [SerializeField] private PedalProgrammedLedEffect programmedLedEffect;
        private RenroTorPedal pedal;
        /// <summary>
        /// Rebuilt in Start with 33 entries and indexed by LED index, so a pedal whose buffer holds
        /// more than 33 LEDs would index past its end.
        /// </summary>
        [SerializeField] private List<Color> ledLayerBase;
        /// <summary>
        /// _ledColorBuffer is the writable side of this double buffer, and it is fetched again
        /// after every swap.
        /// </summary>
        private LedColorDoubleBuffer _ledColorDoubleBuffer;
        private LedColorBuffer _ledColorBuffer;
        [SerializeField] private CanvasGroup _BrightnessSliderCanvasGroup;
        [SerializeField] private CanvasGroup _ColorPickerCanvasGroup;
        [SerializeField] private LEDHandling.LEDColorPickerHSV _colorPickerHSV;
        /// <summary>
        /// Starts as a single black entry; SetClearColorArray resizes it to the texture's pixel
        /// count, filled with default Color values (0,0,0,0), to wipe the debug texture.
        /// </summary>
        private Color[] clearTextureColorArr = { Color.black };
        [SerializeField] private ToggleButtonHandler _toggleButtonHandler;
        [SerializeField] private Button _defaultColorButton;
        /// <summary>
        /// Scratch colours reused by the programmed effects; each per-pedal colour only ever has
        /// one channel written, so its other channels stay 0.
        /// </summary>
        private Color colorEffectInputFullStrip = Color.black;
        private Color colorEffectInputPerPedalThrottle = Color.black;
        private Color colorEffectInputPerPedalBrake = Color.black;
        private Color colorEffectInputPerPedalClutch = Color.black;
        [SerializeField] private MeshRenderer[] pedalLEDRenderer;
        [SerializeField] private MeshRenderer[] pedalLEDGlow;
        [SerializeField] private bool logFps;
        /// <summary>
        /// Set by OnProfileChange; when true, SetStartColor leaves the profile's colour in place
        /// instead of the pedal's default.
        /// </summary>
        private bool _hasSavedColor;
        

        /// <summary>
        /// Counts render callbacks within the current one-second window; a window start of 0 means
        /// counting has not begun yet.
        /// </summary>
        private static int _countThisSec;
        private static float _timeAtSecCountStart;

        /// <summary>
        /// Keeps the pedal render camera disabled until OnDeviceChanged sees a pedal being added,
        /// and fills the base layer with the default orange at full brightness.
        /// </summary>
        private void Start() {
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChanged;
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTPedals, false);
            _colorPickerHSV.AddColorChangedFullBrightnessAction(SetColorDrag);
            _colorPickerHSV.AddColorChangedFullBrightnessDragEndAction(SetColorDragEnd);
            _toggleButtonHandler.AddToToggleButtonDelegate(OnLedToggle);
            _defaultColorButton.onClick.AddListener(OnClickDefaultColorButton);
            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);
            CameraRendererCheckerPedalShifterHandbrake.AddSyncRenderAction(RenderColorsToDevice);
            ledLayerBase = new List<Color>();
            for (int i = 0; i < 33; i++) {
                ledLayerBase.Add(SteeringWheelLedDataHolder.assOrange);
            }
            defaultOrangeColor = SteeringWheelLedDataHolder.assOrange;
            BrightnessLeds = 1f;
            // Pushes the current static toggle value into the button so the UI matches it from the
            // start.
            _toggleButtonHandler.SetButtonState(LedToggle, true);
        }

        /// <summary>
        /// Loads colour, brightness and toggle from the current profile's pedal entry. Each First
        /// call throws if its collection has no Pedal key, so a non-null profile must contain all
        /// three entries.
        /// </summary>
        private void OnProfileChange()
        {
            DefaultLEDSerializables defaultLedSerializables = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();

            Color defaultColor;
                
            // With no saved data the default orange is used, and _hasSavedColor stays false so
            // SetStartColor can later apply the pedal's own default colour.
            if (defaultLedSerializables == null || defaultLedSerializables.IsNull()) {
                _hasSavedColor = false;
                defaultColor = defaultOrangeColor;
            }
            else {
                
                _hasSavedColor = true;
                defaultColor = defaultLedSerializables.deviceDefaultColor.First(x => x.Key == SimDeviceType.Pedal).Value;
                BrightnessLeds = defaultLedSerializables.deviceDefaultBrightness.First(x => x.Key == SimDeviceType.Pedal).Value;
                LedToggle = defaultLedSerializables.deviceDefaultLedToggle.First(x => x.Key == SimDeviceType.Pedal).Value;
                _toggleButtonHandler.SetButtonState(LedToggle, true);
            }
            
            _toggleButtonHandler.SetButtonState(LedToggle, true);      
            // Both canvas groups receive the inverted state; the slider group stays enabled only
            // while both the toggle and every assist are off.
            SetColorPickerCanvasGroupEnabled(LedToggle);
            bool anyAssistsState = LedMediatorMaster.GetDeviceAnyAssistsState(SimDeviceType.Pedal);
            SetBrightnessSliderCanvasGroupEnabled(LedToggle | anyAssistsState);
            // The picker and overlays are updated even when no pedal is connected; only the device
            // write below needs one.
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(defaultColor, true, BrightnessLeds);
            SetBaseColor(defaultColor);
            if (MediatorPedalsMaster.CurrentPedal == null) {
                return;
            }
            
            // Brightness is baked into the colour sent to the device, e.g. (1, 0.5, 0) at
            // brightness 0.5 gives (0.5, 0.25, 0).
            Color colorToSet = new Color(defaultColor.r * BrightnessLeds,
                defaultColor.g * BrightnessLeds,
                defaultColor.b * BrightnessLeds);
            
            // Writes and saves pedal settings only when the colour differs from the pedal's stored
            // RGB, so repeated profile loads with the same colour do not re-save.
            if (ConverterUtil.ConvertUnityColorToSystemColor(LedToggle ? ColorUnityColorToLEDConversionUtil.GetLEDColor(colorToSet) : Color.black) != MediatorPedalsMaster.CurrentPedal.RGB) {
                MediatorPedalsMaster.CurrentPedal.LedService.SetRGB(ConverterUtil.ConvertUnityColorToSystemColor(LedToggle ? colorToSet : Color.black));
                MediatorPedalsMaster.SaveSettingsToCurrentPedal();
            }
        }

        /// <summary>
        /// Uses the pedal's default solid colour only when the profile held no saved colour; needs
        /// pedal to be assigned first, which SetUpForNewPedals does before calling it.
        /// </summary>
        public void SetStartColor() {
            if (!_hasSavedColor) {
                Color color = ConverterUtil.ConvertSystemColorToUnityColor(pedal.DefaultSolidColor);
                SingletonMonoBehaviour<LedMediatorPedals>.Instance._colorPickerHSV.SetColorAndPickerPositionFromRGB(color,true, BrightnessLeds);
                SetBaseColor(color);
            }
        }

        /// <summary>
        /// Order matters here: the buffers are built from pedal.Leds, pedal is assigned before
        /// SetStartColor reads it, and the texture must exist before SetClearColorArray sizes its
        /// array. The texture is one pixel high and as wide as the render texture; any previous one
        /// is destroyed first so repeated connects do not pile up textures.
        /// </summary>
        public static void SetUpForNewPedals(RenroTorPedal pedal) {
            SingletonMonoBehaviour<LedMediatorPedals>.Instance._ledColorDoubleBuffer = new LedColorDoubleBuffer(pedal.Leds);
            SingletonMonoBehaviour<LedMediatorPedals>.Instance._ledColorBuffer = SingletonMonoBehaviour<LedMediatorPedals>.Instance._ledColorDoubleBuffer.GetBuffer();
            SingletonMonoBehaviour<LedMediatorPedals>.Instance.pedal = pedal;
            SingletonMonoBehaviour<LedMediatorPedals>.Instance.SetStartColor();
            CameraRendererCamera cam = CameraRenderer.GetCameraRendererCamera(CameraRendererCameraIdentifier.RTTPedals);
            if (SingletonMonoBehaviour<LedMediatorPedals>.Instance._texture2D != null) {
                Destroy(SingletonMonoBehaviour<LedMediatorPedals>.Instance._texture2D);
            }
            SingletonMonoBehaviour<LedMediatorPedals>.Instance._texture2D = new Texture2D(cam.renderTexture.width, 1, TextureFormat.RGBA32 , false){wrapMode = TextureWrapMode.Clamp};
            SingletonMonoBehaviour<LedMediatorPedals>.Instance.materialrenderVizualization.mainTexture = SingletonMonoBehaviour<LedMediatorPedals>.Instance._texture2D;
            // Both visualization materials share the same texture, so one SetPixel pass updates
            // both.
            SingletonMonoBehaviour<LedMediatorPedals>.Instance.materialrenderVizualizationClutch.mainTexture = SingletonMonoBehaviour<LedMediatorPedals>.Instance._texture2D;
            SingletonMonoBehaviour<LedMediatorPedals>.Instance.SetClearColorArray();
        }

        /// <summary>
        /// Requires _texture2D to exist; the new array has width × 1 default entries.
        /// </summary>
        private void SetClearColorArray() {
            SingletonMonoBehaviour<LedMediatorPedals>.Instance.clearTextureColorArr = new Color[(_texture2D.width * _texture2D.height)];
        }

        /// <summary>
        /// Only pedal events matter. Added enables the render camera and sets up buffers; any other
        /// event type disables the camera and clears pedal, which makes RenderColorsToDevice return
        /// early.
        /// </summary>
        private void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs) {
            if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.Pedal) {
                return;
            }
            bool setActive = deviceChangedEventArgs.eventType == DeviceChangedEventType.Added;
            CameraRenderer.SetRenderAllowedStateForCamera(CameraRendererCameraIdentifier.RTTPedals, setActive);
            if (setActive) {
                SetUpForNewPedals(MediatorPedalsMaster.CurrentPedal);
                return;
            }

            pedal = null;
        }
        
        /// <summary>
        /// Resets to the pedal's default solid colour and notifies the profile system; needs a
        /// connected pedal. BrightnessLeds itself is not assigned here, even though 1 is passed to
        /// the picker.
        /// </summary>
        public void OnClickDefaultColorButton()
        {
            Color color = ConverterUtil.ConvertSystemColorToUnityColor(pedal.DefaultSolidColor);
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(color, false, 1f);
            SetBaseColor(color);

            LedMediatorMaster.ProfilesUpdated();
        }

        /// <summary>
        /// Reapplies the picker's full-brightness colour so the base layer switches between black
        /// and the chosen colour right away.
        /// </summary>
        public void OnLedToggle(bool state)
        {
            LedToggle = state;
            SetBaseColor(_colorPickerHSV.colorRGBFullBrightness);
            SetColorPickerCanvasGroupEnabled(state);
            bool anyAssistsState = LedMediatorMaster.GetDeviceAnyAssistsState(SimDeviceType.Pedal);
            SetBrightnessSliderCanvasGroupEnabled(state || anyAssistsState);
            LedMediatorMaster.ProfilesUpdated();
        }

        private void SetColorPickerCanvasGroupEnabled(bool state)
        {
            _ColorPickerCanvasGroup.enabled = !state;
        }
        
        private void SetBrightnessSliderCanvasGroupEnabled(bool state)
        {
            _BrightnessSliderCanvasGroup.enabled = !state;
        }

        /// <summary>
        /// Called continuously while dragging; it updates the colours but does not notify the
        /// profile system.
        /// </summary>
        public void SetColorDrag(Color color, float brightness)
        {
            BrightnessLeds = brightness;
            SetBaseColor(color);
        }
        
        /// <summary>
        /// Notifies the profile system only at drag end, so a drag causes one profile update rather
        /// than one per frame.
        /// </summary>
        public void SetColorDragEnd(Color color, float brightness)
        {
            BrightnessLeds = brightness;
            SetBaseColor(color);
            LedMediatorMaster.ProfilesUpdated();
        }

        /// <summary>
        /// BaseColor keeps the chosen colour, while the base layer and overlays use black when the
        /// toggle is off. Overlays are brightness-scaled, e.g. (1, 0.5, 0) at 0.8 gives (0.8, 0.4,
        /// 0); the base layer stays unscaled because brightness is applied later per frame.
        /// </summary>
        public static void SetBaseColor(Color color) {
            BaseColor = color;
            if (!LedToggle) {
                color = Color.black;
            }
            for (int i = 0; i < SingletonMonoBehaviour<LedMediatorPedals>.Instance.ledLayerBase.Count; i++) {
                SingletonMonoBehaviour<LedMediatorPedals>.Instance.ledLayerBase[i] = color;
            }
            SetAllLEDOverlaysColor(new Color(color.r * BrightnessLeds, color.g * BrightnessLeds, color.b * BrightnessLeds));
        }

        /// <summary>
        /// Tints every pedal LED image in the product graphics panel, then the 3D model.
        /// </summary>
        private static void SetAllLEDOverlaysColor(Color color) {
            foreach (Image ledImage in PanelProductGraphicsHandler.GetLEDImages(SimDeviceType.Pedal)) {
                ledImage.color = color;
            }
            Set3DModelColor(color);
        }
        
        /// <summary>
        /// Sets both the base and emission colours; glow meshes keep their current alpha so their
        /// transparency is not reset.
        /// </summary>
        private static void Set3DModelColor(Color color) {
            foreach (MeshRenderer meshRenderer in SingletonMonoBehaviour<LedMediatorPedals>.Instance.pedalLEDRenderer) {
                meshRenderer.material.color = color;
                meshRenderer.material.SetColor("_EmissionColor", color);
            }
            foreach (MeshRenderer meshRenderer in SingletonMonoBehaviour<LedMediatorPedals>.Instance.pedalLEDGlow) {
                meshRenderer.material.color = new Color(color.r, color.g, color.b, meshRenderer.material.color.a);
                meshRenderer.material.SetColor("_EmissionColor", color);
            }
        }

        /// <summary>
        /// Exposes the double buffer's transmit side for the LED service, while the render path
        /// writes to the other side.
        /// </summary>
        public static LedColorBuffer GetBufferForTransmission() {
            return SingletonMonoBehaviour<LedMediatorPedals>.Instance._ledColorDoubleBuffer.GetBufferForTransmission();
        }

        /// <summary>
        /// Runs once per synced render. It stores the sampled colours, picks a colour source by
        /// mediator state, applies brightness, swaps the buffers and triggers sending. It exits
        /// early when LED communication is disabled, outside play mode, with no pedal, or when the
        /// pedal has no LED layout.
        /// </summary>
        private static void RenderColorsToDevice(Unity.Collections.NativeArray<Color32> colors) {
            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.DisableLEDCommunication)) {
                return;
            }
            if (_timeAtSecCountStart == 0) {
                _timeAtSecCountStart = Time.time;
            }
            _countThisSec++;
            // Once at least a second has passed, the call count is optionally logged and the
            // window restarts; e.g. 60 calls within 1.02 s log "60".
            if (Time.time - _timeAtSecCountStart >= 1f) {
                if (SingletonMonoBehaviour<LedMediatorPedals>.Instance.logFps) {
                    Race_Hub_Scripts.Services.ErrorInformer.AddMessage($"Pedal LED FPS: {_countThisSec}");
                }
                _timeAtSecCountStart = Time.time;
                _countThisSec = 0;
            }
            // The colours are stored before the play-mode check, so later readers see the latest
            // array.
            SingletonMonoBehaviour<LedMediatorPedals>.Instance._nativeArray = colors;

            if (!Application.isPlaying)
            {
                return;
            }
            
            RenroTorPedal tempPedal = SingletonMonoBehaviour<LedMediatorPedals>.Instance.pedal;
            if (tempPedal == null) {
                return;
            }
            if (tempPedal.ActualMechLayout.LedLayout == PedalLedLayoutType.LedLayoutNone) {
                return;
            }
            // The state is resolved again on every call, so UI focus changes take effect on the
            // next frame.
            CheckMediatorState();
            switch (SingletonMonoBehaviour<LedMediatorPedals>.Instance.mediatorState) {
                case LedMediatorState.Game:
                    SetColorsFromRenderTextures(true);
                    break;
                case LedMediatorState.Menu:
                    SetColorsFromBaseLayer();
                    break;
                case LedMediatorState.Idle:
                    SetColorsFromRenderTextures(false);
                    break;
                case LedMediatorState.IdleNoEffects:
                case LedMediatorState.Quitting:
                    SetColorsFromBaseLayer();
                    // While quitting, every render call starts another wait coroutine on the
                    // master mediator.
                    if (SingletonMonoBehaviour<LedMediatorPedals>.Instance.mediatorState == LedMediatorState.Quitting) {
                        CoroutineHandler.StartCoroutineExternalWithAction(SingletonMonoBehaviour<LedMediatorMaster>.Instance.CO_waitForColorOnQuit(), null, null);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Brightness is applied before the swap, so the side handed to transmission already
            // holds final values.
            ApplyBrightnessToColors();
            SingletonMonoBehaviour<LedMediatorPedals>.Instance._ledColorDoubleBuffer.SwapBuffer();
            // After the swap, the other side becomes writable for the next frame.
            SingletonMonoBehaviour<LedMediatorPedals>.Instance._ledColorBuffer = SingletonMonoBehaviour<LedMediatorPedals>.Instance._ledColorDoubleBuffer.GetBuffer();
            tempPedal.LedService.SetAllLedsWithAction(true);
            // The debug texture is only refreshed when a graphics update is needed and debugging
            // is on.
            if (GraphicsOptimization.graphicsUpdateNotNeeded) {
                return;
            }
            if (!ServicesAndManagers.DebugManager.IsDebugging) {
                return;
            }
            // Clears the whole strip first, then writes LED i to pixel (i, 0), so LEDs beyond the
            // buffer count stay cleared.
            SingletonMonoBehaviour<LedMediatorPedals>.Instance._texture2D.SetPixels(SingletonMonoBehaviour<LedMediatorPedals>.Instance.clearTextureColorArr);
            List<SimDeviceLed> ledColors = SingletonMonoBehaviour<LedMediatorPedals>.Instance._ledColorBuffer.GetBuffer();
            for (var i = 0; i < ledColors.Count; i++) {
                SingletonMonoBehaviour<LedMediatorPedals>.Instance._texture2D.SetPixel(i, 0, ledColors[i].Color);
            }

            SingletonMonoBehaviour<LedMediatorPedals>.Instance._texture2D.Apply();
        }

        private static void CheckMediatorState()
        {
            // A HiCan pedal with its UI open and the application focused forces Menu (the base
            // colour only); otherwise the master's global state applies.
            if (MediatorPedalsMaster.CurrentPedal?.UsbConnectionType == SimDeviceUsbConnectionType.HiCan
                && MediatorPedalsMaster.PedalUiActive && GraphicsOptimization.currentFocus)
            {
                SingletonMonoBehaviour<LedMediatorPedals>.Instance.mediatorState = LedMediatorState.Menu;
            }
            else 
            {
                SingletonMonoBehaviour<LedMediatorPedals>.Instance.mediatorState = LedMediatorMaster.MediatorStateCurrent;
            }

        }

        /// <summary>
        /// Copies the base layer into every LED at priority 0, the lowest priority used here, so
        /// any effect writing at a higher priority wins over it.
        /// </summary>
        private static void SetColorsFromBaseLayer() {
            List<SimDeviceLed> ledColorBuffer = SingletonMonoBehaviour<LedMediatorPedals>.Instance._ledColorBuffer.GetBuffer();
            for (int i = 0; i < ledColorBuffer.Count; i++) {
                SimDeviceLed simDeviceLed = ledColorBuffer[i];
                simDeviceLed.Color = SingletonMonoBehaviour<LedMediatorPedals>.Instance.ledLayerBase[i];
                simDeviceLed.ColorPriority = 0;
            }
        }

        private static void SetColorsFromRenderTextures(bool useBaseLayerColor) {
            if (SingletonMonoBehaviour<LedMediatorPedals>.Instance.pedal == null) {
                return;
            }

            if (!Application.isPlaying || ApplicationQuitManager.IsQuitting) {
                return;
            }

            RenroTorPedal tempPedal = SingletonMonoBehaviour<LedMediatorPedals>.Instance.pedal;
            // Without a clutch connected, the clutch segment at the start is skipped. For 30 LEDs
            // and a clutch strip of 10, ledB = 10 and ledA = 20, so i runs from 10 to 29; with a
            // clutch, it runs from 0 to 29.
            int ledA = tempPedal.ClutchConnected ? tempPedal.Leds.Count : tempPedal.Leds.Count - tempPedal.LedStripLenghtClutch;
            int ledB = tempPedal.ClutchConnected ? 0 : tempPedal.LedStripLenghtClutch;
            List<SimDeviceLed> ledColorBuffer = SingletonMonoBehaviour<LedMediatorPedals>.Instance._ledColorBuffer.GetBuffer();
            for (int i = ledB; i < ledA + ledB; i++) {
                Color colorToSet = Color.black;
                if (useBaseLayerColor) {
                    colorToSet = SingletonMonoBehaviour<LedMediatorPedals>.Instance.ledLayerBase[i];
                }
                Color sampledColor = SingletonMonoBehaviour<LedMediatorPedals>.Instance._nativeArray[i];
                // A fully transparent sample is filled in with the base colour, but only when the
                // base colour is neither black nor clear; in Idle the base colour is black, so it
                // stays clear.
                if (sampledColor == Color.clear && colorToSet != Color.black && colorToSet != Color.clear) {
                    sampledColor = colorToSet;
                }
                
                // Dim samples below the threshold in all three channels are snapped to black, so
                // near-black render noise does not light the LEDs.
                if (sampledColor.r < SingletonMonoBehaviour<LedMediatorPedals>.Instance.clearColor.r
                    && sampledColor.g < SingletonMonoBehaviour<LedMediatorPedals>.Instance.clearColor.g
                    && sampledColor.b < SingletonMonoBehaviour<LedMediatorPedals>.Instance.clearColor.b) {
                    sampledColor = Color.black;
                }

                ledColorBuffer[i].Color = sampledColor;
                // Priority 150 sits above the base layer's 0 and below the programmed effects'
                // 200.
                ledColorBuffer[i].ColorPriority = 150;
            }
        }

        //PROGRAMMED LED EFFECTS
        private static void SetColorsFromProgrammedEffect() {
            // Dispatches on programmedLedEffect; None leaves the buffer untouched, and an
            // undefined enum value throws.
            switch (SingletonMonoBehaviour<LedMediatorPedals>.Instance.programmedLedEffect) {
                case PedalProgrammedLedEffect.InputFullStrip:
                    SingletonMonoBehaviour<LedMediatorPedals>.Instance.SetColorsFromProgrammedEffectInputFullStrip();
                    break;
                case PedalProgrammedLedEffect.InputPerPedal:
                    SingletonMonoBehaviour<LedMediatorPedals>.Instance.SetColorsFromProgrammedEffectInputPerPedal();
                    break;
                case PedalProgrammedLedEffect.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Packs the three inputs into one colour, r = brake, g = throttle, b = clutch; e.g.
        /// throttle 1 and brake 0.5 give (0.5, 1, 0) on every LED in range. When all inputs are 0,
        /// the buffer is left as it was.
        /// </summary>
        private void SetColorsFromProgrammedEffectInputFullStrip() {
            float throttleValue =
                ServicesAndManagers.DeviceInputService.GetDeviceInput(ServicesAndManagers.DeviceInputType.PedalThrottle, -1, SelectorIndicatorIdentifierInput.BUTTON);
            float brakeValue =
                ServicesAndManagers.DeviceInputService.GetDeviceInput(ServicesAndManagers.DeviceInputType.PedalBrake, -1, SelectorIndicatorIdentifierInput.BUTTON);
            float clutchValue =
                ServicesAndManagers.DeviceInputService.GetDeviceInput(ServicesAndManagers.DeviceInputType.PedalClutch, -1, SelectorIndicatorIdentifierInput.BUTTON);
            if (throttleValue == 0 && brakeValue == 0 && clutchValue == 0) {
                return;
            }

            int ledA = pedal.ClutchConnected ? pedal.Leds.Count : pedal.Leds.Count - pedal.LedStripLenghtClutch;
            int ledB = pedal.ClutchConnected ? 0 : pedal.LedStripLenghtClutch;

            List<SimDeviceLed> ledColorBuffer = SingletonMonoBehaviour<LedMediatorPedals>.Instance._ledColorBuffer.GetBuffer();
            colorEffectInputFullStrip.r = brakeValue;
            colorEffectInputFullStrip.g = throttleValue;
            colorEffectInputFullStrip.b = clutchValue;
            for (int i = ledB; i < ledA + ledB; i++) {
                // LEDs already above priority 200 are kept; others are overwritten at 200, which
                // beats the render-texture and base layers.
                if (ledColorBuffer[i].ColorPriority > 200) {
                    continue;
                }
                ledColorBuffer[i].Color = colorEffectInputFullStrip;
                ledColorBuffer[i].ColorPriority = 200;
            }
        }

        /// <summary>
        /// Splits the strip by index: LEDs 0–10 show the clutch in blue, 11–21 the brake in red,
        /// and 22 onward the throttle in green. E.g. LED 15 with brake 0.7 becomes (0.7, 0, 0). It
        /// uses the same range and priority rules as the full-strip effect.
        /// </summary>
        private void SetColorsFromProgrammedEffectInputPerPedal() {
            float throttleValue =
                ServicesAndManagers.DeviceInputService.GetDeviceInput(ServicesAndManagers.DeviceInputType.PedalThrottle, -1, SelectorIndicatorIdentifierInput.BUTTON);
            float brakeValue =
                ServicesAndManagers.DeviceInputService.GetDeviceInput(ServicesAndManagers.DeviceInputType.PedalBrake, -1, SelectorIndicatorIdentifierInput.BUTTON);
            float clutchValue =
                ServicesAndManagers.DeviceInputService.GetDeviceInput(ServicesAndManagers.DeviceInputType.PedalClutch, -1, SelectorIndicatorIdentifierInput.BUTTON);
            if (throttleValue == 0 && brakeValue == 0 && clutchValue == 0) {
                return;
            }

            int ledA = pedal.ClutchConnected ? pedal.Leds.Count : pedal.Leds.Count - pedal.LedStripLenghtClutch;
            int ledB = pedal.ClutchConnected ? 0 : pedal.LedStripLenghtClutch;
            List<SimDeviceLed> ledColorBuffer = SingletonMonoBehaviour<LedMediatorPedals>.Instance._ledColorBuffer.GetBuffer();
            colorEffectInputPerPedalThrottle.g = throttleValue;
            colorEffectInputPerPedalBrake.r = brakeValue;
            colorEffectInputPerPedalClutch.b = clutchValue;

            for (int i = ledB; i < ledA + ledB; i++)
            {
                if (ledColorBuffer[i].ColorPriority > 200) {
                    continue;
                }
                ledColorBuffer[i].Color = i <= 21 ? i <= 10 ? colorEffectInputPerPedalClutch : colorEffectInputPerPedalBrake : colorEffectInputPerPedalThrottle;
                ledColorBuffer[i].ColorPriority = 200;
            }
        }

        /// <summary>
        /// Idle uses the master's idle brightness, and every other state uses BrightnessLeds.
        /// Multiplying a Unity Color by a float scales alpha as well as r, g and b.
        /// </summary>
        private static void ApplyBrightnessToColors() {
            foreach (SimDeviceLed simDeviceLed in SingletonMonoBehaviour<LedMediatorPedals>.Instance._ledColorBuffer.GetBuffer()) {
                if (SingletonMonoBehaviour<LedMediatorPedals>.Instance.mediatorState == LedMediatorState.Idle) {
                    simDeviceLed.Color *= LedMediatorMaster.IdleModeBrightness;
                }
                else {
                    simDeviceLed.Color *= BrightnessLeds;
                }
            }
        }
    }
}
