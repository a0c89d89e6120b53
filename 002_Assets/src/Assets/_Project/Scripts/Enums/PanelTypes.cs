using UnityEngine;

//Make sure to update scripts/data/PanelParentIndexing.cs and /mono/panels/PanelManager.cs when these are updated
public enum PanelTypes{
    /// <summary>
    /// Panels are grouped by hundreds: pedal 0 to 4, wheelbase 100 to 105, wheel 200 to 204,
    /// settings 300 to 303, dev playground 400 to 407. Add a member at the end of its block.
    /// </summary>
    PedalShowroom,//Custom
    PedalCalibration,//Custom
    PedalMaps,//Custom
    PedalLEDSettings,//Custom
    PedalDebug,//Custom
    /// <summary>
    /// Restarting at 100 keeps wheelbase values fixed however many pedal panels are added before
    /// it.
    /// </summary>
    WheelbaseCenterCalibration = 100,//Custom, BUST to Axle, central position, setting off and on
    WheelbaseTorque, //Custom, Torque settings, Steering Range, Responsiveness, Dampening, Friction, Inertia, Bump Stop Strength, Bump Stop Width, Cornering Force, Anti Oscillation
    WheelbaseLED, //Custom, Brightness, Rainbow direction
    WheelbaseSafety,//Custom, Hands Off detection, Force after reconnect, Force on disconnect
    WheelbaseAudio,//Brand audio status, sound selection, volume
    WheelbaseDebug,//Custom, I2C percentage / used data, any error messages or stats, buffer percentage / used data, temperature, torque output, speed, center position, watchdog for Gen10, firmware version, raw count for wind sample wheel angle, data latency, bronze low battery indicator (HE4 wheels), temp motor, temp board
    WheelButtonConfiguration = 200, //Custom
    WheelShiftLights,//Custom
    WheelFlagLights,//Custom
    WheelDebug,//Custom, sample square wave, 90 deg turn... 
    WheelDebugSimData,//Debug tab to spoof simulator data RPM, Guage. OSP LED, Flag LED, Steering Wheel
    SettingsGeneral = 300,//Custom
    SettingsGameSetup,//Custom
    SettingsUpgradeDevice, //downloadable old firmware bin files or nightly release push
    SettingsInfo,//FAQ, support, EULA, Driver Install, Version, PC Repair Tool installed there, by default, driver is installed, debug things...
    DevPlaygroundSliders = 400,
    DevPlaygroundDropdown = 401,
    DevPlaygroundButtons = 402,
    DevPlaygroundColors = 403,
    DevPlaygroundDisplay = 404,
    DevPlaygroundDialogs = 405,
    DevPlaygroundLedRender = 406, //This is dev 2.0 tool! In new Unity scene
    DevPlaygroundGameDataTest = 407, //This is a hidden tool under dev. datafeed debug work
}
