/*
 * Drives the gear shifter's LEDs. A per-LED base color layer is kept sized to the connected
 * shifter. Each time the camera renderer fires its sync-render action, the code fills one half of
 * a double LED color buffer, swaps the halves and signals the device's transmission thread. Color
 * picker, toggle, default-color button and profile loads all go through SetBaseColor, which
 * updates the base layer, the product-graphics overlay images and the shifter's RGB value. The
 * programmed effect is chosen from the profile and the shifter's input mode. SetUpForNewShifter
 * must create the buffers before RenderColorsToDevice can fill them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CameraRendering;
using Display.Profile;
using LEDHandling;
using Mediators.Handlers.Shifter;
using Mediators.Shifter;
using Optimization;
using ProfileManagement;
using Race_Hub_Scripts.Events;
using Race_Hub_Scripts.Services.SteeringWheel;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.DataObjects.DeviceLeds;
using Race_Hub_Scripts.MelteNo.Devices.Shifter;
using Race_Hub_Scripts.MelteNo.Manager;
using ServicesAndManagers;
using UI.ProductGraphics;
using UnityEngine;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Mediators.LedRendering
{
    /// <summary>
    /// Class Information: This class handles all generic Shifter LED functionality
    /// This class will also send colors to all UI receivers for each LED used. 
    /// This class also handles updating the UIs which are connected to this mediator's UI handlers
    /// </summary>
    public class LedMediatorShifter : SingletonMonoBehaviour<LedMediatorShifter>
    {
        [SerializeField] Material materialrenderVizualization;
        [SerializeField] Material materialrenderVizualizationClutch;
        private Color defaultOrangeColor;
        private Texture2D _texture2D;
        /// <summary>
        /// Holds the last third of the color array passed to RenderColorsToDevice, refreshed on
        /// every render call; SetColorsFromRenderTextures reads it by LED index.
        /// </summary>
        [NativeDisableContainerSafetyRestriction]
        private NativeArray<Color32> _nativeArray;

        /// <summary>
        /// Recomputed by CheckMediatorState on every render call, so a value set here in the
        /// inspector only lasts until the first render.
        /// </summary>
        [SerializeField] LedMediatorState mediatorState;
        /// <summary>
        /// Selects which per-LED flag list SetColorsFromProgrammedEffect applies; None leaves the
        /// base layer colors in place.
        /// </summary>
        [SerializeField] ShifterProgrammedLedEffect programmedLedEffect;


        #region Private Vars

        /// <summary>
        /// Null while no shifter is connected; RenderColorsToDevice returns early in that case.
        /// </summary>
        private RenroTorShifter shifter;
        
        /// <summary>
        /// The color to assign before any data is pushed to the shifter LEDs
        /// </summary>
        [SerializeField]
        private List<Color> ledLayerBase;

        /// <summary>
        /// Threshold used by SetColorsFromRenderTextures: a sampled pixel whose red, green and blue
        /// are all below 7/255 is forced to black.
        /// </summary>
        [SerializeField]
        private Color clearColor = new Color(7f / 255f, 7f / 255f, 7f / 255f);

        /// <summary>
        /// One flag per LED, read by buffer index: true lights that LED with BaseColor, false turns
        /// it black. It needs at least as many entries as the shifter has LEDs.
        /// </summary>
        [SerializeField]
        private List<bool> ledShifterHPattern = new List<bool>();

        [SerializeField]
        private List<bool> ledShifterSequential = new List<bool>();
        
        private Color colorEffectInputFullStrip = Color.black;
        private Color colorEffectInputPerPedalThrottle = Color.black;
        private Color colorEffectInputPerPedalBrake = Color.black;
        private Color colorEffectInputPerPedalClutch = Color.black;

        /// <summary>
        /// a colour array with one element of black, used for setting the render textures black before they are sampled from
        /// </summary>
        private Color[] clearTextureColorArr = {Color.black};

        

        /// <summary>
        /// The ledColor buffer is used to prevent race conditions with the transmission thread.
        /// </summary>
        private LedColorDoubleBuffer _ledColorDoubleBuffer;

        /// <summary>
        /// One of two LedColor buffers used to prevent race conditons between the transmission thread and main thread.
        /// </summary>
        private LedColorBuffer _ledColorBuffer;

        /// <summary>
        /// These groups are switched inversely to the LED toggle: SetColorPickerCanvasGroupEnabled
        /// and SetBrightnessSliderCanvasGroupEnabled enable them when the passed state is false.
        /// </summary>
        [SerializeField] CanvasGroup _BrightnessSliderCanvasGroup;
        [SerializeField] CanvasGroup _ColorPickerCanvasGroup;

        [SerializeField] LEDColorPickerHSV _colorPickerHSV;
        [SerializeField] ToggleButtonHandler _toggleButtonHandler;
        [SerializeField] Button _defaultColorButton;
        #endregion
        
        #region LightingRelated

        /// <summary>
        /// The base color to set all LEDs to. This can be changed by UI elements.
        /// </summary>
        public static Color BaseColor = new Color(1, 0.48235294f, 0f);
        
        /// <summary>
        /// The brightness of the LEDs. This can be changed by UI elements.
        /// Value ranges from 0 to 1
        /// </summary>
        public static float BrightnessLeds = 1.0f;

        /// <summary>
        /// Toggle that will stop color being sent to LEDs when false
        /// </summary>
        public static bool LedToggle = true;

        

        #endregion
        
        //Insert UI renderers for sending colors to UI
        [SerializeField] MeshRenderer[] pedalLEDRenderer;
        [SerializeField] MeshRenderer[] pedalLEDGlow;
        
        
        [SerializeField] private bool logFps = false;
        
        /// <summary>
        /// Length in seconds of one tween cycle; Update wraps the elapsed time by this value.
        /// </summary>
        [SerializeField] private float tweenRunTime = 1f;

        /// <summary>
        /// Fraction of the current tween cycle, recomputed in Update, so it stays between 0 and 1.
        /// </summary>
        [SerializeField] private float tweenTimeCurrent = 10f;
        [SerializeField] private float timeSinceLastReset = 0f;

        // Start is called before the first frame update
        void Start()
        {
            //Hookup device manager
            GlobalDeviceManager.MediatorDeviceChangedEvent += OnDeviceChanged;
            // Color picker callbacks: dragging updates the LEDs live, and the drag-end callback
            // also reports the profile change.
            _colorPickerHSV.AddColorChangedFullBrightnessAction(SetColorDrag);
            _colorPickerHSV.AddColorChangedFullBrightnessDragEndAction(SetColorDragEnd);
            _toggleButtonHandler.AddToToggleButtonDelegate(OnLedToggle);
            _defaultColorButton.onClick.AddListener(OnClickDefaultColorButton);
            ProfileManagerHandler.LED.AddProfileChangeAction(OnProfileChange);
            MediatorShifterMaster.AddDevicePropertyChangedAction(OnDevicePropertyChanged);
            // Registers the per-render entry point; every sync render from the camera checker
            // pushes a new frame of colors to the shifter.
            CameraRendererCheckerPedalShifterHandbrake.AddSyncRenderAction(RenderColorsToDevice);
            // Replaces any inspector value with nine orange entries; SetUpForNewShifter later
            // trims or pads the list to the real LED count.
            ledLayerBase = new List<Color>();
            for (int i = 0; i < 9; i++)
            {
                ledLayerBase.Add(SteeringWheelLedDataHolder.assOrange);
            }
            defaultOrangeColor =  SteeringWheelLedDataHolder.assOrange;
            BrightnessLeds = 1.0f;
            _toggleButtonHandler.SetButtonState(LedToggle, true);
        }

        /// <summary>
        /// Any device property change re-evaluates which programmed effect the LEDs show.
        /// </summary>
        private void OnDevicePropertyChanged(DevicePropertyEventArgs devicePropertyEventArgs)
        {
            ShowShifterModeOnLEDsUpdated();
        }

        private void Update()
        {
            // Wraps the running time into one cycle. Example: tweenRunTime 1 and an accumulated
            // 1.3 s gives 0.3, so tweenTimeCurrent becomes 0.3.
            timeSinceLastReset += Time.deltaTime;
            if (timeSinceLastReset > tweenRunTime)
            {
                timeSinceLastReset = timeSinceLastReset % tweenRunTime;
            }

            tweenTimeCurrent = timeSinceLastReset / tweenRunTime;
        }

        private static int _countThisSec = 0;
        private static float _timeAtSecCountStart = 0;
        
        /// <summary>
        /// Triggered when a new display profile has been loaded.
        /// </summary>
        private void OnProfileChange()
        {
            //Check for non-null json file
            DefaultLEDSerializables serializables = ProfileManagerHandler.LED.GetCurrentProfile().GetSerializablesSingle();
            // When the profile has no shifter color, only the color falls back to orange;
            // BrightnessLeds and LedToggle keep their current static values.
            Color baseColor;
            if (serializables == null || serializables.IsNull() || !serializables.deviceDefaultColor.Exists(x => x.Key == SimDeviceType.GearShifter))
            {
                //set to default to ass orange
                baseColor = defaultOrangeColor;
            }
            else
            {
                // Assumes the brightness and toggle lists also hold a GearShifter entry, since
                // First throws when no element matches.
                baseColor = serializables.deviceDefaultColor.First(x=>x.Key == SimDeviceType.GearShifter).Value;
                BrightnessLeds = serializables.deviceDefaultBrightness.First(x=>x.Key == SimDeviceType.GearShifter).Value;
                LedToggle = serializables.deviceDefaultLedToggle.First(x=>x.Key == SimDeviceType.GearShifter).Value;
                _toggleButtonHandler.SetButtonState(LedToggle, true);
            }
            _toggleButtonHandler.SetButtonState(LedToggle, true);
            // The brightness slider group stays disabled while either the LEDs are on or any
            // assist is active for the shifter; a non-short-circuit OR combines the two flags.
            SetColorPickerCanvasGroupEnabled(LedToggle);
            bool isAssistEnabled = LedMediatorMaster.GetDeviceAnyAssistsState(SimDeviceType.GearShifter);
            SetBrightnessSliderCanvasGroupEnabled(LedToggle | isAssistEnabled);
            //set color picker and set the base colors
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(baseColor, true, BrightnessLeds);      
            SetBaseColor(baseColor);

            // The loaded profile may change the show-shifter-mode flag, so the programmed effect
            // is chosen again.
            ShowShifterModeOnLEDsUpdated();
        }
        
        #region DeviceConnected events

        /// <summary>
        /// Builds a fresh double buffer from the shifter's LED list and resizes the base layer to
        /// the same count. Example: nine base colors and a seven-LED shifter removes entries 7 and
        /// 8; a twelve-LED shifter appends three copies of entry 0. The profile is applied last so
        /// the resized layer gets the profile color.
        /// </summary>
        public static void SetUpForNewShifter(RenroTorShifter shifter)
        {
            Instance._ledColorDoubleBuffer = new LedColorDoubleBuffer(shifter.Leds);
            // Takes the half the main thread writes to; RenderColorsToDevice swaps halves after
            // each frame.
            Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();
            Instance.shifter = shifter;
            if (Instance.ledLayerBase.Count > shifter.Leds.Count)
            {
                //clean up left over colours.
                Instance.ledLayerBase.RemoveRange(shifter.Leds.Count, Instance.ledLayerBase.Count-shifter.Leds.Count);
            }
            else if (Instance.ledLayerBase.Count < shifter.Leds.Count)
            {
                //fill missing colors
                int missingCount = shifter.Leds.Count - Instance.ledLayerBase.Count;
                for (int i = 0; i < missingCount; i++)
                {
                    //copy existing colors, which should be the assOrange.
                    Color c = Instance.ledLayerBase[0];
                    Instance.ledLayerBase.Add(new Color(c.r,c.g,c.b,c.a));
                }
            }
            Instance.OnProfileChange();
        }

        /// <summary>
        /// Only shifter events matter here. Added sets up whatever MediatorShifterMaster reports as
        /// current; any other event type clears shifter, which stops rendering without freeing the
        /// buffers.
        /// </summary>
        void OnDeviceChanged(object sender, DeviceChangedEventArgs deviceChangedEventArgs)
        {
            if (deviceChangedEventArgs.deviceIdentifier.DeviceType != SimDeviceType.GearShifter)
                return;
            if (deviceChangedEventArgs.eventType == DeviceChangedEventType.Added) 
            {
                SetUpForNewShifter(MediatorShifterMaster.CurrentShifter);
            }
            else
            {
                shifter = null;
            }
        }
        #endregion

        public void OnClickDefaultColorButton()
        {
            // Uses the device's own default color and passes a brightness of 1 to the picker;
            // BrightnessLeds itself is not changed here.
            Color c = ConverterUtil.ConvertSystemColorToUnityColor(shifter.DefaultSolidColor);
            _colorPickerHSV.SetColorAndPickerPositionFromRGB(c, false, 1);
            SetBaseColor(c);
            LedMediatorMaster.ProfilesUpdated();
        }
        
        public void OnLedToggle(bool state)
        {
            // The flag is set before SetBaseColor so the base layer turns black when off. The
            // picker's full-brightness color is passed, so BaseColor keeps the chosen color and it
            // returns when toggled back on.
            LedToggle = state;
            SetBaseColor(_colorPickerHSV.colorRGBFullBrightness);
            SetColorPickerCanvasGroupEnabled(state);
            LedMediatorMaster.ProfilesUpdated();
        }
        
        #region On Value Changes

        void SetColorPickerCanvasGroupEnabled(bool state)
        {
            _ColorPickerCanvasGroup.enabled = !state;
        }
        
        void SetBrightnessSliderCanvasGroupEnabled(bool state)
        {
            _BrightnessSliderCanvasGroup.enabled = !state;
        }
        
        /// <summary>
        /// Called continuously while dragging; unlike SetColorDragEnd it does not call
        /// ProfilesUpdated, so the profile is only notified once the drag ends.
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
        
        #endregion

        #region UIfunctions

        /// <summary>
        /// Change the Base color and update the LEDs
        /// </summary>
        /// <param name="color"></param>
        public static void SetBaseColor(Color color)
        {
            // BaseColor keeps the chosen color even when LEDs are off, because programmed effects
            // and re-enabling read it; only the base layer and outputs go black.
            BaseColor = color;
            Color c = color;
            if (LedToggle == false)
            {
                c = Color.black;
            }
            //Change individual Leds
            for (int i = 0; i < Instance.ledLayerBase.Count; i++)
            {
                Instance.ledLayerBase[i] = c;
            }
            //Send to UIs
            Color colorBrightness = new Color(c.r * BrightnessLeds, c.g * BrightnessLeds, c.b * BrightnessLeds);
            SetAllLEDOverlaysColor(colorBrightness);
            
            if (MediatorShifterMaster.CurrentShifter != null)
            {
                System.Drawing.Color sysCol = ConverterUtil.ConvertUnityColorToSystemColor(LedToggle ? colorBrightness : Color.black);
                MediatorShifterMaster.CurrentShifter.RGB = sysCol;
            }
        }
        private static void SetAllLEDOverlaysColor(Color color)
        {
            foreach (Image graphic in PanelProductGraphicsHandler.GetLEDImages(SimDeviceType.GearShifter))
            {
                graphic.color = color;
            }
        }
        
        #endregion

        #region ShifterRenderer

        /// <summary>
        /// Colors the LED meshes and their emission; glow meshes keep their own alpha so their
        /// transparency survives the change.
        /// </summary>
        private void Set3DModelColor(Color color)
        {
            foreach (var v in pedalLEDRenderer)
            {
                v.material.color = color;
                v.material.SetColor("_EmissionColor", color);
            }

            foreach (var v in pedalLEDGlow)
            {
                v.material.color = new Color(color.r, color.g, color.b, v.material.color.a);
                v.material.SetColor("_EmissionColor", color);
            }
        }

        /// <summary>
        /// Hands the transmission side the buffer half most recently filled and swapped out by
        /// RenderColorsToDevice.
        /// </summary>
        public static LedColorBuffer GetBufferForTransmission()
        {
            return Instance._ledColorDoubleBuffer.GetBufferForTransmission();
        }
        
        /// <summary>
        /// Function to render the colors to the Shifter Leds. This is ran whenever the Camera constuctor has been shot.
        /// </summary>
        /// <param name="colors">A Nativeaaray of the leds colours</param>
        static void RenderColorsToDevice(NativeArray<Color32> colors)
        {
            //If LED communication has been disabled, exit early.
            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.DisableLEDCommunication))
                return;

            // Keeps the last third of the rendered colors. Example: 30 colors gives the slice
            // starting at 20 with length 10. The slice is stored before the play-mode and shifter
            // checks, so it updates even when nothing is sent.
            Instance._nativeArray = colors.GetSubArray((colors.Length / 3) * 2, colors.Length / 3);


            if(!Application.isPlaying)
                return;

            RenroTorShifter shifter = Instance.shifter;
                
            if (shifter == null)
                return;
            
            CheckMediatorState();

            // Game and Menu show the base layer overlaid by any programmed effect; Idle samples
            // the render texture with no base layer underneath. Quitting behaves like
            // IdleNoEffects, but it also starts the master's quit coroutine on each render call
            // while quitting.
            switch (Instance.mediatorState)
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
                    break;
                case LedMediatorState.IdleNoEffects:
                case LedMediatorState.Quitting:
                    SetColorsFromBaseLayer();
                    if (Instance.mediatorState == LedMediatorState.Quitting)
                    {
                        CoroutineHandler.StartCoroutineExternalWithAction( LedMediatorMaster.Instance.CO_waitForColorOnQuit());
                    }

                    SetColorsFromProgrammedEffect();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Brightness must be applied before the swap, because after it _ledColorBuffer points
            // at the other half.
            ApplyBrightnessToColors();
            // After the swap the just-filled half goes to transmission and the other half is
            // fetched for the next frame, so the two threads never share a half.
            Instance._ledColorDoubleBuffer.SwapBuffer();
            Instance._ledColorBuffer = Instance._ledColorDoubleBuffer.GetBuffer();

            //The led transmission thread needs to be signalled to set the new colors
            shifter.LedService.SetAllLedsWithAction(true);
        }
        #region Data processing

        /// <summary>
        /// Set the colors for this tick from the active mediator mode.
        /// </summary>
        private static void CheckMediatorState()
        {
            // An open shifter panel forces Menu; otherwise the state follows LedMediatorMaster's
            // current state.
            if (MediatorShifterMaster.PanelEnabled)
            {
                Instance.mediatorState = LedMediatorState.Menu;
            }
            else if ((MediatorShifterMaster.CurrentShifter?.UsbConnectionType == SimDeviceUsbConnectionType.HiCan) &&
                     MediatorShifterMaster.PanelEnabled && GraphicsOptimization.currentFocus == true)
            {
                Instance.mediatorState = LedMediatorState.Menu;
            }
            else
            {
                Instance.mediatorState = LedMediatorMaster.MediatorStateCurrent;
            }
        }

        
        /// <summary>
        /// Set the colors from the baselayer
        /// </summary>
        private static void SetColorsFromBaseLayer()
        {
            // Indexes ledLayerBase by buffer position, relying on SetUpForNewShifter having sized
            // the layer to the LED count. Priority 0 marks these as the lowest layer.
            var buffer = Instance._ledColorBuffer.GetBuffer();
            for (int i = 0; i < buffer.Count; i++)
            {
                SimDeviceLed led = buffer[i];
                
                led.Color = Instance.ledLayerBase[i];
                led.ColorPriority = 0;
            }
        }
        
        /// <summary>
        /// Set the colors from the rendertexture.
        /// </summary>
        /// <param name="useBaseLayerColor">Whether or not to show base layer colors underneath</param>
        private static void SetColorsFromRenderTextures(bool useBaseLayerColor)
        {
            if (Instance.shifter == null)
                return;
            
            if (!Application.isPlaying || ApplicationQuitManager.IsQuitting)
                return;
            
            int ledCount = Instance.shifter.Leds.Count;

            // With an offset of zero, LED i reads pixel i of the stored slice.
            int ledOffsetCount = 0;
            var buffer = Instance._ledColorBuffer.GetBuffer();
            for (int i = ledOffsetCount; i < ledCount + ledOffsetCount; i++)
            {
                Color basecolor = Color.black;
                if (useBaseLayerColor)
                {
                    basecolor = Instance.ledLayerBase[i];
                }

                Color c = Instance._nativeArray[i];
                // A fully transparent pixel takes the base color only if the base color is neither
                // black nor clear; RenderColorsToDevice passes false, so the base stays black and
                // no substitution happens.
                if (c == Color.clear && basecolor != Color.black && basecolor != Color.clear)
                {
                    c = basecolor;
                }
                // Example: a pixel of (5, 3, 6)/255 becomes black, while (8, 0, 0)/255 is kept
                // because red is not below the 7/255 threshold.
                if (c.r < Instance.clearColor.r && c.g < Instance.clearColor.g && c.b < Instance.clearColor.b)
                {
                    c = Color.black; //Cleans out left over colors on disabled Preview LED
                }

                buffer[i].Color = c;
                // Render-texture colors get priority 150, above the base layer's 0.
                buffer[i].ColorPriority = 150;

            }
        }

        /// <summary>
        /// Apply brightness to all LEDs.
        /// </summary>
        private static void ApplyBrightnessToColors()
        {
            foreach (var led in Instance._ledColorBuffer.GetBuffer())
            {
                // Idle frames use the master's idle brightness instead of the user's slider value.
                // Color multiplication scales alpha too.
                if (Instance.mediatorState == LedMediatorState.Idle)
                {
                    led.Color *= LedMediatorMaster.IdleModeBrightness;
                }
                else
                {
                    led.Color *= BrightnessLeds;
                }
            }
        }
        #endregion

        #region Programmed Effects

        /// <summary>
        /// The programmed led effect to use. Colors can also be set from this function.
        /// </summary>
        private static void SetColorsFromProgrammedEffect()
        {
            // Runs after the base layer, so an active effect overwrites every LED; None and any
            // other value leave the base colors as they are.
            switch (Instance.programmedLedEffect)
            {
                case ShifterProgrammedLedEffect.ShifterHPattern:
                    Instance.SetColorsFromProgrammedEffect(Instance.ledShifterHPattern);
                    break;
                case ShifterProgrammedLedEffect.ShifterSequential:
                    Instance.SetColorsFromProgrammedEffect(Instance.ledShifterSequential);
                    break;
                default:
                    break;
            }
        }
        #endregion
        #endregion

        #region Programmed Led Updated from Profiles
        private void SetColorsFromProgrammedEffect(List<bool> ledsToEnable)
        {
            var deviceLeds = Instance._ledColorBuffer.GetBuffer();
            for (int i = 0; i < deviceLeds.Count; i++)
            {
                // Uses the unscaled BaseColor; brightness is applied afterwards by
                // ApplyBrightnessToColors.
                deviceLeds[i].Color = ledsToEnable[i] ? BaseColor : Color.black;
            }
        }

        #endregion
        
        
        #region OSP

        /// <summary>
        /// Set only through SetShifterOspState; demoOsp is true for three seconds while the demo
        /// coroutine runs.
        /// </summary>
        private bool showShifterOSP = false;
        private bool demoOsp = false;
        private Color shifterOSPColor;
        private Coroutine OspDemoTimerAction = null;
        
        public static void SetShifterOspState(bool state, Color color, bool playDemo)
        {
            Instance.showShifterOSP = state;
            Instance.shifterOSPColor = color;
            // The callback stores the started coroutine's handle in OspDemoTimerAction once
            // CoroutineHandler reports it.
            Action<Coroutine> ospAction = coroutine => {Instance.OspDemoTimerAction = coroutine; };
            if (playDemo)
            {
                CoroutineHandler.StartCoroutineExternalWithAction(Instance.CO_OSPDemoTimer(),ospAction);
            }
        }
        
        IEnumerator CO_OSPDemoTimer()
        {
            demoOsp = true;
            yield return new WaitForSeconds(3);
            demoOsp = false;
        }
        #endregion
        /// <summary>
        /// Takes effect on the next render call, when SetColorsFromProgrammedEffect reads the
        /// stored mode.
        /// </summary>
        public static void SetShifterProgrammedLedEffect(ShifterProgrammedLedEffect mode)
        {
            Instance.programmedLedEffect = mode;
        }

        public static void ShowShifterModeOnLEDsUpdated()
        {
            // The profile flag is published to every UI handler first, so the menu control
            // reflects it even when no shifter is connected.
            bool enableMode = MediatorShifterSettings.GetShifterInputModeInProfile();
            UIBus.PublishControlValue(UIIdentifier.ShifterMenuSetupShowShifterMode, enableMode, UIHandlerType.All);
            // With no shifter, or an input mode other than HPattern or Sequential, the early
            // return or missing branch leaves the previous effect unchanged; only a disabled flag
            // resets the effect to None.
            if (enableMode)
            {
                //Set mode
                if (MediatorShifterMaster.CurrentShifter == null)
                {
                    return;
                }
                if (MediatorShifterMaster.CurrentShifter.InputMode == ShifterInputModes.HPattern)
                {
                    SetShifterProgrammedLedEffect(ShifterProgrammedLedEffect.ShifterHPattern);
                }
                else if (MediatorShifterMaster.CurrentShifter.InputMode == ShifterInputModes.Sequential)
                {
                    SetShifterProgrammedLedEffect(ShifterProgrammedLedEffect.ShifterSequential);
                }
            }
            else
            {
                //Shifter mode disabled
                SetShifterProgrammedLedEffect(ShifterProgrammedLedEffect.None);
            }
        }
    }
}
