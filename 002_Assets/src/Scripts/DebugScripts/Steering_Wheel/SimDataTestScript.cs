/*
 * Debug panel that lets a tester drive the shared sim data by hand. Start builds one toggle per
 * FIA flag, and every frame the panel mirrors flag and LED event states from GlobalSimData. UI
 * callbacks write changes back to GlobalSimData. Slider, dropdown and button handlers set RPM
 * override values, the wheel's RPM LED control mode and LED event flags, and apply default pit
 * limiter colours when the pit limiter event turns on. Each wheel-dependent handler fetches the
 * current wheel from MediatorSteeringWheelMaster and returns early when none is connected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebugScripts.Steering_Wheel;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SimData;
using Race_Hub_Scripts.Services.SteeringWheel;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Manager;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UtilsGeneric;

public partial class SimDataTestScript : MonoBehaviour
{
    public MediatorSteeringWheelMaster mediator;
    public TMPro.TMP_Dropdown dropdownMenuTMP;
    public GameObject toggleFlagTemplate;
    public List<Toggle> toggleFlags;
    public Transform toggleFlagParent;
    public TMPro.TextMeshProUGUI textFlags;
    public TMPro.TextMeshProUGUI textLedEventNew;
    public TMPro.TMP_Dropdown dropdownSimControlMode;
    public Toggle toggleLedDirectControlTest;
    public Toggle toggleLedDirectControlTestUseAllLeds;
    public Toggle toggleLedDirectControlTestUseRenderTexture;
    public Toggle toggleLedDirectControlTestColorCompensateHalf;
    public RenderTexture renderTextureTest;
    /// <summary>
    /// Created in Start with the size of renderTextureTest, in RGBAHalf format and without mipmaps.
    /// </summary>
    Texture2D texture2D;
    float hue;
    public TMPro.TMP_Dropdown dropdownLedEventNew;
    public Vector2Int[] WheelLedMap;

    public double minSumOfColorChannels = 0.23;
    public float directControlHueIncreasePerMessage = 0.05f;
    public float scalerWheelMapX = 1f;
    public float scalerWheelMapY = 1f;
    public bool ShowSingleLedRenderTexture;
    [Range(1, 49)] public uint LedToShow = 1;

    /// <summary>
    /// Cached in Enum.GetValues order, so an index of dropdownLedEventNew maps straight to an event
    /// as long as the dropdown's options follow the same order.
    /// </summary>
    private LED_EventNew[] enumValuesLedEventNew =
        Enum.GetValues(typeof(LED_EventNew)).Cast<LED_EventNew>().ToArray();

    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old field name when scenes and prefabs
    /// load.
    /// </summary>
    [FormerlySerializedAs("UseDefaultPitlimiterPattern")]
    public bool useDefaultPitlimiterPattern;

    /// <summary>
    /// Holds hue in the red slot and saturation and value in green and blue, as seeded by
    /// SetupDirectLedControlTest.
    /// </summary>
    [FormerlySerializedAs("directControlLedColors")] public Color[] directControlLedColorsHsv = new Color[15];


    private void OnEnable()
    {
    }

    void Start()
    {
        // renderTextureTest must be assigned, since its width and height are read without a check.
        texture2D = new Texture2D(renderTextureTest.width, renderTextureTest.height, TextureFormat.RGBAHalf, false);

        if (dropdownMenuTMP != null)
            rpmTestScript.FillDropdownWithEnum<FIA_Flags>(dropdownMenuTMP);

        if (dropdownSimControlMode != null)
            rpmTestScript.FillDropdownWithEnum<RpmLedControlMode>(dropdownSimControlMode);

        if (dropdownLedEventNew != null)
            rpmTestScript.FillDropdownWithEnum<LED_EventNew>(dropdownLedEventNew);


        // The foreach variable is fresh on each iteration, so each listener captures its own flag.
        foreach (var flag in (FIA_Flags[])Enum.GetValues(typeof(FIA_Flags)))
        {
            var newObject = Instantiate(toggleFlagTemplate, toggleFlagParent);
            var toggle = newObject.GetComponent<Toggle>();

            toggle.onValueChanged.AddListener(val => OnToggleFlag(flag, val));

            var val = GlobalSimData.GetValue_FlagDictionary(flag);
            // Setting the initial state without notify keeps OnToggleFlag from firing and writing
            // the same value straight back.
            toggle.SetIsOnWithoutNotify(val);

            // The clone copies the template's active state, so it is activated explicitly.
            newObject.SetActive(true);
            toggleFlags.Add(toggle);
        }

        UpdateFlagText();
    }


    void Update()
    {
        UpdateFlagText();
        UpdateFlagToggleState();
        UpdateLedEventNewText();
        DirectControlTestRenderTexture();
    }


    public void SetTestSimRunning(bool running)
    {
        GlobalData.GenerateData = running;
    }

    public void SetRevLedOverride(bool state)
    {
        GlobalData.RpmOverride = state;
    }

    public void SetSliderValueAsRevValue(float value)
    {
        // Only applied while the override is on; the value is read as a 0..1 fraction of a fixed
        // 10000 RPM range, e.g. 0.4299 gives rpmValue 4299 after the int cast truncates.
        if (GlobalData.RpmOverride)
        {
            GlobalSimData.AddorUpdate_DataDictionary(KeyShort.OrigRevPercent, new CustomDouble(value));
            GlobalData.maxRPMValue = 10000;
            GlobalData.rpmValue = (int)(value * 10000);
        }
    }


    public void OnToggleFlag(FIA_Flags flag, bool isOn)
    {
        GlobalSimData.AddorUpdate_FlagDictionary(flag, isOn);
        UpdateFlagText();
    }

    public void OnDropdownSimControlMode(int index)
    {
        var wheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();

        if (wheel == null) return;

        // The dropdown index is cast straight to the enum, so the option order must match the
        // enum's numeric values starting at 0.
        var selected = (RpmLedControlMode)index;

        wheel.LedDataHolder.SetRpmLedControlMode(selected);
    }

    public void OnDropdownLedEventNew(int index)
    {
        var val = GlobalSimData.GetValue_LedDictionary(
            Enum.GetValues(typeof(LED_EventNew)).Cast<LED_EventNew>().ToArray()[index]);
        textLedEventNew.text = val.ToString();
    }

    public void OnButtonLedEventNew()
    {
        var enumEventValue = enumValuesLedEventNew[dropdownLedEventNew.value];
        var currentValue = GlobalSimData.GetValue_LedDictionary(enumEventValue);
        // currentValue is the state before the flip, so the pit limiter check below fires only on
        // an off-to-on change.
        GlobalSimData.AddorUpdate_LedDictionary(enumEventValue, !currentValue);

        //Set on event not detected when not already pitlimiter
        if (enumEventValue == LED_EventNew.PitLimiter && !currentValue) SetPitlimiterPatterns();
    }

    void UpdateLedEventNewText()
    {
        var val = GlobalSimData.GetValue_LedDictionary(enumValuesLedEventNew[dropdownLedEventNew.value]);
        textLedEventNew.text = val.ToString();
    }

    private void SetPitlimiterPatterns()
    {
        //Set Colors based on the applied pitlimiter color, but keeping the brightness set by the user
        var wheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();

        if (wheel == null || !useDefaultPitlimiterPattern) return;

        var rpmLeds = wheel.HIODevice.LEDsRPM;

        for (var i = 0; i < rpmLeds.Count; i++)
        {
            var led = rpmLeds[i];
            Color.RGBToHSV(led.ColorActive, out _, out _, out _);
            // The alpha channel of the active colour is taken as the LED's user brightness and
            // carried over to both pit limiter colours.
            var currentBrightness = led.ColorActive.a;

            //Modify Brightness
            var defaultColors = MediatorSteeringWheelMaster.GetPitLimiterDefaultColor(i);
            var pitLimiterColorOn = ColorUnityColorToLEDConversionUtil.GetLEDColor(defaultColors.colorOn);
            pitLimiterColorOn =
                MediatorSteeringWheelMaster.ApplyBrightnessFactorToColor(pitLimiterColorOn, currentBrightness, 0.3f);

            var pitLimiterColorOff = ColorUnityColorToLEDConversionUtil.GetLEDColor(defaultColors.colorOff);
            pitLimiterColorOff = MediatorSteeringWheelMaster.ApplyBrightnessFactorToColor(pitLimiterColorOff,
                currentBrightness, 0.3f);

            //Set new Colors
            led.SetColorPitLimiter(pitLimiterColorOn, pitLimiterColorOff);
        }
    }
    
    void UpdateFlagText()
    {
        for (var i = 0; i < toggleFlags.Count; i++)
        {
            var text = toggleFlags[i].GetComponentInChildren<Text>();

            // Toggle i is labelled as the flag whose numeric value is i + 1, so toggleFlags must
            // hold only the toggles made in Start, in enum order, with flag values running from 1
            // without gaps.
            var flag = (FIA_Flags)(i + 1);
            var val = GlobalSimData.GetValue_FlagDictionary(flag);

            text.text = flag + ": " + val;
        }
    }

    void UpdateFlagToggleState()
    {
        for (var i = 0; i < toggleFlags.Count; i++)
            toggleFlags[i].SetIsOnWithoutNotify(GlobalSimData.GetValue_FlagDictionary((FIA_Flags)(i + 1)));
    }

    //Direct Control Test
    public void SetupDirectLedControlTest()
    {
        // Direct control is refused while generated data runs, and the toggle is unchecked so the
        // UI shows that.
        if (GlobalData.GenerateData)
        {
            toggleLedDirectControlTest.isOn = false;
            return;
        }


        var wheel = MediatorSteeringWheelMaster.GetCurrentRenroTorSteeringWheel();

        if (wheel == null) return;

        wheel.CommunicationService.SetLedOverallStateWithAction(LED_OVERALL_STATE_TYPE.LED_EXTERNAL_CONTROL);

        for (var i = 0; i < directControlLedColorsHsv.Length; i++)
        {
            // Seeds a hue ramp, hue = 0.4 + i / 30: with 15 entries it runs 0.4, 0.433 … 0.867 at
            // full saturation and value.
            var newColor = new Color(0.4f + i / 30f, 1f, 1f);
            directControlLedColorsHsv[i] = newColor;
        }
    }
}
