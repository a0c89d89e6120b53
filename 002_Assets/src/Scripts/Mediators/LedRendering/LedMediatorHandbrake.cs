/*
 * Computes the handbrake's LED colours on each synchronised render pass and passes them to the
 * device's LED service. It also keeps the colour picker, on/off toggle, brightness slider and
 * on-screen LED images in step with the active LED profile. Start wires up the UI, profile,
 * device-change and render callbacks. SetUpForNewHandbrake must run before any frame is sent,
 * because it builds the double buffer and sizes the per-LED base colours. Each pass writes layers
 * by rising priority (base 0, render texture 150, input fill 200), scales them by brightness, then
 * swaps buffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Display.Profile;
using LEDHandling;
using ProfileManagement;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services.SteeringWheel;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.Devices.Handbrake;
using Race_Hub_Scripts.MelteNo.Manager;
using Race_Hub_Scripts.MelteNo.XML;
using ServicesAndManagers;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.UI;

namespace Mediators.LedRendering
{
    /// <summary>
    /// Singleton whose static methods reach instance state through
    /// SingletonMonoBehaviour&lt;LedMediatorHandbrake&gt;.Instance, so the component must exist in
    /// the scene before any of them is called.
    /// </summary>
    public class LedMediatorHandbrake : SingletonMonoBehaviour<LedMediatorHandbrake>
    {
        //Materials for 3D model
        [SerializeField]
        private Material materialrenderVizualization;

        [SerializeField]
        private Material materialrenderVizualizationClutch;
        /// <summary>
        /// Fallback base colour that OnProfileChange uses when the profile holds no handbrake
        /// colour; Start copies it from the shared orange.
        /// </summary>
        private Color defaultOrangeColor;
        private Texture2D _texture2D;
        
        /// <summary>
        /// View of the handbrake's third of the most recent rendered colour array. It is replaced
        /// on every render pass and read by LED index in SetColorsFromRenderTextures.
        /// </summary>
        [NativeDisableContainerSafetyRestriction]
        private NativeArray<Color32> _nativeArray;
        /// <summary>
        /// Darkness threshold: a rendered pixel whose red, green and blue are all below these
        /// values (7/255 each by default) is sent as black.
        /// </summary>
        [SerializeField]
        private Color clearColor = new Color(7f / 255, 7f / 255, 7f / 255);
        /// <summary>
        /// Mode for the current pass. CheckMediatorState overwrites it at the start of every
        /// render, so the Inspector value matters only before the first pass.
        /// </summary>
        [SerializeField]
        private LedMediatorState mediatorState;
        /// <summary>
        /// Effect layered over the base colours; InputFullStrip fills the strip with InputColor in
        /// proportion to handbrake input.
        /// </summary>
        [SerializeField]
        private PedalProgrammedLedEffect programmedLedEffect = PedalProgrammedLedEffect.InputFullStrip;
        /// <summary>
        /// Connected handbrake. It is null until SetUpForNewHandbrake runs, and null again after
        /// any non-add device event, which makes rendering return before sending.
        /// </summary>
        private RenroTorHandbrake handbrake;

        //Color of the leds of the base layer.
        [SerializeField]
        private List<Color> ledLayerBase;
        private Color[] clearTextureColorArr = { Color.black };

        /// <summary>
        /// Holds two LED colour buffers: one is written during a pass while the other is read for
        /// transmission, and SwapBuffer flips them.
        /// </summary>
        private LedColorDoubleBuffer _ledColorDoubleBuffer;

        /// <summary>
        /// Current write side of the double buffer; it has to be fetched again after every
        /// SwapBuffer.
        /// </summary>
        private LedColorBuffer _ledColorBuffer;

        #region ColorSetting

        //Brightness that the leds of the handbrake will have. applies after other functions, like render texture or custom Color
        public static Color BaseColor = new Color(1f, 123f / 255f, 0);
        /// <summary>
        /// Colour that the input fill blends towards.
        /// </summary>
        private static Color InputColor = Color.red;
        /// <summary>
        /// Multiplier for LED output and on-screen images, where 1 is full brightness.
        /// </summary>
        public static float BrightnessLeds = 1f;
        /// <summary>
        /// When false, SetBaseColor writes black into the base layer, while BaseColor still keeps
        /// the chosen colour.
        /// </summary>
        public static bool LedToggle = true;
        /// <summary>
        /// The enabled flag of this group is set to the inverse of the state passed to
        /// SetBrightnessSliderCanvasGroupEnabled.
        /// </summary>
        [SerializeField]
        private CanvasGroup _BrightnessSliderCanvasGroup;
        [SerializeField]
        private CanvasGroup _ColorPickerCanvasGroup;
        [SerializeField]
        private LEDColorPickerHSV _colorPickerHSV;
        [SerializeField]
        private ToggleButtonHandler _toggleButtonHandler;
        
        [SerializeField]
        private Button _defaultColorButton;

        #endregion

        #region GameObjects

        //List of 3dleds who's color get changed for visual feedback. Same as in the iracing app.
        [SerializeField]
        private MeshRenderer[] pedalLEDRenderer;

        [SerializeField]
        private MeshRenderer[] pedalLEDGlow;

        #endregion
        [SerializeField]
        private bool logFps;
        private bool showHandBrakeInputVisual;
        private static int _countThisSec;
        private static float _timeAtSecCountStart;
        private void Start()
        {
            // Nine placeholder base colours; SetUpForNewHandbrake later trims or pads this list to
            // the real LED count.
            ledLayerBase = new List<Color>();
            for (int i = 0; i < 9; i++)
            {
                ledLayerBase.Add(SteeringWheelLedDataHolder.assOrange);
            }

            // Handbrake add and remove events arrive here; OnDeviceChanged ignores other device
            // types.
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChanged;

            // Live drag updates only recolour, while drag end also saves profiles.
            _colorPickerHSV.AddColorChangedFullBrightnessAction(SetColorDrag);
            _colorPickerHSV.AddColorChangedFullBrightnessDragEndAction(SetColorDragEnd);
            _toggleButtonHandler.AddToToggleButtonDelegate(OnLedToggle);
            _defaultColorButton.onClick.AddListener(OnClickDefaultColorButton);

            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);
           
            // Each per-pass LED computation starts from this callback, which receives the shared
            // rendered colour array.
            CameraRendering.CameraRendererCheckerPedalShifterHandbrake.AddSyncRenderAction(RenderColorsToDevice);

            defaultOrangeColor = SteeringWheelLedDataHolder.assOrange;
            BrightnessLeds = 1f;
            _toggleButtonHandler.SetButtonState(LedToggle, true);

        }

        //Methods doing something with the LEDs on a profile change
        private void OnProfileChange()
        {
            // A null or empty profile, or one with no handbrake colour entry, falls back to the
            // default orange and leaves brightness and toggle unchanged.
            DefaultLEDSerializables tempLEDSer = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();
            Color tempColor;
          
            if (tempLEDSer == null || tempLEDSer.IsNull() ||
                !tempLEDSer.deviceDefaultColor.Exists(x => x.Key == SimDeviceType.Handbrake))
            {
                tempColor = defaultOrangeColor;
            }
            else
            {
                // Brightness and toggle are read with First, which throws if a profile has a
                // handbrake colour but no matching brightness or toggle entry.
                tempColor = tempLEDSer.deviceDefaultColor.First(x => x.Key == SimDeviceType.Handbrake).Value;
                BrightnessLeds = tempLEDSer.deviceDefaultBrightness.First(x => x.Key == SimDeviceType.Handbrake).Value;
                LedToggle = tempLEDSer.deviceDefaultLedToggle.First(x => x.Key == SimDeviceType.Handbrake).Value;
                _toggleButtonHandler.SetButtonState(LedToggle, true);
                
            }
            _toggleButtonHandler.SetButtonState(LedToggle, true);
            SetColorPickerCanvasGroupEnabled(LedToggle);
            bool assistsOn = LedMediatorMaster.GetDeviceAnyAssistsState(SimDeviceType.Handbrake);
            // The slider group follows the toggle OR any active assist on the handbrake, so an
            // assist puts it in the same state as an enabled LED toggle.
            SetBrightnessSliderCanvasGroupEnabled(LedToggle | assistsOn);
            // Profiles that lack this key show the input fill by default.
            showHandBrakeInputVisual = ProfileManagerHandler.LED.GetCurrentProfile()
                .GetBoolKey(Mediators.Handbrake.handbrakeLEDStates.HANDBRAKEINPUT, true);
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(tempColor,true,BrightnessLeds);
            //Sometimes the text does not update -  Probably the script execution order is off causing this - SetColorAndPickerPositionFromRGB has to be called after the UI objects subscribe for the events
            SetBaseColor(tempColor);
        }

        /// <summary>
        /// Must run for a newly connected handbrake before rendering can send frames; it ends by
        /// reapplying the profile.
        /// </summary>
        public static void SetUpForNewHandbrake(RenroTorHandbrake handbrake)
        {
            SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._ledColorDoubleBuffer = new LedColorDoubleBuffer(handbrake.Leds);
            SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._ledColorBuffer = SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._ledColorDoubleBuffer.GetBuffer();
            SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.handbrake = handbrake;
            // Keeps ledLayerBase the same length as the LED list, because base-layer copying
            // indexes both with one counter. For example, 9 entries and 12 LEDs add three copies
            // of entry 0, while 9 entries and 6 LEDs drop the last three.
            if (SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.ledLayerBase.Count > handbrake.Leds.Count)
            {
                SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.ledLayerBase.RemoveRange(handbrake.Leds.Count,
                    SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.ledLayerBase.Count - handbrake.Leds.Count);
            }
            else if (SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.ledLayerBase.Count < handbrake.Leds.Count)
            {
                Color temp = SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.ledLayerBase[0];
                int missingCount = handbrake.Leds.Count - SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.ledLayerBase.Count;
                for (int i = 0; i < missingCount; i++)
                {
                    SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.ledLayerBase.Add(new Color(temp.r,
                        temp.g, temp.b, temp.a));
                }
            }
         
            // Reapplies profile colour, brightness and toggle onto the resized base layer.
            SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.OnProfileChange();
        }
        private void SetClearColorArray()
        {
            SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.clearTextureColorArr =
                new Color[_texture2D.width * _texture2D.height];
        }

        #region InputSetting

        #region UI
        private void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.Handbrake)
            {
                return;
            }

            // Any event type other than Added clears the handbrake, which makes
            // RenderColorsToDevice return early.
            if (deviceChangedEventArgs.eventType == DeviceChangedEventType.Added)
            {
                SetUpForNewHandbrake(Handbrake.MediatorHandbrakeMaster.CurrentHandbrake);
            }
            else
            {
                handbrake = null;
            }
        }
        /// <summary>
        /// Uses the connected handbrake's own default colour, so handbrake must be set. The picker
        /// is shown at brightness 1, but BrightnessLeds itself is not changed.
        /// </summary>
        public void OnClickDefaultColorButton()
        {
            Color defaultColor = ConverterUtil.ConvertSystemColorToUnityColor(handbrake.DefaultSolidColor);
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(defaultColor, false, 1);
            SetBaseColor(defaultColor);
            LedMediatorMaster.ProfilesUpdated();
        }
        /// <summary>
        /// Reapplies the picker's full-brightness colour so that switching on restores it, since
        /// SetBaseColor writes black while the toggle is off.
        /// </summary>
        public void OnLedToggle(bool state)
        {
            LedToggle = state;
            SetBaseColor(_colorPickerHSV.colorRGBFullBrightness);
            SetColorPickerCanvasGroupEnabled(state);
            LedMediatorMaster.ProfilesUpdated();
        }
        /// <summary>
        /// The CanvasGroup component is enabled when state is false, so the flag is inverted.
        /// </summary>
        private void SetColorPickerCanvasGroupEnabled(bool state)
        {
            _ColorPickerCanvasGroup.enabled = !state;
        }
        private void SetBrightnessSliderCanvasGroupEnabled(bool state)
        {
            _BrightnessSliderCanvasGroup.enabled = !state;
        }

        /// <summary>
        /// Called repeatedly during a picker drag; it updates colours without saving profiles,
        /// which SetColorDragEnd does once the drag ends.
        /// </summary>
        public void SetColorDrag(Color color,float brightness)
        {
            
            BrightnessLeds = brightness;
            SetBaseColor(color);
        }
        public void SetColorDragEnd(Color color,float brightness)
        {
            BrightnessLeds = brightness;
            SetBaseColor(color);
            LedMediatorMaster.ProfilesUpdated();
        }

        #endregion

        /// <summary>
        /// Stores the unscaled colour for the LEDs, with brightness applied later in each pass. The
        /// on-screen images get their brightness applied here.
        /// </summary>
        public static void SetBaseColor(Color color)
        {
            BaseColor = color;
            if (!LedToggle)
            {
                color = Color.black;
            }

            for (int i = 0; i < SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.ledLayerBase.Count; i++)
            {
                SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.ledLayerBase[i] = color;
            }

            // Images get the brightness-scaled colour with alpha forced to 1; for example, (1,
            // 0.5, 0) at brightness 0.4 becomes (0.4, 0.2, 0).
            SetAllLEDOverlaysColor(new Color(color.r * BrightnessLeds, color.g * BrightnessLeds, color.b * BrightnessLeds));
        }
        private static void SetAllLEDOverlaysColor(Color color)
        {
            var imagesToSet = UI.ProductGraphics.PanelProductGraphicsHandler.GetLEDImages(SimDeviceType.Handbrake);
            foreach (Image image in imagesToSet)
            {
                image.color = color;
            }
        }

        private static void Set3DModelColor(Color color)
        {
            foreach (MeshRenderer renderer in SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.pedalLEDRenderer)
            {
                renderer.material.color = color;
                renderer.material.SetColor("_EmissionColor", color);
            }

            foreach (MeshRenderer renderer in SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.pedalLEDGlow)
            {
                renderer.material.color = new Color(color.r, color.g, color.b, renderer.material.color.a);
                renderer.material.SetColor("_EmissionColor", color);
            }
        }
        #endregion
        /// <summary>
        /// Read side of the double buffer for the device sender. The buffer is null until
        /// SetUpForNewHandbrake creates it, so an earlier call throws.
        /// </summary>
        public static LedColorBuffer GetBufferForTransmission()
        {
            return SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._ledColorDoubleBuffer.GetBufferForTransmission();
        }
        private static void RenderColorsToDevice(NativeArray<Color32> colors)
        {
            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.DisableLEDCommunication))
            {
                return;
            }

            // The shared array carries three equal parts and the handbrake uses the middle one;
            // for example, a length of 90 gives elements 30 to 59.
            colors = colors.GetSubArray(colors.Length / 3, colors.Length / 3);

            // Stored before the play-mode and handbrake checks, so the latest view is kept even on
            // passes where nothing is sent.
            SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._nativeArray = colors;

            if (!Application.isPlaying)
            {
                return;
            }

            RenroTorHandbrake tempHandbrake = SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.handbrake;

            if (tempHandbrake == null)
            {
                return;
            }

            CheckMediatorState();

            // Resetting every priority to -1 lets each layer below write freely at the start of a
            // pass.
            foreach (var simDeviceLed in SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._ledColorBuffer.GetBuffer())
            {
                simDeviceLed.ColorPriority = -1;
            }

            // Idle draws render-texture colours, with black as the fallback for clear pixels,
            // instead of the base layer. Every other state starts from the base layer, and each
            // case ends with the programmed effect on top.
            switch (SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.mediatorState)
            {
                case LedMediatorState.Game:
                    SetColorsFromBaseLayer();
                    SetColorsFromProgrammedEffect();
                    break;
                case LedMediatorState.Menu:
                    SetColorsFromBaseLayer();
                    SetColorsFromProgrammedEffect();
                    break;
                case LedMediatorState.Idle:
                    SetColorsFromRenderTextures(false);
                    SetColorsFromProgrammedEffect();
                    break;
                case LedMediatorState.IdleNoEffects:
                case LedMediatorState.Quitting:
                    SetColorsFromBaseLayer();
                    if (SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.mediatorState ==
                        LedMediatorState.Quitting)
                    {
                        // Starts the master's wait coroutine on every pass while the state stays
                        // Quitting.
                        CoroutineHandler.StartCoroutineExternalWithAction(
                            SingletonMonoBehaviour<LedMediatorMaster>.Instance.CO_waitForColorOnQuit());
                    }

                    SetColorsFromProgrammedEffect();

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }


            // Brightness is applied before the swap so the buffer handed over for transmission
            // already holds scaled colours. The write buffer is fetched again right after, so the
            // next pass fills the other side.
            ApplyBrightnessToColors();
            SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._ledColorDoubleBuffer.SwapBuffer();
            SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._ledColorBuffer =
                SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._ledColorDoubleBuffer.GetBuffer();
            tempHandbrake.LedService.SetAllLedsWithAction();
        }

        /// <summary>
        /// An open handbrake panel forces Menu; otherwise the master's current state is used.
        /// </summary>
        private static void CheckMediatorState()
        {
            if (Mediators.Handbrake.MediatorHandbrakeMaster.PanelEnabled)
            {
                SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.mediatorState = LedMediatorState.Menu;
            }
            else if (Mediators.Handbrake.MediatorHandbrakeMaster.CurrentHandbrake?.UsbConnectionType ==
                     SimDeviceUsbConnectionType.HiCan && 
                     Mediators.Handbrake.MediatorHandbrakeMaster.PanelEnabled &&
                     Optimization.GraphicsOptimization.currentFocus)
            {
                SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.mediatorState = LedMediatorState.Menu;
            }
            else
            {
                SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.mediatorState = LedMediatorMaster.MediatorStateCurrent;
            }
        }

        /// <summary>
        /// Priority 0 is the lowest layer written, and this relies on ledLayerBase matching the
        /// buffer length.
        /// </summary>
        private static void SetColorsFromBaseLayer()
        {
            List<SimDeviceLed> ledColours = SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._ledColorBuffer.GetBuffer();
            for (int i = 0; i < ledColours.Count; i++)
            {
                SimDeviceLed simDeviceLed = ledColours[i];
                simDeviceLed.Color = SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.ledLayerBase[i];
                simDeviceLed.ColorPriority = 0;
            }
        }

        private static void SetColorsFromRenderTextures(bool useBaseLayerColor)
        {
            if (SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.handbrake == null)
            {
                return;
            }

            if (!Application.isPlaying || ApplicationQuitManager.IsQuitting)
            {
                return;
            }

            int count = SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.handbrake.Leds.Count;
            int start = 0;
            List<SimDeviceLed> ledColours = SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._ledColorBuffer.GetBuffer();
            for (int i = start; i < count + start; i++)
            {
                // LEDs already claimed above render-texture priority are left alone.
                if (ledColours[i].ColorPriority > 150)
                {
                    continue;
                }

                Color colourToSet = Color.black;
                if (useBaseLayerColor)
                {
                    colourToSet = SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.ledLayerBase[i];
                }

                // Pixel i of the handbrake's third maps to LED i, and Color32 converts to Color in
                // the 0..1 range.
                Color ledColor = SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._nativeArray[i];
                // A fully transparent black pixel takes the fallback base colour when one is in
                // use and is neither black nor clear.
                if (ledColor == Color.clear && colourToSet != Color.black && colourToSet != Color.clear)
                {
                    ledColor = colourToSet;
                }

                // A pixel counts as dark only if all three channels are below clearColor. For
                // example, (5, 3, 6)/255 becomes black, but (8, 0, 0)/255 stays because red is not
                // below 7/255.
                if (ledColor.r < SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.clearColor.r &&
                    ledColor.g < SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.clearColor.g &&
                    ledColor.b < SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.clearColor.b)
                {
                    ledColor = Color.black;
                }

                ledColours[i].Color = ledColor;
                ledColours[i].ColorPriority = 150;
            }
        }

        /// <summary>
        /// Effects not handled below throw.
        /// </summary>
        private static void SetColorsFromProgrammedEffect()
        {
            switch (SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.programmedLedEffect)
            {
                case PedalProgrammedLedEffect.None:
                    break;
                case PedalProgrammedLedEffect.InputFullStrip:
                    // The profile key decides whether the input fill is drawn at all.
                    if (SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.showHandBrakeInputVisual)
                    {
                        SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.SetColorsFromProgrammedEffectInputFullStrip();
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void SetColorsFromProgrammedEffectInputFullStrip()
        {
            float inputState = ServicesAndManagers.DeviceInputService.GetDeviceInput(ServicesAndManagers.DeviceInputType.Handbrake);
            int count = handbrake.Leds.Count;
            List<SimDeviceLed> ledColours = SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._ledColorBuffer.GetBuffer();

            // Each LED owns an equal slice of the 0..1 input range. For example, with 4 LEDs and
            // input 0.6, LEDs 0 and 1 go fully red, LED 2 (0.5 to 0.75) blends 0.4 towards red,
            // and LED 3 keeps its colour.
            float step = 1f / count;
            for (int i = 0; i < count; i++)
            {
                if (ledColours[i].ColorPriority > 200)
                {
                    continue;
                }

                Color color = ledColours[i].Color;
                float end = step * (i + 1);
                float start = step * i;
                // Input exactly at an LED's start keeps its colour, because the blend needs input
                // strictly above start.
                if (inputState >= end)
                {
                    color = InputColor;
                }
                else if (inputState < end && inputState > start)
                {
                    color = ColorBlendingUtil.BlendLinear(color, InputColor, (inputState - start) / step);
                }

                ledColours[i].Color = color;
                // Every LED handled here is marked 200, including ones whose colour was left
                // unchanged.
                ledColours[i].ColorPriority = 200;
            }


        }

        /// <summary>
        /// Idle uses the master's idle brightness and every other state uses BrightnessLeds;
        /// multiplying a Color also scales its alpha.
        /// </summary>
        private static void ApplyBrightnessToColors()
        {
            foreach (SimDeviceLed colour in SingletonMonoBehaviour<LedMediatorHandbrake>.Instance._ledColorBuffer.GetBuffer())
            {
                if (SingletonMonoBehaviour<LedMediatorHandbrake>.Instance.mediatorState ==
                    LedMediatorState.Idle)
                {
                    colour.Color *= LedMediatorMaster.IdleModeBrightness;
                }
                else
                {
                    colour.Color *= BrightnessLeds;
                }
            }
        }
    }
}
