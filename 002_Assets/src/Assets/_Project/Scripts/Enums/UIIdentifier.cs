/*
 * Gives UI elements integer IDs grouped into blocks by menu: pedal from 1000, wheelbase 2000,
 * steering wheel 3000, display 4000, LED 5000, shifter 6000, handbrake 7000, game profiles 8000,
 * settings 9000, dev playground 10000 and main menu 1000000. Inside a block, sub-sections start on
 * round explicit values, and each unassigned member is the previous value plus one. As listed,
 * each run ends below the next explicit value, so no two members share a number. A small
 * extra-menu group sits below all blocks, from 2 to 7.
 */
using UnityEngine;

//These should be used to define individual and unique UI element IDs identifications
public enum UIIdentifier{
    None,
    /// <summary>
    /// Values start at 2, so 1 has no name while None stays at 0.
    /// </summary>
    ExtraMenuStore = 2,
    ExtraMenuSupport = 3,
    ExtraMenuMinimize = 4,
    ExtraMenuResize = 5,
    ExtraMenuExit = 6,
    ExtraMenuDrag = 7,
    //Enums are semi grouped, but don't have overlapping ranges. This way it's clear enough
    //which enum the identifier should be.
    PedalMenu = 1000,
    /// <summary>
    /// Implicit, so this is 1001.
    /// </summary>
    PedalMenuTitle,
    PedalMenuCalibration = 1200,
    PedalMenuPedalMaps = 1400,
    PedalMenuShowroom = 1600,
    PedalMenuDebug = 1700,
    PedalMenuExtras = 1900,
    /// <summary>
    /// These two follow the explicit 1900, as 1901 and 1902.
    /// </summary>
    PedalMenuExtrasTopPanelContextMenu,
    PedalMenuExtrasTopDropdownMenuItem,

    WheelbaseMenu = 2000,
    WheelbaseMenuTitle,
    WheelbaseMenuLogo,
    WheelbaseMenuCenterCalibration = 2200,
    /// <summary>
    /// This is 2201.
    /// </summary>
    WheelbaseMenuCenterCalibrationSetCenter,
    WheelbaseMenuForceFeedback = 2400,
    /// <summary>
    /// The run counts up from 2401 to 2412. Inserting a member in the middle shifts every later one
    /// up by one, e.g. Friction from 2406 to 2407, which changes any stored or serialized ID.
    /// </summary>
    WheelbaseMenuForceFeedbackSteeringRange,//2401
    WheelbaseMenuForceFeedbackBumpstopHardness,
    WheelbaseMenuForceFeedbackBumpstopRange,//2403
    WheelbaseMenuForceFeedbackHighFrequencyLimit,
    WheelbaseMenuForceFeedbackDamping,//2405
    WheelbaseMenuForceFeedbackFriction,
    WheelbaseMenuForceFeedbackInertia,//2407
    WheelbaseMenuForceFeedbackCorneringForceAssist,
    WheelbaseMenuForceFeedbackOverallForce,//2409
    WheelbaseMenuForceFeedbackTorqueBehaviorPrediction,
    WheelbaseMenuForceFeedbackTorqueAccelerationLimit,
    WheelbaseMenuForceFeedbackAntiOscillation,
    /// <summary>
    /// Pinned to 2500, so this value holds for as long as the run above stays below it.
    /// </summary>
    WheelbaseMenuForceFeedbackXbox = 2500,
    WheelbaseMenuSafety = 2700,
    /// <summary>
    /// The safety entries run from 2701 to 2703.
    /// </summary>
    WheelbaseMenuSafetyAutomaticCenteringStrength,
    WheelbaseMenuSafetySafeMode,//2702
    WheelbaseMenuSafetyHandsOffDetection,
    WheelbaseMenuNotifications = 2800,
    /// <summary>
    /// This is 2801.
    /// </summary>
    WheelbaseMenuNotificationsSound,
    WheelbaseMenuDebug = 2850,

    WheelbaseMenuExtras = 2900,
    /// <summary>
    /// These run from 2901 to 2904; the information cluster then restarts at 2995 and reaches 2998.
    /// </summary>
    WheelbaseMenuExtrasTopPanelContextMenu,
    WheelbaseMenuExtrasTopDropdownMenuItem,
    WheelbaseMenuExtrasTopDropdownMenuWarning,
    WheelbaseMenuInGameSetupButton,
    WheelbaseMenuLeftPanelInformationCluster = 2995,
    WheelbaseMenuLeftPanelInformationClusterText,
    WheelbaseMenuLeftPanelInformationClusterImage,
    WheelbaseMenuLeftPanelInformationClusterTooltip,

    SteeringWheelMenu = 3000,
    SteeringWheelMenuTitle,
    SteeringWheelMenuButtonConfiguration = 3200,
    /// <summary>
    /// The button configuration entries run from 3201 to 3207.
    /// </summary>
    SteeringWheelMenuButtonConfigurationLegacyMode,
    SteeringWheelMenuButtonConfigurationBrightness,//3202
    SteeringWheelMenuButtonConfigurationWheelButtonSelector,
    SteeringWheelMenuButtonConfigurationButtonUnpressedColor,//3204
    SteeringWheelMenuButtonConfigurationButtonPressedColor,
    SteeringWheelMenuButtonConfigurationButtonPressedUnpressedBigToggle,//3206
    SteeringWheelMenuButtonConfigurationButtonMode,
    SteeringWheelMenuShiftLights = 3400,
    /// <summary>
    /// The shift light entries run from 3401 to 3414, well below the extra menu at 3800.
    /// </summary>
    SteeringWheelMenuShiftLightsPatternSelector,
    SteeringWheelMenuShiftLightsShiftCurve,//3402
    SteeringWheelMenuShiftLightsBrightness,
    SteeringWheelMenuShiftLightsSmoothTransition,//3404
    SteeringWheelMenuShiftLightsShiftLightColors,
    SteeringWheelMenuShiftLightsShiftPointSliderGroup,//3406
    SteeringWheelMenuShiftLightsColorPicker,
    SteeringWheelMenuShiftLightsPitLimiter,//3408
    SteeringWheelMenuShiftLightsOSPMode,
    SteeringWheelMenuShiftLightsOSPColorPicker,//3410
    SteeringWheelMenuShiftLightsOSPSoundSlider,
    SteeringWheelMenuShiftLightsPresetLinear,//3412
    SteeringWheelMenuShiftLightsPresetExponentialUp,
    SteeringWheelMenuShiftLightsPresetExponentialDown,
    SteeringWheelExtraMenu = 3800,
    /// <summary>
    /// These two are 3801 and 3802.
    /// </summary>
    SteeringWheelExtraMenuContextMenu,
    SteeringWheelExtraMenuDropdownMenuItem,
    SteeringWheelMenuDebug = 3900,
    
    DisplayMenu = 4000,
    DisplayMenuTitle,
    DisplayMenuLayout = 4200,
    /// <summary>
    /// Toggle n is 4200 plus n, so Toggle6 is 4206. The push entries continue from 4207, so Push n
    /// is 4206 plus n, e.g. Push6 is 4212.
    /// </summary>
    DisplayMenuSetButtonModeToggle1,
    DisplayMenuSetButtonModeToggle2,
    DisplayMenuSetButtonModeToggle3,//4203
    DisplayMenuSetButtonModeToggle4,//4204
    DisplayMenuSetButtonModeToggle5,//4205
    DisplayMenuSetButtonModeToggle6,//4206
    DisplayMenuSetButtonModePush1,
    DisplayMenuSetButtonModePush2,
    DisplayMenuSetButtonModePush3,//4209
    DisplayMenuSetButtonModePush4,//4210
    DisplayMenuSetButtonModePush5,//4211
    DisplayMenuSetButtonModePush6,//4212
    DisplayMenuVirtualButtons = 4400,
    /// <summary>
    /// Button n is 4400 plus n for n from 1 to 6. The dropdown, auto close and help entries follow
    /// at 4407 to 4409.
    /// </summary>
    DisplayMenuVirtualButton1,
    DisplayMenuVirtualButton2,//4402
    DisplayMenuVirtualButton3,//4403
    DisplayMenuVirtualButton4,
    DisplayMenuVirtualButton5,//4405
    DisplayMenuVirtualButton6,//4406
    DisplayMenuVirtualButtonDropdown,//4407
    DisplayMenuVirtualButtonAutoClose,//4408
    DisplayMenuVirtualButtonHelp,//4409
    DisplayMenuDebug = 4900,
    /// <summary>
    /// These two are 4901 and 4902.
    /// </summary>
    DisplayMenuDebugButtonSave,
    DisplayMenuDebugDropdownDisplayType,
    
    LEDMenu = 5000,
    LEDMenuTitle,
    LEDMenuStatic = 5200,
    LEDMenuAssists = 5400,
    /// <summary>
    /// These two are 5401 and 5402.
    /// </summary>
    LEDMenuAssistsEditNonConnectedDevices,
    LEDMenuAssistsToggleGrid,
    LEDMenuFlags = 5600,
    /// <summary>
    /// The flag entries run from 5601 to 5603.
    /// </summary>
    LEDMenuFlagsEditNonConnectedDevices,//5601
    LEDMenuFlagsToggleGrid,//5602
    LEDMenuFlagsSteeringWheelMode,
    LEDMenuBrightness = 5800,
    /// <summary>
    /// The brightness entries run from 5801 to 5806, and idle mode restarts at 5900.
    /// </summary>
    LEDMenuBrightnessWheelButtons,
    LEDMenuBrightnessWheelShiftLights,//5802
    LEDMenuBrightnessWheelFlagLights,//5803
    LEDMenuBrightnessWheelbase,
    LEDMenuBrightnessPedals,//5805
    LEDMenuBrightnessIdleMode,
    LEDMenuIdleMode = 5900,
    LEDMenuDebug = 5950,
    
    ShifterMenu = 6000,
    ShifterMenuTitle,
    /// <summary>
    /// This is 6002. In this block brightness sits right after the title and not under its own
    /// round value; the handbrake block does the same with 7002.
    /// </summary>
    ShifterMenuBrightness,
    ShifterMenuSetup = 6200,
    /// <summary>
    /// This is 6201; the extras entries that follow run from 6801 to 6802.
    /// </summary>
    ShifterMenuSetupShowShifterMode,
    ShifterMenuExtras = 6800,
    ShifterMenuExtrasTopPanelContextMenu,
    ShifterMenuExtrasTopDropdownMenuItem,
    ShifterMenuDebug = 6900,

    HandbrakeMenu = 7000,
    HandbrakeMenuTitle,
    HandbrakeMenuBrightness,
    HandbrakeMenuCalibration = 7200,
    HandbrakeMenuExtras = 7800,
    /// <summary>
    /// These two are 7801 and 7802.
    /// </summary>
    HandbrakeMenuExtrasTopPanelContextMenu,
    HandbrakeMenuExtrasTopDropdownMenuItem,
    HandbrakeMenuDebug = 7900,

    GameProfilesMenu = 8000,
    /// <summary>
    /// This is 8001; settings likewise start their title at 9001.
    /// </summary>
    GameProfilesMenuTitle,
    GameProfilesSetup = 8200,

    SettingsMenu = 9000,
    SettingsMenuTitle,
    SettingsMenuGeneral = 9200,
    SettingsMenuGameSetup = 9400,
    SettingsMenuInfo = 9600,
    SettingsMenuUpgrade = 9800,

    DevPlayground = 10000,//To use dev playground, read the warning from the scene. It needs baked prefabs!
    DevPlaygroundTitle,
    /// <summary>
    /// The explicit 10002 equals the implicit value. The Gen1 tools run from 10003 to 10010, and
    /// Gen2Mode is pinned at 10011.
    /// </summary>
    DevPlaygroundGen1Mode = 10002,
    DevPlaygroundGen1ModeSliders,
    DevPlaygroundGen1ModeDropdown,
    DevPlaygroundGen1ModeButtons,//10005
    DevPlaygroundGen1ModeColorPicker,//10006
    DevPlaygroundGen1ModeDisplay,//10007
    DevPlaygroundGen1ModeDialogs,//10008
    DevPlaygroundGen1ModeLEDRender,//10009
    DevPlaygroundGen1ModeSimTest,//10010
    DevPlaygroundGen2Mode = 10011,
    /// <summary>
    /// Each DevPlaygroundMenuN base is 10000 plus 100 times N, e.g. Menu3 is 10300. The Menu1
    /// children count from 10101 to 10125.
    /// </summary>
    DevPlaygroundMenu1 = 10100,
    DevPlaygroundMenuRadioButtonWrapper,//10101
    DevPlaygroundMenuRadioButtonSpawner,//10102
    DevPlaygroundMenuRadioButtonHolder,//10103
    DevPlaygroundMenuCheckBox1,//10104
    DevPlaygroundMenuCheckBox2,//10105
    DevPlaygroundMenuToggleButton1,//10106
    DevPlaygroundMenuToggleButton2,
    DevPlaygroundMenuDropdownMenu,//10108
    DevPlaygroundMenuDropdownMenuWrapper,//10109
    DevPlaygroundMenuDropdownMenuSpawner,//10110
    DevPlaygroundMenuDropdownMenuController,
    DevPlaygroundMenuScrollViewDevTest,
    DevPlaygroundMenuSlider,
    DevPlaygroundMenuSliderCenterStart,
    DevPlaygroundMenuButtonDebug,
    DevPlaygroundMenuButtonCalibrate,
    DevPlaygroundMenuButtonLorem,
    DevPlaygroundMenuButtonTextDebug,
    DevPlaygroundMenuButtonTextCalibrate,
    DevPlaygroundMenuButtonTextLorem,
    DevPlaygroundMenuButtonLabelTest,
    DevPlaygroundMenuButtonGen2Disabled,//10122
    DevPlaygroundMenuButtonGen2CalibrationDisabled,//10123
    DevPlaygroundMenuButtonGen2ButtonTextDisabled,//10124
    DevPlaygroundMenuButtonGen2ButtonTextCalibrationDisabled,//10125
    DevPlaygroundMenu2 = 10200,//In Main panel
    /// <summary>
    /// These four run from 10201 to 10204.
    /// </summary>
    DevPlaygroundMenuSetSliderValue, //10201
    DevPlaygroundMenuSetSliderAmount, //10202
    DevPlaygroundMenuSetAreaValue, //10203
    DevPlaygroundMenuSetAreaAmount, //10204
    DevPlaygroundMenu3 = 10300,//In Main panel
    DevPlaygroundMenu4 = 10400,//In Main panel
    DevPlaygroundMenu5 = 10500,//In Main panel
    DevPlaygroundMenu6 = 10600,//In Main panel
    DevPlaygroundMenu7 = 10700,//In Main panel
    DevPlaygroundMenu8 = 10800,//In Main panel
    /// <summary>
    /// The Gen2 entries jump to 12000 and 12200, past the Menu8 base at 10800.
    /// </summary>
    DevPlaygroundGen2MenuUIElements = 12000,//In Main panel
    DevPlaygroundGen2MenuGameProfiles = 12200,//In Main panel

    /// <summary>
    /// This value sits far above every other block, and MainMenuMenu follows as 1000001.
    /// </summary>
    MainMenu = 1000000,
    MainMenuMenu,
}
