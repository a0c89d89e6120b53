/*
 * Converts a steering wheel's configuration into an XML profile and upgrades profiles saved by
 * older versions. The device constructor assigns a new GUID and a default file name.
 * SetSettingsFromSteeringWheel then reads the wheel's identifier, firmware version,
 * human-interface device and LED data holder, and fills the arrays of per-element XML objects for
 * encoders, clutch paddles, RPM LEDs, push buttons and rocker switches. After loading,
 * ValidateValues reads the stored version, converts LED colors and RPM limits from older profiles,
 * and, if anything changed and a path is given, exports the profile back with the current version.
 */
using System;
using System.Xml.Serialization;
using Mediators.SteeringWheel;
using Race_Hub_Scripts.Services;
using Race_Hub_Scripts.Services.SteeringWheel;
using Race_Hub_Scripts.MelteNo.DataObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.FirmwareVersions;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects;
using Race_Hub_Scripts.MelteNo.DataObjects.HumanInterfaceObjects.DataTypes;
using Race_Hub_Scripts.MelteNo.Devices.SteeringWheel;
using Race_Hub_Scripts.MelteNo.Devices.Wheel;
using Race_Hub_Scripts.MelteNo.XML.Shifter;
using Race_Hub_Scripts.Utils;
using UnityEngine;
using UnityEngine.Serialization;
using UtilsGeneric;

namespace Race_Hub_Scripts.MelteNo.XML.SteeringWheel
{
    [Serializable]
    [XmlRoot("RaceHubSteeringWheelProfile")]
    public class RenroTorSteeringWheelProfileXML : IRenroTorDeviceProfileXMLWithClass
    {
        [XmlElement("GUID")] public Guid guid { get; set; }

        /// <summary>
        /// Get-only, so it is not written to XML; only the device constructor sets it.
        /// </summary>
        public string DefaultFileName { get; }

        [XmlElement("WheelType")] public SimDeviceWheelType wheelType;

        [XmlElement("WithDisplay")] public bool hasDisplay;

        /// <summary>
        /// Starts with 12 entries until SetSettingsFromSteeringWheel replaces it with an array
        /// sized to the device's button count.
        /// </summary>
        [XmlArray("PushButtonInfos")]
        [XmlArrayItem("PushButtonInfo")]
        public PushButtonXML[] pushButtonInfos = ArrayUtil.PopulateWithDefault(new PushButtonXML[12]);

        /// <summary>
        /// Starts with 2 entries and is replaced only when the device has exactly two rocker
        /// switches.
        /// </summary>
        [XmlArray("RockerSwitchInfos")]
        [XmlArrayItem("RockerSwitchInfo")]
        public RockerSwitchXML[] rockerSwitchInfos = ArrayUtil.PopulateWithDefault(new RockerSwitchXML[2]);

        /// <summary>
        /// One mode per encoder; LED arrays exist for at most the first three encoders.
        /// </summary>
        [XmlArray("RotaryModes")]
        [XmlArrayItem("RotaryMode")]
        public AbsoluteEncoderMode[] rotaryModes;

        /// <summary>
        /// rotaryLeds0, rotaryLeds1 and rotaryLeds2 all get the length of the first encoder's LED
        /// list, and ValidateValues walks all three with one index.
        /// </summary>
        [XmlArray("RotaryOne")]
        [XmlArrayItem("RotaryLed")]
        public AbsoluteEncoderLedXml[] rotaryLeds0;

        [XmlArray("RotaryTwo")]
        [XmlArrayItem("RotaryLed")]
        public AbsoluteEncoderLedXml[] rotaryLeds1;

        [XmlArray("RotaryThree")]
        [XmlArrayItem("RotaryLed")]
        public AbsoluteEncoderLedXml[] rotaryLeds2;


        [XmlElement("LeftClutchMode")] public PaddleMode clutchModeLeft;

        [XmlElement("LeftClutchBitepoint")] public byte clutchBitepointLeft;


        [XmlElement("RightClutchMode")] public PaddleMode clutchModeRight;

        [XmlElement("RightClutchBitepoint")] public byte clutchBitepointRight;

        [XmlArray("RPMLeds")]
        [XmlArrayItem("RPMLed")]
        public RpmLedXML[] rpmLeds;

        [XmlElement("RPMLedsBlinkRate")] public ushort rpmBlinkRate;

        [XmlElement("RPMGroupInactiveColor")] public LedColor rpmGroupInactiveColor;

        [XmlElement("RpmLedRuleSet")] public ShiftLightDropdownSettings shiftLightDropdownSetting;

        [XmlElement("ProfileOverridesSimControl")]
        public bool rpmValuesAutoOverride;

        [XmlArray("PushButtonLeds")]
        [XmlArrayItem("PushButtonLed")]
        public PushButtonLedXML[] pushButtonLeds;

        [XmlArray("SwitchLedsLeft")]
        [XmlArrayItem("SwitchLed")]
        public SwitchButtonLedXML[] switchLedsLeft;

        [XmlArray("SwitchLedsRight")]
        [XmlArrayItem("SwitchLed")]
        public SwitchButtonLedXML[] switchLedsRight;

        [FormerlySerializedAs("pitlimiterEnabled")] [XmlElement("PitlimiterEnabled")]
        public bool pitLimiterEnabled;

        [XmlElement("UseShiftLightColorsForOsp")]
        public bool useShiftLightColorsForOsp;

        [XmlElement("ActiveOSPColor")]
        public Color activeOSPColor;
        
        [XmlElement("SmoothTransitionMode")]
        public bool smoothTransitionMode;
        
        [XmlElement("OSPAudioVolume")]
        public float ospAudioVolume;
        
        /// <summary>
        /// ValidateValues overwrites this when it converts old RPM limits, choosing from the first
        /// RPM LED's blink limit and from useShiftLightColorsForOsp.
        /// </summary>
        [XmlElement("OSPMode")]
        public OSPModeType OSPMode;

        /// <summary>
        /// DeviceClass, DeviceManufacturer, RaceHubVersion and FirmwareVersion carry no XmlElement
        /// attribute, so they are written under their property names.
        /// </summary>
        public SimDeviceClass DeviceClass { get; set; }

        public SimDeviceManufacturer DeviceManufacturer { get; set; }

        public string RaceHubVersion { get; set; }

        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Returns the runtime type of the instance; being get-only, it is not serialized.
        /// </summary>
        public Type ProfileType => GetType();

        /// <summary>
        /// Parameterless constructor for XmlSerializer; array fields keep their initializer values
        /// unless the XML supplies them.
        /// </summary>
        public RenroTorSteeringWheelProfileXML()
        {
        }

        /// <summary>
        /// Assigns a new GUID on every call, so two profiles made from the same wheel get distinct
        /// GUIDs.
        /// </summary>
        public RenroTorSteeringWheelProfileXML(RenroTorSteeringWheel steeringWheel)
        {
            DefaultFileName = steeringWheel.GetDeviceName() + " Profile";
            guid = Guid.NewGuid();

            SetSettingsFromSteeringWheel(steeringWheel);
        }


        public void SetSettingsFromSteeringWheel(RenroTorSteeringWheel steeringWheel)
        {
            var hioDevice = steeringWheel.HIODevice;
            var ledDataHolder = steeringWheel.LedDataHolder;
            var identifier = steeringWheel.GetSteeringWheelIdentifier();

            DeviceClass = identifier.DeviceClass;
            DeviceManufacturer = identifier.DeviceManufacturer;
            wheelType = identifier.SteeringWheelType;
            hasDisplay = identifier.HasDisplay;

            RaceHubVersion = Application.version;

            // Only a version-based firmware is recorded; for any other type FirmwareVersion keeps
            // its prior value.
            if (steeringWheel.FirmwareVersion.GetType() == typeof(VersionBasedFirmwareVersion))
                FirmwareVersion = ((VersionBasedFirmwareVersion) steeringWheel.FirmwareVersion).Version.ToString();


            var encoders = hioDevice.AbsoluteEncoders;

            // With no encoders every rotary array stays null, which ValidateValues handles through
            // its null checks.
            if (encoders.Count > 0)
            {
                rotaryModes = new AbsoluteEncoderMode[encoders.Count];
                // All LED arrays take their length from encoder 0. For example, two encoders with
                // 8 LEDs on the first give rotaryLeds0 and rotaryLeds1 a length of 8 and leave
                // rotaryLeds2 null.
                rotaryLeds0 = new AbsoluteEncoderLedXml[encoders[0].HIO_LEDs.Count];
                if (encoders.Count > 1)
                {
                    rotaryLeds1 = new AbsoluteEncoderLedXml[encoders[0].HIO_LEDs.Count];
                }

                if (encoders.Count > 2)
                {
                    rotaryLeds2 = new AbsoluteEncoderLedXml[encoders[0].HIO_LEDs.Count];
                }

                for (var j = 0; j < encoders.Count; j++)
                {
                    var encoder = encoders[j];
                    rotaryModes[j] = encoder.Mode;
                }

                // Each slot k holds an AbsoluteEncoderLedXml built from the whole encoder;
                // encoders past the third keep their mode but store no LEDs.
                for (var k = 0; k < encoders[0].HIO_LEDs.Count; k++)
                {
                    if (encoders.Count > 0)
                    {
                        rotaryLeds0[k] = new AbsoluteEncoderLedXml(encoders[0]);
                    }

                    if (encoders.Count > 1)
                    {
                        rotaryLeds1[k] = new AbsoluteEncoderLedXml(encoders[1]);
                    }

                    if (encoders.Count > 2)
                    {
                        rotaryLeds2[k] = new AbsoluteEncoderLedXml(encoders[2]);
                    }
                }
            }

            var paddles = hioDevice.Clutches;

            // Clutch settings are captured only for exactly two paddles, with index 0 as left and
            // 1 as right; otherwise the fields keep their defaults.
            if (paddles.Count == 2)
            {
                clutchModeLeft = paddles[0].Mode;
                clutchModeRight = paddles[1].Mode;
                // BitePointRaw is cast to byte, so the stored bite point is limited to a byte.
                clutchBitepointLeft = (byte) paddles[0].BitePointRaw;
                clutchBitepointRight = (byte) paddles[1].BitePointRaw;
            }

            rpmValuesAutoOverride = ledDataHolder.ProfileOverridesSimControl;
            smoothTransitionMode = ledDataHolder.SmoothTransitionMode;
            ospAudioVolume = ledDataHolder.OSPAudioVolume;
            OSPMode = ledDataHolder.OspMode;

            pitLimiterEnabled = ledDataHolder.pitLimiterEnabled;
            
            activeOSPColor = ledDataHolder.ActiveOSPColor;
            shiftLightDropdownSetting = ledDataHolder.ShiftLightDropdownSetting;

            rpmLeds = new RpmLedXML[hioDevice.LEDsRPM.Count];

            for (int i = 0; i < hioDevice.LEDsRPM.Count; i++)
            {
                rpmLeds[i] = new RpmLedXML(hioDevice.LEDsRPM[i]);
            }

            var buttonsLocal = hioDevice.Buttons;

            // Both arrays share the button index and replace the 12-entry default with one entry
            // per device button.
            pushButtonLeds = new PushButtonLedXML[buttonsLocal.Count];
            pushButtonInfos = new PushButtonXML[buttonsLocal.Count];

            for (var i = 0; i < buttonsLocal.Count; i++)
            {
                pushButtonLeds[i] = new PushButtonLedXML(buttonsLocal[i]);
                pushButtonInfos[i] = new PushButtonXML(buttonsLocal[i]);
            }

            var switches = hioDevice.RockerSwitches;

            // Rocker data is captured only for exactly two switches: switch 0 feeds the left LEDs
            // and switch 1 the right, and all three arrays are sized by switch 0's button count.
            if (switches.Count == 2)
            {
                switchLedsLeft = new SwitchButtonLedXML[switches[0].Buttons.Count];
                switchLedsRight = new SwitchButtonLedXML[switches[0].Buttons.Count];
                rockerSwitchInfos = new RockerSwitchXML[switches[0].Buttons.Count];

                for (var i = 0; i < switches[0].Buttons.Count; i++)
                {
                    switchLedsLeft[i] = new SwitchButtonLedXML(switches[0]);
                    switchLedsRight[i] = new SwitchButtonLedXML(switches[1]);
                    rockerSwitchInfos[i] = new RockerSwitchXML(switches[i]);
                }
            }
        }

        /// <summary>
        /// Upgrades a profile just read from disk and reports whether it can be used. It returns
        /// false only when the version cannot be parsed. Otherwise it may convert colors and RPM
        /// limits and, if it did and path is non-null, re-exports the profile.
        /// </summary>
        public bool ValidateValues(string path = null)
        {
            var doSave = false;
            var updateColor = false;
            var updateRpmValues = false;

            // A profile with no version gets the running application's version and is marked for
            // color conversion, whatever the version checks below decide.
            if (string.IsNullOrEmpty(RaceHubVersion))
            {
                RaceHubVersion = Application.version;
                updateColor = true;
            }

            var splitVersion = RaceHubVersion.Split('.');

            string readVersion;

            if (splitVersion.Length == 4)
            {
                var stringBuilder = new System.Text.StringBuilder();

                stringBuilder.AppendJoin(".", splitVersion[..^1]);
                readVersion = stringBuilder.ToString();
            }
            else
            {
                readVersion = RaceHubVersion;
            }


            // Profiles at or below 2.3 need color conversion, and those at or below 4.0.3 need RPM
            // conversion. For example, 2.2.5 triggers both, 4.0.2 only the RPM step, and 4.1.0
            // neither.
            if (System.Version.TryParse(readVersion, out var version))
            {
                var colorCompensationVersion = new System.Version(2, 3);
                var rpmUnitCompensationVersion = new System.Version(4, 0, 3);

                if (version <= colorCompensationVersion)
                {
                    updateColor = true;
                }

                if (version <= rpmUnitCompensationVersion)
                {
                    updateRpmValues = true;
                }
            }
            else
            {
                // An unparseable version logs an error and returns false before any LED or RPM
                // value is changed.
                ErrorInformer.AddErrorMessage($"Unable to parse RaceHub version from profile | {path} | Profile ignored");

                return false;
            }

            // Every stored LED color goes through the same conversion with factors 2.2 and 2.2.
            // This covers the active and inactive colors of push buttons, both rocker sides and
            // the rotary LEDs, and the active and blink colors of the RPM LEDs.
            if (updateColor)
            {
                foreach (var pushButtonLed in pushButtonLeds)
                {
                    pushButtonLed.activeColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(
                            pushButtonLed.activeColor.color, 2.2f, 2.2f);
                    pushButtonLed.inactiveColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(
                            pushButtonLed.inactiveColor.color, 2.2f, 2.2f);
                }

                // The right-side array is read with the left-side index, relying on
                // SetSettingsFromSteeringWheel sizing both from the same switch.
                for (var i = 0; i < (switchLedsLeft?.Length ?? 0); i++)
                {
                    switchLedsLeft[i].activeColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(
                            switchLedsLeft[i].activeColor.color, 2.2f, 2.2f);
                    switchLedsLeft[i].inactiveColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(
                            switchLedsLeft[i].inactiveColor.color, 2.2f, 2.2f);
                    switchLedsRight[i].activeColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(
                            switchLedsRight[i].activeColor.color, 2.2f, 2.2f);
                    switchLedsRight[i].inactiveColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(
                            switchLedsRight[i].inactiveColor.color, 2.2f, 2.2f);
                }

                // The second and third rotary arrays are read with the first array's index; they
                // are skipped when null and otherwise share its length.
                for (var i = 0; i < (rotaryLeds0?.Length ?? 0); i++)
                {
                    rotaryLeds0[i].activeColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(
                            rotaryLeds0[i].activeColor.color, 2.2f, 2.2f);
                    rotaryLeds0[i].inactiveColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(
                            rotaryLeds0[i].inactiveColor.color, 2.2f, 2.2f);
                    if (rotaryLeds1 != null)
                    {
                    rotaryLeds1[i].activeColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(
                            rotaryLeds1[i].activeColor.color, 2.2f, 2.2f);
                    rotaryLeds1[i].inactiveColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(
                            rotaryLeds1[i].inactiveColor.color, 2.2f, 2.2f);
                    }

                    if (rotaryLeds2 != null)
                    {
                    rotaryLeds2[i].activeColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(
                            rotaryLeds2[i].activeColor.color, 2.2f, 2.2f);
                    rotaryLeds2[i].inactiveColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(
                            rotaryLeds2[i].inactiveColor.color, 2.2f, 2.2f);
                    }
                }

                foreach (var rpmLed in rpmLeds)
                {
                    rpmLed.activeColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(
                            rpmLed.activeColor.color, 2.2f, 2.2f);
                    rpmLed.blinkColor.color =
                        ColorUnityColorToLEDConversionUtil.GetUncompensatedLEDColorFromLEDColor(rpmLed.blinkColor.color,
                            2.2f, 2.2f);
                }

                doSave = true;

                ErrorInformer.AddMessage("Uncompensated colors for steering wheel profile | " + path);
            }

            // Both limits of each RPM LED are divided by 100, so a stored 85 becomes 0.85.
            if (updateRpmValues)
            {
                foreach (var rpmLed in rpmLeds)
                {
                    if (rpmLed != null)
                    {
                        rpmLed.activeLimit /= 100f;
                        rpmLed.blinkLimit /= 100f;
                    }
                }

                // After scaling, a first blink limit above 1 (a stored value above 100) turns OSP
                // off. Otherwise OSP is on, using shift-light colors when
                // useShiftLightColorsForOsp is set.
                if (rpmLeds.Length > 0 && rpmLeds[0].blinkLimit > 1)
                {
                    OSPMode = OSPModeType.Off;
                }
                else
                {
                    OSPMode = useShiftLightColorsForOsp ? OSPModeType.ShiftLightColor : OSPModeType.On;
                }

                doSave = true;

                ErrorInformer.AddMessage("Uncompensated rpm values for steering wheel profile | " + path);
            }


            // Re-exports with the current application version, so a later load compares against
            // that version instead of the old one; without a path the conversion exists only in
            // memory.
            if (doSave && path != null)
            {
                RaceHubVersion = Application.version;
                XMLImportExportService.ExportXmlToPath(this, path, false, XmlImportExportType.Profile);
            }

            return true;
        }
    }
}
